// Stand-in for the Unity engine's player loop (UnityEngine): frame clock, messages, coroutines, scenes, builds, plus the host API Engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		internal static readonly List<GameObject> s_Objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		internal static readonly List<KeyValuePair<string, Action>> s_Scenes = new List<KeyValuePair<string, Action>>();
		internal static readonly Dictionary<string, Func<GameObject>> s_Prefabs = new Dictionary<string, Func<GameObject>>();
		static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<Object, double>> s_Doomed = new List<KeyValuePair<Object, double>>();
		static readonly List<KeyValuePair<int, AsyncOperation>> s_PendingLoads = new List<KeyValuePair<int, AsyncOperation>>();
		static readonly List<MonoBehaviour> s_BuildList = new List<MonoBehaviour>();
		static readonly Dictionary<(Type, string), MethodInfo> s_Messages = new Dictionary<(Type, string), MethodInfo>();
		static int s_BuildDepth;
		static int s_ActiveScene = -1;
		internal static double s_Time;
		internal static float s_DeltaTime;
		internal static int s_FrameCount;
		internal static HashSet<KeyCode> s_KeysDown = new HashSet<KeyCode>();
		static HashSet<KeyCode> s_KeysPressed = new HashSet<KeyCode>();

		public static string ResourcesFolder { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");
		public static List<string> OpenedUrls { get; } = new List<string>();
		public static bool QuitRequested { get; internal set; }
		public static string ActiveSceneName { get { return s_ActiveScene < 0 ? "" : s_Scenes[s_ActiveScene].Key; } }
		public static IEnumerable<GameObject> Objects { get { return s_Objects.FindAll(o => !o.m_Destroyed); } }

		#region Host API
		public static void RegisterScene(string name, Action build)
		{
			int index = SceneIndex(name);
			var entry = new KeyValuePair<string, Action>(name, build);
			if (index < 0)
				s_Scenes.Add(entry);
			else
				s_Scenes[index] = entry;
		}

		public static void RegisterPrefab(string name, Func<GameObject> build)
		{
			s_Prefabs[name] = build;
			Resources.s_Cache.Remove("prefab:" + name);
		}


		public static void LoadFirstScene()
		{
			if (s_Scenes.Count == 0)
				throw new InvalidOperationException("No scene is registered");
			LoadNow(0, null, false);
			SendAll("OnApplicationPause", false);
			SendAll("OnApplicationFocus", true);
		}

		public static void Step(float deltaTime)
		{
			s_FrameCount++;
			s_DeltaTime = deltaTime;
			s_Time += deltaTime;
			s_KeysDown = s_KeysPressed;
			s_KeysPressed = new HashSet<KeyCode>();

			foreach (MonoBehaviour b in s_Behaviours.ToArray())
				if (b.m_EnabledSent && !b.m_Started && !b.m_Destroyed)
				{
					b.m_Started = true;
					Send(b, "Start");
				}
			foreach (MonoBehaviour b in s_Behaviours.ToArray())
				if (b.m_EnabledSent && b.m_Started && !b.m_Destroyed)
					Send(b, "Update");
			// FixedUpdate runs exactly once per Step and after Update here, whereas Unity runs it
			// before Update and as often per frame as its fixed timestep needs, possibly not at
			// all.
			foreach (MonoBehaviour b in s_Behaviours.ToArray())
				if (b.m_EnabledSent && b.m_Started && !b.m_Destroyed)
					Send(b, "FixedUpdate");

			foreach (Coroutine c in s_Coroutines.ToArray())
			{
				if (c.m_Done)
					continue;
				if (!OwnerAlive(c))
					c.m_Done = true;
				else if (c.m_Frame < s_FrameCount && Ready(c))
					Advance(c);
			}
			s_Coroutines.RemoveAll(c => c.m_Done);

			DG.Tweening.DOTween.Tick(deltaTime);

			// End of frame: deferred destroys, then the scene loads asked for until now.
			for (int i = 0; i < s_Doomed.Count; i++)
				if (s_Doomed[i].Value <= s_Time + 1e-6)
				{
					Object doomed = s_Doomed[i].Key;
					s_Doomed.RemoveAt(i);
					DestroyNow(doomed, true);
					i = -1;
				}
			var loads = s_PendingLoads.ToArray();
			s_PendingLoads.Clear();
			foreach (var load in loads)
				LoadNow(load.Key, load.Value, true);
			s_KeysDown = new HashSet<KeyCode>();
		}

		public static void Reset()
		{
			foreach (GameObject go in s_Objects)
			{
				go.m_Destroyed = true;
				foreach (Component c in go.m_Components)
					c.m_Destroyed = true;
			}
			s_Objects.Clear();
			s_Behaviours.Clear();
			s_Coroutines.Clear();
			s_Doomed.Clear();
			s_PendingLoads.Clear();
			s_BuildList.Clear();
			s_BuildDepth = 0;
			s_ActiveScene = -1;
			s_Time = 0;
			s_DeltaTime = 0;
			s_FrameCount = 0;
			s_KeysDown = new HashSet<KeyCode>();
			s_KeysPressed = new HashSet<KeyCode>();
			OpenedUrls.Clear();
			QuitRequested = false;
			DG.Tweening.DOTween.Clear();
			TouchScreenKeyboard.s_Current = null;
			PlayerPrefs.s_Path = null;
			Application.DropObjectHandlers();
		}

		public static void Pause(bool paused)
		{
			SendAll("OnApplicationPause", paused);
			SendAll("OnApplicationFocus", !paused);
		}

		public static void Quit() { SendAll("OnApplicationQuit"); }

		public static void PressKey(KeyCode key) { s_KeysPressed.Add(key); }

		public static void Invoke(Action action)
		{
			try
			{
				action();
			}
			catch (Exception e)
			{
				LogException(e);
			}
		}
		#endregion

		#region Messages and logging
		static MethodInfo FindMessage(Type type, string name, int argc)
		{
			if (s_Messages.TryGetValue((type, name), out MethodInfo found))
				return found;
			for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && m.GetParameters().Length == argc && !m.IsGenericMethodDefinition)
					{
						found = m;
						break;
					}
			s_Messages[(type, name)] = found;
			return found;
		}

		internal static void Send(MonoBehaviour b, string name, params object[] args)
		{
			MethodInfo m = FindMessage(b.GetType(), name, args.Length);
			if (m == null)
				return;
			try
			{
				object result = m.Invoke(b, BindingFlags.DoNotWrapExceptions, null, args, null);
				if (name == "Start" && result is IEnumerator routine)
					StartCoroutine(b, routine);
			}
			catch (Exception e)
			{
				LogException(e);
			}
		}

		static void SendAll(string name, params object[] args)
		{
			foreach (MonoBehaviour b in s_Behaviours.ToArray())
				if (!b.m_Destroyed && b.m_Awoken && b.gameObject.activeInHierarchy)
					Send(b, name, args);
		}

		internal static void LogException(Exception e)
		{
			string condition = e.GetType().Name + ": " + e.Message;
			Console.Error.WriteLine(condition + Environment.NewLine + e.StackTrace);
			Application.Raise(condition, e.StackTrace ?? "", LogType.Exception);
		}
		#endregion

		#region Lifetime
		internal static void AddBehaviour(MonoBehaviour b)
		{
			s_Behaviours.Add(b);
			if (s_BuildDepth > 0)
			{
				b.m_Building = true;
				s_BuildList.Add(b);
			}
			else
				Sync(b);
		}

		// Brings a behaviour's Awake/OnEnable/OnDisable state in line with its object's activity and its enabled flag.
		internal static void Sync(MonoBehaviour b)
		{
			if (b.m_Destroyed || b.m_Building || b.gameObject.m_Asset)
				return;
			bool active = b.gameObject.activeInHierarchy;
			if (!active)
				StopCoroutines(b);
			if (active && !b.m_Awoken)
			{
				b.m_Awoken = true;
				Send(b, "Awake");
				if (b.m_Destroyed)
					return;
				active = b.gameObject.activeInHierarchy;
			}
			bool want = active && b.enabled && b.m_Awoken;
			if (want != b.m_EnabledSent)
			{
				b.m_EnabledSent = want;
				Send(b, want ? "OnEnable" : "OnDisable");
			}
		}

		internal static void SyncTree(GameObject go)
		{
			foreach (GameObject g in Flatten(go))
				foreach (Component c in g.m_Components.ToArray())
					if (c is MonoBehaviour b)
						Sync(b);
		}

		static List<GameObject> Flatten(GameObject go, List<GameObject> list = null)
		{
			list = list ?? new List<GameObject>();
			list.Add(go);
			foreach (Transform child in go.transform.m_Children.ToArray())
				Flatten(child.gameObject, list);
			return list;
		}

		internal static void DestroyLater(Object obj, float t)
		{
			if (!Object.IsNull(obj))
				s_Doomed.Add(new KeyValuePair<Object, double>(obj, t > 0 ? s_Time + t : double.NegativeInfinity));
		}

		internal static void DestroyNow(Object obj, bool messages)
		{
			if (Object.IsNull(obj))
				return;
			if (obj is Transform)
			{
				Debug.LogError("Destroying the transform component is not permitted");
				return;
			}
			var behaviours = new List<MonoBehaviour>();
			List<GameObject> tree = obj is GameObject go ? Flatten(go) : new List<GameObject>();
			foreach (GameObject g in tree)
				foreach (Component c in g.m_Components)
					if (c is MonoBehaviour b)
						behaviours.Add(b);
			if (obj is MonoBehaviour single)
				behaviours.Add(single);
			if (messages)
			{
				foreach (MonoBehaviour b in behaviours)
					if (b.m_EnabledSent && !b.m_Destroyed)
					{
						b.m_EnabledSent = false;
						Send(b, "OnDisable");
					}
				foreach (MonoBehaviour b in behaviours)
					if (b.m_Awoken && !b.m_Destroyed)
						Send(b, "OnDestroy");
			}
			if (obj is Component component)
			{
				component.m_GameObject.m_Components.Remove(component);
			}
			else if (obj is GameObject root)
			{
				root.transform.m_Parent?.m_Children.Remove(root.transform);
				root.transform.m_Parent = null;
			}
			obj.m_Destroyed = true;
			foreach (GameObject g in tree)
			{
				g.m_Destroyed = true;
				foreach (Component c in g.m_Components)
					c.m_Destroyed = true;
				s_Objects.Remove(g);
			}
			foreach (MonoBehaviour b in behaviours)
			{
				b.m_Destroyed = true;
				s_Behaviours.Remove(b);
				StopCoroutines(b);
			}
		}
		#endregion

		#region Builds: scenes and prefabs
		internal static GameObject Build(Func<GameObject> builder, Transform parent)
		{
			s_BuildDepth++;
			GameObject root = null;
			try
			{
				root = builder();
				if (root != null && parent != null)
					root.transform.SetParent(parent, false);
			}
			finally
			{
				if (--s_BuildDepth == 0)
					FinishBuild();
			}
			return root;
		}

		static void FinishBuild()
		{
			s_BuildDepth++;
			try
			{
				for (int i = 0; i < s_BuildList.Count; i++)
					FillFields(s_BuildList[i]);
			}
			finally
			{
				s_BuildDepth--;
			}
			MonoBehaviour[] built = s_BuildList.ToArray();
			s_BuildList.Clear();
			foreach (MonoBehaviour b in built)
				b.m_Building = false;
			foreach (MonoBehaviour b in built)
				Sync(b);
		}

		// Fills the serialized fields a builder left null with blanks, as the editor's content would.
		static void FillFields(MonoBehaviour b)
		{
			if (b.m_Destroyed || b.m_FillDepth >= 4)
				return;
			for (Type t = b.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute)) || f.IsDefined(typeof(HideInInspector)))
						continue;
					if (!f.IsPublic && !f.IsDefined(typeof(SerializeField)))
						continue;
					if (f.GetValue(b) != null)
						continue;
					object blank = Blank(f.FieldType, f.Name, b);
					if (blank != null)
						f.SetValue(b, blank);
				}
		}

		static object Blank(Type type, string name, MonoBehaviour owner)
		{
			if (type.IsArray)
				return Array.CreateInstance(type.GetElementType(), 0);
			if (type == typeof(Texture2D))
				return new Texture2D(1, 1) { name = name };
			if (type == typeof(Sprite))
				return Sprite.Create(new Texture2D(1, 1) { name = name }, new Rect(0, 0, 1, 1), Vector2.zero);
			if (type != typeof(GameObject) && (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract))
				return null;
			var child = new GameObject(name);
			child.transform.SetParent(owner.transform, false);
			if (type == typeof(GameObject))
				return child;
			Component c = child.AddComponent(type);
			if (c is MonoBehaviour nb)
				nb.m_FillDepth = owner.m_FillDepth + 1;
			if (c is UI.Button)
			{
				var label = new GameObject("Text");
				label.transform.SetParent(child.transform, false);
				label.AddComponent<UI.Text>();
			}
			return c;
		}

		internal static int SceneIndex(string name) { return s_Scenes.FindIndex(s => s.Key == name); }

		internal static AsyncOperation RequestLoad(int index, string what)
		{
			if (index < 0 || index >= s_Scenes.Count)
			{
				Debug.LogError("Scene '" + what + "' couldn't be loaded because it has not been added to the build settings");
				return null;
			}
			var op = new AsyncOperation();
			s_PendingLoads.Add(new KeyValuePair<int, AsyncOperation>(index, op));
			return op;
		}

		static void LoadNow(int index, AsyncOperation op, bool levelLoaded)
		{
			foreach (GameObject go in s_Objects.ToArray())
				if (!go.m_Destroyed && go.transform.m_Parent == null && !go.m_Kept)
					DestroyNow(go, true);
			s_ActiveScene = index;
			Action build = s_Scenes[index].Value;
			Build(() => { build(); return null; }, null);
			if (levelLoaded)
				SendAll("OnLevelWasLoaded", index);
			if (op != null)
				op.m_Done = true;
		}
		#endregion

		#region Coroutines
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null)
				throw new NullReferenceException("routine is null");
			if (owner.m_Destroyed || !owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
				return null;
			}
			var c = new Coroutine { m_Owner = owner };
			c.m_Stack.Push(routine);
			s_Coroutines.Add(c);
			Advance(c);
			return c;
		}

		internal static void StopCoroutines(MonoBehaviour owner)
		{
			foreach (Coroutine c in s_Coroutines)
				if (c.m_Owner == (object)owner)
					c.m_Done = true;
		}

		static bool OwnerAlive(Coroutine c) { return !c.m_Owner.m_Destroyed && c.m_Owner.gameObject.activeInHierarchy; }

		static bool Ready(Coroutine c)
		{
			switch (c.m_Wait)
			{
				case WaitForSeconds _: return s_Time >= c.m_WaitUntil - 1e-6;
				case Coroutine other: return other.m_Done;
				case AsyncOperation op: return op.isDone;
				case WWW www: return www.isDone;
				default: return true;
			}
		}

		// Runs a coroutine to its next yield; a yielded IEnumerator runs nested in it, as in the engine.
		static void Advance(Coroutine c)
		{
			while (!c.m_Done)
			{
				IEnumerator top = c.m_Stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					LogException(e);
					c.m_Done = true;
					break;
				}
				if (c.m_Done)
					break;
				if (!more)
				{
					c.m_Stack.Pop();
					if (c.m_Stack.Count == 0)
						c.m_Done = true;
					continue;
				}
				object yielded = top.Current;
				if (yielded is IEnumerator nested)
				{
					c.m_Stack.Push(nested);
					continue;
				}
				c.m_Wait = yielded;
				c.m_Frame = s_FrameCount;
				if (yielded is WaitForSeconds wait)
					c.m_WaitUntil = s_Time + wait.m_Seconds;
				return;
			}
			// Coroutines waiting on this one go on at once, as in the engine.
			foreach (Coroutine waiter in s_Coroutines.ToArray())
				if (!waiter.m_Done && waiter.m_Wait == (object)c && waiter.m_Frame < s_FrameCount && OwnerAlive(waiter))
					Advance(waiter);
		}
		#endregion
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_Owner;
		internal readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
		internal object m_Wait;
		internal double m_WaitUntil;
		internal int m_Frame;
		internal bool m_Done;

		internal Coroutine() { }
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public class AsyncOperation : YieldInstruction
	{
		internal bool m_Done;
		public bool isDone { get { return m_Done; } }
	}

	public static class Time
	{
		public static float deltaTime { get { return Engine.s_DeltaTime; } }
		public static int frameCount { get { return Engine.s_FrameCount; } }
	}

	public enum KeyCode { Escape = 27 }

	public static class Input
	{
		public static bool multiTouchEnabled { get; set; } = true;
		public static bool GetKeyDown(KeyCode key) { return Engine.s_KeysDown.Contains(key); }
	}
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name { get; internal set; }
	}

	public static class SceneManager
	{
		public static Scene GetActiveScene() { return new Scene { name = Engine.ActiveSceneName }; }
		public static void LoadScene(string sceneName) { Engine.RequestLoad(Engine.SceneIndex(sceneName), sceneName); }
		public static AsyncOperation LoadSceneAsync(string sceneName) { return Engine.RequestLoad(Engine.SceneIndex(sceneName), sceneName); }
	}
}
