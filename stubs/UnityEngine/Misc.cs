// Stand-in for the Unity engine's value types, assets and services (UnityEngine): vectors, colours, assets, Resources, PlayerPrefs, Application, Debug and the device.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	/// <summary>
	/// Imitates Unity's value types, assets and device services: settings live in a JSON file on
	/// local disk, Resources reads PNG headers from Engine.ResourcesFolder or hands out registered
	/// prefabs, and log calls go to standard error and to logMessageReceived.
	/// </summary>
	public struct Vector2
	{
		public float x, y;

		public Vector2(float x, float y) { this.x = x; this.y = y; }

		public static Vector2 zero { get { return new Vector2(0, 0); } }

		public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2})", x, y); }
	}

	public struct Vector3
	{
		public float x, y, z;

		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

		public static Vector3 one { get { return new Vector3(1, 1, 1); } }
		public static Vector3 forward { get { return new Vector3(0, 0, 1); } }

		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }

		public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z); }
	}

	public struct Color
	{
		public float r, g, b, a;

		public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public Color(float r, float g, float b) : this(r, g, b, 1) { }

		public static Color white { get { return new Color(1, 1, 1, 1); } }
		public static Color black { get { return new Color(0, 0, 0, 1); } }
		public static Color yellow { get { return new Color(1, 0.92156863f, 0.015686275f, 1); } }

		public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a); }
	}

	public struct Rect
	{
		public float x, y, width, height;
		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
	}

	public static class Mathf
	{
		public static float Clamp01(float value) { return value < 0 ? 0 : value > 1 ? 1 : value; }
	}

	public static class Random
	{
		static readonly System.Random s_Random = new System.Random();

		public static int Range(int minInclusive, int maxExclusive)
		{
			if (minInclusive >= maxExclusive)
				return minInclusive;
			return s_Random.Next(minInclusive, maxExclusive);
		}
	}

	public enum LogType { Error = 0, Log = 3, Exception = 4 }

	public static class Debug
	{
		public static void Log(object message) { Write(message, LogType.Log, ""); }
		public static void LogError(object message) { Write(message, LogType.Error, "[error] "); }

		static void Write(object message, LogType type, string prefix)
		{
			string text = message == null ? "Null" : message.ToString();
			System.Console.Error.WriteLine(prefix + text);
			Application.Raise(text, "", type);
		}
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;

		/// <summary>
		/// Unlike Unity's per-platform folder, this is KENO_DATA_DIR or keno-data under the working
		/// directory, created on each read.
		/// </summary>
		public static string persistentDataPath
		{
			get
			{
				string path = System.Environment.GetEnvironmentVariable("KENO_DATA_DIR");
				if (string.IsNullOrEmpty(path))
					path = Path.Combine(Directory.GetCurrentDirectory(), "keno-data");
				path = Path.GetFullPath(path);
				Directory.CreateDirectory(path);
				return path;
			}
		}

		/// <summary>
		/// Only prints the URL and records it in Engine.OpenedUrls; unlike Unity, nothing is
		/// opened.
		/// </summary>
		public static void OpenURL(string url)
		{
			System.Console.WriteLine("[url] " + url);
			Engine.OpenedUrls.Add(url);
		}

		/// <summary>
		/// Only sets Engine.QuitRequested; unlike Unity, the process keeps running.
		/// </summary>
		public static void Quit()
		{
			System.Console.WriteLine("[quit]");
			Engine.QuitRequested = true;
		}

		internal static void Raise(string condition, string stackTrace, LogType type)
		{
			LogCallback handlers = logMessageReceived;
			if (handlers == null)
				return;
			foreach (LogCallback handler in handlers.GetInvocationList())
			{
				try
				{
					handler(condition, stackTrace, type);
				}
				catch (System.Exception e)
				{
					System.Console.Error.WriteLine("logMessageReceived handler failed: " + e);
				}
			}
		}

		// Handlers of objects that Engine.Reset destroyed are dropped with them.
		internal static void DropObjectHandlers()
		{
			if (logMessageReceived == null)
				return;
			foreach (LogCallback handler in logMessageReceived.GetInvocationList())
				if (handler.Target is Object)
					logMessageReceived -= handler;
		}
	}

	public static class Screen
	{
		public static bool autorotateToPortrait { get; set; } = true;
		public static bool autorotateToPortraitUpsideDown { get; set; } = true;
		public static bool autorotateToLandscapeLeft { get; set; } = true;
		public static bool autorotateToLandscapeRight { get; set; } = true;
	}

	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier
		{
			get
			{
				string id = System.Environment.GetEnvironmentVariable("KENO_DEVICE_ID");
				return string.IsNullOrEmpty(id) ? "keno-device-1" : id;
			}
		}

		/// <summary>
		/// Fixed strings, unlike Unity, which reports the real device.
		/// </summary>
		public static string deviceModel { get { return "Keno Stand-in Phone"; } }
		public static string deviceName { get { return "Keno Device"; } }
	}

	public static class PlayerPrefs
	{
		internal static string s_Path;
		static Store s_Store = new Store();

		class Store
		{
			public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
		}

		// The keys live in persistentDataPath/PlayerPrefs.json, reloaded whenever that folder changes.
		static Store Current
		{
			get
			{
				string path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
				if (path != s_Path)
				{
					s_Path = path;
					s_Store = File.Exists(path) ? JsonSerializer.Deserialize<Store>(File.ReadAllText(path)) ?? new Store() : new Store();
				}
				return s_Store;
			}
		}

		/// <summary>
		/// Only integers are kept, and each SetInt writes the file at once, whereas Unity also
		/// stores strings and floats.
		/// </summary>
		public static void SetInt(string key, int value) { Current.ints[key] = value; Save(); }
		public static int GetInt(string key, int defaultValue = 0) { return Current.ints.TryGetValue(key, out int v) ? v : defaultValue; }

		public static void DeleteAll()
		{
			Store _ = Current;
			s_Store = new Store();
			Save();
		}

		public static void Save()
		{
			Store store = Current;
			Directory.CreateDirectory(Path.GetDirectoryName(s_Path));
			File.WriteAllText(s_Path, JsonSerializer.Serialize(store));
		}
	}

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
	}

	public sealed class Texture2D : Texture
	{
		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}

		// A texture sized from a PNG header (width and height sit at bytes 16 and 20); null when the bytes are no PNG.
		internal static Texture2D FromPng(byte[] bytes, string name)
		{
			byte[] signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
			if (bytes == null || bytes.Length < 24)
				return null;
			for (int i = 0; i < 8; i++)
				if (bytes[i] != signature[i])
					return null;
			int w = bytes[16] << 24 | bytes[17] << 16 | bytes[18] << 8 | bytes[19];
			int h = bytes[20] << 24 | bytes[21] << 16 | bytes[22] << 8 | bytes[23];
			return new Texture2D(w, h) { name = name ?? "" };
		}
	}

	public sealed class Sprite : Object
	{
		public Texture2D texture { get; private set; }

		/// <summary>
		/// The rect, pivot and pixels per unit are ignored, unlike Unity; the sprite keeps only the
		/// texture and its name.
		/// </summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100)
		{
			return new Sprite { texture = texture, name = texture == null ? "" : texture.name };
		}
	}

	public sealed class AudioClip : Object
	{
		public float length { get; private set; }
	}

	public static class Resources
	{
		internal static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();

		public static T Load<T>(string path) where T : Object
		{
			if (Engine.s_Prefabs.TryGetValue(path, out System.Func<GameObject> build))
			{
				var handle = (GameObject)Cached("prefab:" + path, () => new GameObject(path, true) { m_Prefab = build });
				if (typeof(T) == typeof(GameObject) || typeof(T) == typeof(Object))
					return handle as T;
				// A component the prefab lacks is added to the handle, whereas Unity returns null.
				if (typeof(Component).IsAssignableFrom(typeof(T)))
					return (T)(Object)(handle.GetComponent(typeof(T)) ?? handle.AddComponent(typeof(T)));
				return null;
			}
			if (typeof(T) == typeof(Sprite) || typeof(T) == typeof(Texture2D))
			{
				string file = Path.Combine(Engine.ResourcesFolder, path + ".png");
				return File.Exists(file) ? LoadPng<T>(file) : null;
			}
			// Any path gives a clip here, even with no asset behind it, and its length stays 0,
			// whereas Unity returns null for a missing asset.
			if (typeof(T) == typeof(AudioClip))
				return Cached("clip:" + path, () => new AudioClip { name = path }) as T;
			return null;
		}

		public static T[] LoadAll<T>(string path) where T : Object
		{
			var list = new List<T>();
			string folder = Path.Combine(Engine.ResourcesFolder, path);
			if ((typeof(T) == typeof(Sprite) || typeof(T) == typeof(Texture2D)) && Directory.Exists(folder))
			{
				string[] files = Directory.GetFiles(folder, "*.png");
				System.Array.Sort(files, System.StringComparer.Ordinal);
				foreach (string file in files)
					if (LoadPng<T>(file) is T t)
						list.Add(t);
			}
			return list.ToArray();
		}

		static T LoadPng<T>(string file) where T : Object
		{
			string name = Path.GetFileNameWithoutExtension(file);
			var texture = (Texture2D)Cached("texture:" + file, () => Texture2D.FromPng(File.ReadAllBytes(file), name));
			if (texture == null || typeof(T) == typeof(Texture2D))
				return texture as T;
			return Cached("sprite:" + file, () => Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), Vector2.zero)) as T;
		}

		static Object Cached(string key, System.Func<Object> make)
		{
			if (!s_Cache.TryGetValue(key, out Object o) || o == null)
				s_Cache[key] = o = make();
			return o;
		}
	}

	[System.AttributeUsage(System.AttributeTargets.Field, AllowMultiple = true)]
	public class HeaderAttribute : System.Attribute
	{
		public readonly string header;
		public HeaderAttribute(string header) { this.header = header; }
	}

	[System.AttributeUsage(System.AttributeTargets.Field)]
	public sealed class HideInInspector : System.Attribute { }

	[System.AttributeUsage(System.AttributeTargets.Field)]
	public sealed class SerializeField : System.Attribute { }

	public class TouchScreenKeyboard
	{
		public enum Status { Visible, Done }

		internal static TouchScreenKeyboard s_Current;

		public string text { get; set; }
		public Status status { get; private set; }
		public static bool visible { get { return s_Current != null && s_Current.status == Status.Visible; } }

		public static TouchScreenKeyboard Open(string text)
		{
			s_Current = new TouchScreenKeyboard { text = text ?? "", status = Status.Visible };
			return s_Current;
		}

		// Stand-in only: the host types into the open keyboard and finishes it.
		public static void Type(string text)
		{
			if (!visible)
				throw new System.InvalidOperationException("No keyboard is open");
			s_Current.text = text ?? "";
			s_Current.status = Status.Done;
		}
	}
}
