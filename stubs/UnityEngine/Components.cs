// Stand-in for the Unity engine's components (UnityEngine): Component, Behaviour, MonoBehaviour, Transform, RectTransform, CanvasGroup, Animator, AudioSource.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Imitates Unity's components: a Component reaches its GameObject for its name, transform and
	/// lookups, a Transform keeps a parent link and an ordered child list, and changing a
	/// MonoBehaviour's enabled flag hands it to Engine.Sync for its messages.
	/// </summary>
	public class Component : Object
	{
		internal GameObject m_GameObject;

		public GameObject gameObject { get { return m_GameObject; } }
		public Transform transform { get { return m_GameObject.transform; } }
		public override string name { get { return m_GameObject.name; } set { m_GameObject.name = value; } }

		public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
		public T GetComponentInChildren<T>() { return m_GameObject.GetComponentInChildren<T>(); }
	}

	public class Behaviour : Component
	{
		bool m_Enabled = true;

		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				if (m_Enabled == value)
					return;
				m_Enabled = value;
				if (this is MonoBehaviour b)
					Engine.Sync(b);
			}
		}

		public bool isActiveAndEnabled { get { return m_Enabled && !m_Destroyed && m_GameObject.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool m_Awoken, m_Started, m_EnabledSent, m_Building;
		internal int m_FillDepth;

		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine); }
		public void StopAllCoroutines() { Engine.StopCoroutines(this); }
	}

	public class Transform : Component
	{
		internal Transform m_Parent;
		internal readonly List<Transform> m_Children = new List<Transform>();
		Vector3 m_LocalPosition, m_LocalEulerAngles;
		Vector3 m_LocalScale = Vector3.one;

		internal Transform() { }

		public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; } }
		public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; } }

		// World position: the parents' positions added up (the UI here neither scales nor rotates children).
		public Vector3 position
		{
			get { return m_Parent == null ? m_LocalPosition : m_Parent.position + m_LocalPosition; }
			set { m_LocalPosition = m_Parent == null ? value : value - m_Parent.position; }
		}

		public Transform parent { get { return m_Parent; } set { SetParent(value, true); } }
		public Transform GetChild(int index) { return m_Children[index]; }

		public Transform root
		{
			get
			{
				Transform t = this;
				while (t.m_Parent != null)
					t = t.m_Parent;
				return t;
			}
		}

		public void Rotate(Vector3 eulers) { m_LocalEulerAngles += eulers; }

		public void SetParent(Transform parent, bool worldPositionStays = true)
		{
			if (IsNull(parent))
				parent = null;
			if (parent == m_Parent)
				return;
			for (Transform t = parent; t != null; t = t.m_Parent)
				if (ReferenceEquals(t, this))
				{
					Debug.LogError("SetParent: a transform cannot be parented under itself");
					return;
				}
			Vector3 world = position;
			m_Parent?.m_Children.Remove(this);
			m_Parent = parent;
			parent?.m_Children.Add(this);
			if (worldPositionStays)
				position = world;
			Engine.SyncTree(gameObject);
		}

		public void SetAsLastSibling()
		{
			if (m_Parent == null)
				return;
			m_Parent.m_Children.Remove(this);
			m_Parent.m_Children.Add(this);
		}
	}

	public sealed class RectTransform : Transform
	{
		public Vector2 sizeDelta { get; set; }

		// The anchors are taken to sit on the parent's pivot, so the anchored position is the local x and y.
		public Vector2 anchoredPosition
		{
			get { return new Vector2(localPosition.x, localPosition.y); }
			set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
		}
	}

	public sealed class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1;
		public bool interactable { get; set; } = true;
		public bool blocksRaycasts { get; set; } = true;
	}

	public sealed class Animator : Behaviour { }

	public sealed class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public bool loop { get; set; }
		public bool mute { get; set; }

		/// <summary>
		/// Play and Stop have empty bodies, so no sound is ever played, unlike Unity's AudioSource,
		/// which starts or stops its clip.
		/// </summary>
		public void Play() { }
		public void Stop() { }
	}
}
