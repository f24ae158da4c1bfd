// Stand-in for Unity's UI system (UnityEngine.UI, UnityEngine.EventSystems) and its events (UnityEngine.Events).
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public class UnityEvent
	{
		readonly List<UnityAction> m_Listeners = new List<UnityAction>();

		public void AddListener(UnityAction call) { m_Listeners.Add(call); }
		public void RemoveAllListeners() { m_Listeners.Clear(); }

		public void Invoke()
		{
			foreach (UnityAction call in m_Listeners.ToArray())
				call();
		}
	}

	public class UnityEvent<T0>
	{
		readonly List<UnityAction<T0>> m_Listeners = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call) { m_Listeners.Add(call); }

		public void Invoke(T0 arg0)
		{
			foreach (UnityAction<T0> call in m_Listeners.ToArray())
				call(arg0);
		}
	}
}

namespace UnityEngine.EventSystems
{
	public abstract class UIBehaviour : MonoBehaviour { }
}

namespace UnityEngine.UI
{
	using UnityEngine.Events;
	using UnityEngine.EventSystems;

	public abstract class Graphic : UIBehaviour
	{
		public virtual Color color { get; set; } = Color.white;
		public RectTransform rectTransform { get { return (RectTransform)transform; } }
	}

	public abstract class MaskableGraphic : Graphic { }

	public class Image : MaskableGraphic
	{
		public Sprite sprite { get; set; }
	}

	public class Text : MaskableGraphic
	{
		string m_Text = "";

		public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
		public int resizeTextMaxSize { get; set; } = 40;
	}

	public abstract class BaseMeshEffect : UIBehaviour { }

	public class Shadow : BaseMeshEffect { }

	public class Selectable : UIBehaviour
	{
		public bool interactable { get; set; } = true;

		// Interactable when its own flag, its object's activity and every CanvasGroup on it and its parents allow it.
		public virtual bool IsInteractable()
		{
			if (!interactable || !isActiveAndEnabled)
				return false;
			for (Transform t = transform; t != null; t = t.parent)
				foreach (CanvasGroup group in t.gameObject.m_Components.FindAll(c => c is CanvasGroup))
					if (group.enabled && !group.m_Destroyed && !group.interactable)
						return false;
			return true;
		}
	}

	public class Button : Selectable
	{
		public class ButtonClickedEvent : UnityEvent { }

		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
	}

	public class Toggle : Selectable
	{
		public class ToggleEvent : UnityEvent<bool> { }

		bool m_IsOn;

		public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

		public bool isOn
		{
			get { return m_IsOn; }
			set
			{
				if (m_IsOn == value)
					return;
				m_IsOn = value;
				onValueChanged.Invoke(value);
			}
		}
	}

	public class InputField : Selectable
	{
		string m_Text = "";
		Graphic m_Placeholder;

		public string text { get { return m_Text; } set { m_Text = value ?? ""; } }

		public Graphic placeholder
		{
			get
			{
				// With no placeholder assigned, the getter makes a child with a Text and returns
				// that, where Unity's InputField returns null.
				if (ReferenceEquals(m_Placeholder, null))
				{
					var child = new GameObject("Placeholder");
					child.transform.SetParent(transform, false);
					m_Placeholder = child.AddComponent<Text>();
				}
				return m_Placeholder;
			}
			set { m_Placeholder = value; }
		}
	}

	public class ScrollRect : UIBehaviour
	{
		/// <summary>
		/// Plain stored values: setting them moves no content, unlike Unity's ScrollRect, which
		/// reads and sets its content position.
		/// </summary>
		public float horizontalNormalizedPosition { get; set; }
		public float verticalNormalizedPosition { get; set; }
	}
}
