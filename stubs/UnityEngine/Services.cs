// Unity engine stand-in (headless, written for this project): time, application, screen, log, PlayerPrefs
// kept in a file, input fed by the player program, one seeded Random, Resources and asset bundles
// (shipped files under Resources/, blank placeholders for what is not shipped), scenes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class Time
	{
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		/// <summary>
		/// Unlike Unity, where this clock is real time and ignores timeScale, here it returns the
		/// scaled game time.
		/// </summary>
		public static float realtimeSinceStartup { get { return time; } }
		public static float timeScale { get; set; } = 1f;
		public static int frameCount { get; private set; }
		static float s_FrameDelta;
		internal static void Advance(float dt) { deltaTime = s_FrameDelta = dt * timeScale; time += deltaTime; frameCount++; }
		/// <summary>Inside FixedUpdate deltaTime is the fixed step, as in Unity.</summary>
		internal static void Fixed(bool inside) { deltaTime = inside ? fixedDeltaTime : s_FrameDelta; }
		internal static void Reset() { time = 0f; deltaTime = 0f; frameCount = 0; timeScale = 1f; }
	}

	public enum RuntimePlatform { WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11 }

	public static class Application
	{
		static string s_Persistent;
		public static int targetFrameRate { get; set; }
		public static bool runInBackground { get; set; }
		/// <summary>The game is an Android game: the stand-in plays the Android player.</summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }
		/// <summary>Where PlayerPrefs are kept; the player's --save sets it.</summary>
		public static string persistentDataPath
		{
			get { return s_Persistent ?? Path.Combine(Path.GetTempPath(), "dungeon-save"); }
			set { s_Persistent = value; PlayerPrefs.Load(); }
		}
		public static void Quit() { PlayerPrefs.Save(); Loop.Quit(); }
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;
		/// <summary>
		/// The stack trace passed on is always empty, even for errors and exceptions, where Unity
		/// passes the call stack.
		/// </summary>
		internal static void Logged(object message, LogType type) { if (logMessageReceived != null) logMessageReceived(message + "", "", type); }
	}

	public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

	public static class Screen
	{
		public static int width { get; set; } = 720;
		public static int height { get; set; } = 1280;
		public static int sleepTimeout { get; set; }
	}

	public enum LogType { Error, Assert, Warning, Log, Exception }
	public static class Debug
	{
		/// <summary>Where the log goes; the player program sets it, the tests leave it quiet.</summary>
		public static TextWriter writer;
		static void Write(object message, LogType type) { if (writer != null) writer.WriteLine(message); Application.Logged(message, type); }
		public static void Log(object message) { Write(message, LogType.Log); }
		public static void LogWarning(object message) { Write(message, LogType.Warning); }
		public static void LogError(object message) { Write(message, LogType.Error); }
		public static void LogException(Exception e) { Write(e, LogType.Exception); }
	}

	public class UnityException : Exception { public UnityException(string message) : base(message) { } }

	/// <summary>Kept in a file under Application.persistentDataPath, so a record survives a restart.</summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, string> s_Values;
		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.txt"); } }
		static Dictionary<string, string> Values { get { if (s_Values == null) Load(); return s_Values; } }
		internal static void Load()
		{
			s_Values = new Dictionary<string, string>();
			if (!File.Exists(FilePath)) return;
			foreach (string line in File.ReadAllLines(FilePath))
			{
				int i = line.IndexOf('\t');
				if (i > 0) s_Values[Unescape(line.Substring(0, i))] = Unescape(line.Substring(i + 1));
			}
		}
		static string Escape(string s) { return s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }
		static string Unescape(string s)
		{
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] != '\\' || i + 1 == s.Length) { sb.Append(s[i]); continue; }
				char c = s[++i];
				sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
			}
			return sb.ToString();
		}
		public static void Save()
		{
			Directory.CreateDirectory(Application.persistentDataPath);
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, string> kv in Values) lines.Add(Escape(kv.Key) + "\t" + Escape(kv.Value));
			File.WriteAllLines(FilePath, lines);
		}
		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void DeleteKey(string key) { Values.Remove(key); }
		public static void SetString(string key, string value) { Values[key] = value; }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { string v; return Values.TryGetValue(key, out v) ? v : defaultValue; }
		public static void SetInt(string key, int value) { Values[key] = value.ToString(); }
		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { int v; return int.TryParse(GetString(key, null), out v) ? v : defaultValue; }
		public static void SetFloat(string key, float value) { Values[key] = value.ToString("R", System.Globalization.CultureInfo.InvariantCulture); }
		public static float GetFloat(string key) { return GetFloat(key, 0f); }
		public static float GetFloat(string key, float defaultValue)
		{
			float v;
			return float.TryParse(GetString(key, null), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out v) ? v : defaultValue;
		}
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public TouchPhase phase { get; set; }
		public int tapCount { get; set; }
	}
	public enum KeyCode { None = 0, Backspace = 8, Return = 13, Escape = 27, Space = 32, Menu = 319 }

	/// <summary>What the player program feeds in: touches, the mouse, keys. A frame's input is gone after it.</summary>
	public static class Input
	{
		static readonly List<Touch> s_Touches = new List<Touch>();
		static readonly HashSet<KeyCode> s_KeysDown = new HashSet<KeyCode>();
		static bool s_MouseDown, s_MouseUp, s_MouseHeld;
		public static Vector3 mousePosition { get; set; }
		public static int touchCount { get { return s_Touches.Count; } }
		public static Touch GetTouch(int index) { return s_Touches[index]; }
		public static bool GetKeyDown(KeyCode key) { return s_KeysDown.Contains(key); }
		public static bool GetMouseButtonDown(int button) { return button == 0 && s_MouseDown; }
		public static bool GetMouseButtonUp(int button) { return button == 0 && s_MouseUp; }
		/// <summary>
		/// Only button 0 is tracked, so buttons 1 and 2 always read false, unlike Unity.
		/// </summary>
		public static bool GetMouseButton(int button) { return button == 0 && (s_MouseHeld || s_MouseDown); }

		public static void AddTouch(Touch t) { s_Touches.Add(t); }
		public static void PressKey(KeyCode key) { s_KeysDown.Add(key); }
		/// <summary>The mouse's button goes down (true) or up (false) at a point of the screen.</summary>
		public static void Mouse(Vector3 position, bool down)
		{
			mousePosition = position;
			if (down) s_MouseDown = true; else s_MouseUp = true;
			s_MouseHeld = down;
		}
		internal static void EndFrame() { s_Touches.Clear(); s_KeysDown.Clear(); s_MouseDown = false; s_MouseUp = false; }
		internal static void Reset() { EndFrame(); s_MouseHeld = false; mousePosition = Vector3.zero; }
	}

	/// <summary>One seeded generator for the whole game, so a run repeats.</summary>
	public static class Random
	{
		static System.Random s_Random = new System.Random(0);
		public static void InitState(int seed) { s_Random = new System.Random(seed); }
		public static float value { get { return (float)s_Random.NextDouble(); } }
		public static int Range(int min, int max) { return max <= min ? min : s_Random.Next(min, max); }
		public static float Range(float min, float max) { return min + (float)s_Random.NextDouble() * (max - min); }
	}

	public class TextAsset : Object
	{
		readonly byte[] m_Bytes;
		public TextAsset(byte[] bytes) { m_Bytes = bytes; }
		public byte[] bytes { get { return (byte[])m_Bytes.Clone(); } }
		public string text { get { return Encoding.UTF8.GetString(m_Bytes); } }
	}

	public static class Resources
	{
		/// <summary>Where the shipped files are: the Resources folder beside the game.</summary>
		public static string root = Path.Combine(AppContext.BaseDirectory, "Resources");

		/// <summary>A shipped file (with or without its extension), or null.</summary>
		internal static string FindFile(string path)
		{
			string full = Path.Combine(root, path);
			if (File.Exists(full)) return full;
			string dir = Path.GetDirectoryName(full);
			if (!Directory.Exists(dir)) return null;
			foreach (string f in Directory.GetFiles(dir, Path.GetFileName(full) + ".*")) return f;
			return null;
		}

		public static Object Load(string path) { return Load(path, typeof(GameObject)); }
		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
		/// <summary>A TextAsset reads the shipped file; one that is not shipped is null, but for a bundle
		/// (a name with no extension), which is a blank placeholder. Any other asset is a blank placeholder.</summary>
		public static Object Load(string path, Type type)
		{
			string name = Path.GetFileName(path);
			if (type == typeof(TextAsset))
			{
				string file = FindFile(path);
				if (file != null) return new TextAsset(File.ReadAllBytes(file)) { name = name };
				return Path.HasExtension(path) ? null : new TextAsset(new byte[0]) { name = name };
			}
			return Blank(name, type);
		}
		internal static Object Blank(string name, Type type)
		{
			if (type == typeof(GameObject) || type == typeof(Object)) return GameObject.Placeholder(name);
			Object o = (Object)Activator.CreateInstance(type, true);
			o.name = name;
			return o;
		}
		/// <summary>
		/// This does nothing here, where Unity frees the asset.
		/// </summary>
		public static void UnloadAsset(Object asset) { }
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
	}

	/// <summary>A shipped bundle holds one serialized asset (JSON); any other holds every asset asked of it,
	/// each a blank placeholder named after it.</summary>
	public class AssetBundle : Object
	{
		byte[] m_Json;
		public static AssetBundleCreateRequest LoadFromFileAsync(string path) { return new AssetBundleCreateRequest { assetBundle = new AssetBundle { name = Path.GetFileName(path) } }; }
		public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary)
		{
			string scene = binary.Length > 0 ? SerializedAsset.SceneName(binary) : null;
			if (scene != null) SceneManager.s_Shipped[scene] = binary;
			return new AssetBundleCreateRequest { assetBundle = new AssetBundle { m_Json = binary.Length > 0 && scene == null ? binary : null } };
		}
		public bool Contains(string name) { return true; }
		public T LoadAsset<T>(string name) where T : Object { return (T)Resources.Blank(name, typeof(T)); }
		public AssetBundleRequest LoadAssetAsync(string name) { return new AssetBundleRequest { asset = m_Json != null ? SerializedAsset.Read(m_Json, name) : Resources.Blank(name, typeof(GameObject)) }; }
		public void Unload(bool unloadAllLoadedObjects) { }
	}
	public class AssetBundleManifest : Object
	{
		public string[] GetAllDependencies(string assetBundleName) { return new string[0]; }
	}
	public class AssetBundleCreateRequest : AsyncOperation { public AssetBundle assetBundle { get; internal set; } }
	public class AssetBundleRequest : AsyncOperation { public Object asset { get; internal set; } }

	public static class QualitySettings { public static int vSyncCount { get; set; } }
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single, Additive }
	public struct Scene
	{
		public string name { get; internal set; }
	}

	public static class SceneManager
	{
		static Scene s_Active;
		internal static readonly Dictionary<string, byte[]> s_Shipped = new Dictionary<string, byte[]>();
		public static event Action<Scene, LoadSceneMode> sceneLoaded;
		/// <summary>
		/// The mode is ignored, so an Additive load clears the open scene as Single does, unlike
		/// Unity, which keeps it.
		/// </summary>
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) { return Loop.LoadScene(sceneName); }
		public static void LoadScene(string sceneName) { Loop.LoadScene(sceneName); }

		/// <summary>A Single load: what is not kept goes; the scene's root holds a camera tagged MainCamera, and
		/// the objects of a shipped scene bundle loaded before ({"scene": name, "objects": [...]}).</summary>
		internal static void Load(string sceneName)
		{
			Loop.UnloadScene();
			GameObject camera = new GameObject("Main Camera");
			camera.tag = "MainCamera";
			camera.AddComponent<Camera>();
			byte[] shipped;
			if (s_Shipped.TryGetValue(sceneName, out shipped)) SerializedAsset.LoadScene(shipped);
			s_Active = new Scene { name = sceneName };
			if (sceneLoaded != null) sceneLoaded(s_Active, LoadSceneMode.Single);
		}
		internal static void Reset() { sceneLoaded = null; s_Active = new Scene(); }
	}
}
