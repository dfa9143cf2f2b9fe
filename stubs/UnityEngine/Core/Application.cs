// Stand-in for UnityEngine (engine): Application, Time, Input, Screen, SystemInfo, PlayerPrefs, Debug, Random, Resources.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public static class Application
	{
		internal static string s_Level = "";
		public static string loadedLevelName { get { return s_Level; } }
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static bool isEditor { get { return false; } }
		public static string unityVersion { get { return "4.6.1f1"; } }
		public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
		public static NetworkReachability internetReachability { get { return NetworkReachability.ReachableViaLocalAreaNetwork; } }
		public static string persistentDataPath { get { return Engine.DataPath; } }
		public static string temporaryCachePath { get { return Directory.CreateDirectory(Path.Combine(Engine.DataPath, "cache")).FullName; } }
		public static void OpenURL(string url) { Engine.OpenedUrls.Add(url); Debug.Log("Open URL: " + url); }
		public static void Quit() { Engine.QuitRequested = true; }
		public static void LoadLevel(string name) { Engine.s_Loads.Add(Tuple.Create(name, false, (AsyncOperation)null)); }
		public static AsyncOperation LoadLevelAdditiveAsync(string levelName)
		{
			var op = new AsyncOperation();
			Engine.s_Loads.Add(Tuple.Create(levelName, true, op));
			return op;
		}
	}

	public static class Time
	{
		// s_Real: the frames' unscaled time, as a phone's clock runs while the host plays its frames.
		internal static float s_Time, s_Delta, s_LevelTime, s_Real;
		internal static int s_Frame;
		public static float timeScale = 1f;
		public static float time { get { return s_Time; } }
		public static float deltaTime { get { return s_Delta; } }
		public static float realtimeSinceStartup { get { return s_Real; } }
		public static int frameCount { get { return s_Frame; } }
	}

	public struct Touch
	{
		public int fingerId;
		public Vector2 position;
		public TouchPhase phase;
	}

	public static class Input
	{
		static Vector2 s_Pos;
		static int s_Down, s_Up;
		internal static Dictionary<KeyCode, int> s_Keys = new Dictionary<KeyCode, int>();

		internal static void Reset()
		{
			s_Down = s_Up = int.MaxValue;
			s_Keys.Clear();
		}
		internal static void Down(Vector2 pos)
		{
			s_Pos = pos;
			s_Down = Time.frameCount + 1;
			s_Up = int.MaxValue;
		}
		// The touch ends where it went down, or at pos where it moved there.
		internal static void Up(Vector2? pos)
		{
			if (pos.HasValue) s_Pos = pos.Value;
			s_Up = Math.Max(Time.frameCount + 1, s_Down + 1);
		}

		static int F { get { return Time.frameCount; } }
		public static Vector3 mousePosition { get { return new Vector3(s_Pos.x, s_Pos.y, 0f); } }
		public static bool GetMouseButtonDown(int button) { return button == 0 && F == s_Down; }
		public static int touchCount { get { return F >= s_Down && F <= s_Up ? 1 : 0; } }
		public static Touch[] touches { get { return touchCount == 0 ? new Touch[0] : new[] { GetTouch(0) }; } }
		public static Touch GetTouch(int index)
		{
			return new Touch { position = s_Pos, phase = F == s_Down ? TouchPhase.Began : F == s_Up ? TouchPhase.Ended : TouchPhase.Stationary };
		}
		public static bool GetKeyDown(KeyCode key) { int f; return s_Keys.TryGetValue(key, out f) && f == F; }
		public static bool GetKeyUp(KeyCode key) { int f; return s_Keys.TryGetValue(key, out f) && f + 1 == F; }
		public static DeviceOrientation deviceOrientation { get { return DeviceOrientation.LandscapeLeft; } }
	}

	public static class Screen
	{
		/// <summary>
		/// Fixed at 1280 x 720 and 320 dpi in this stub. Unity reports the device's screen.
		/// </summary>
		public static int width { get { return 1280; } }
		public static int height { get { return 720; } }
		public static float dpi { get { return 320f; } }
		public static ScreenOrientation orientation = ScreenOrientation.LandscapeLeft;
	}

	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier { get { return "standin-device-0001"; } }
		public static string deviceModel { get { return "StandIn Phone"; } }
		public static DeviceType deviceType { get { return DeviceType.Handheld; } }
		public static string operatingSystem { get { return "Android OS 4.4.2 / API-19"; } }
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, object> s_Values;
		static string s_File;

		internal static void Load()
		{
			s_File = Path.Combine(Engine.DataPath, "PlayerPrefs.txt");
			s_Values = new Dictionary<string, object>();
			if (File.Exists(s_File))
				foreach (string[] p in File.ReadAllLines(s_File).Select(l => l.Split(' ')).Where(p => p.Length == 3))
					s_Values[Uri.UnescapeDataString(p[1])] = p[0] == "i" ? (object)int.Parse(p[2]) : Uri.UnescapeDataString(p[2]);
		}
		static Dictionary<string, object> V { get { if (s_Values == null) Load(); return s_Values; } }
		public static void Save()
		{
			File.WriteAllLines(s_File ?? Path.Combine(Engine.DataPath, "PlayerPrefs.txt"), V.Select(p => (p.Value is int ? "i " : "s ") + Uri.EscapeDataString(p.Key) + " " + (p.Value is int ? p.Value.ToString() : Uri.EscapeDataString((string)p.Value))));
		}
		public static bool HasKey(string key) { return V.ContainsKey(key); }
		public static int GetInt(string key, int defaultValue = 0) { object v; return V.TryGetValue(key, out v) && v is int ? (int)v : defaultValue; }
		public static void SetInt(string key, int value) { V[key] = value; }
		public static string GetString(string key, string defaultValue = "") { object v; return V.TryGetValue(key, out v) && v is string ? (string)v : defaultValue; }
		public static void SetString(string key, string value) { V[key] = value ?? ""; }
	}

	public static class Debug
	{
		static void Write(string prefix, object message)
		{
			string s = prefix + message;
			Engine.Log.Add(s);
			Console.WriteLine(s);
		}
		public static void Log(object message, Object context = null) { Write("", message); }
		public static void LogWarning(object message, Object context = null) { Write("Warning: ", message); }
		public static void LogError(object message) { Write("Error: ", message); }
		public static void LogError(object message, Object context) { Write("Error: ", message); }
		public static void LogException(Exception exception) { Write("Exception: ", exception); }
		public static void DrawLine(Vector3 start, Vector3 end, Color color = default(Color), float duration = 0f) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color = default(Color), float duration = 0f) { }
	}

	public static class Random
	{
		/// <summary>
		/// Seeded with 0, so every run draws the same numbers. Unity seeds differently each launch.
		/// </summary>
		internal static System.Random s_Rng = new System.Random(0);
		public static int Range(int min, int max) { return max <= min ? min : s_Rng.Next(min, max); }
		/// <summary>
		/// Never returns max in this stub. Unity's float Range includes max.
		/// </summary>
		public static float Range(float min, float max) { return min + (float)s_Rng.NextDouble() * (max - min); }
	}

	public struct LayerMask
	{
		static List<string> s_Names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };
		public int value;
		public static implicit operator int(LayerMask mask) { return mask.value; }
		public static implicit operator LayerMask(int value) { return new LayerMask { value = value }; }
		// Project layers are not known: each new name gets the next free user layer.
		public static int NameToLayer(string layerName)
		{
			// Unity gives -1 for an undefined name. Here it never fails, and the first new name
			// gets layer 8.
			if (!s_Names.Contains(layerName)) s_Names.Add(layerName);
			return s_Names.IndexOf(layerName);
		}
	}

	public class TextAsset : Object
	{
		byte[] m_Bytes;
		internal TextAsset(byte[] bytes) { m_Bytes = bytes; }
		public byte[] bytes { get { return m_Bytes; } }
		public string text { get { return new StreamReader(new MemoryStream(m_Bytes), true).ReadToEnd(); } }
	}

	public static class Resources
	{
		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
		public static Object Load(string path, Type systemTypeInstance)
		{
			Object o;
			if (!Engine.s_Assets.TryGetValue(path, out o)) Engine.s_Assets[path] = o = Engine.LoadAsset(path);
			if (o is GameObject && typeof(Component).IsAssignableFrom(systemTypeInstance)) return ((GameObject)o).GetComponent(systemTypeInstance);
			// Missing art asked for by type: a blank placeholder named after the path's last part.
			Type t = systemTypeInstance;
			// Unity returns null for any missing asset. Here only types outside this list give
			// null.
			if (o == null && new[] { typeof(Texture), typeof(Texture2D), typeof(Material), typeof(Mesh), typeof(Font) }.Contains(t))
			{
				o = t == typeof(Material) ? new Material((Shader)null) : typeof(Texture).IsAssignableFrom(t) ? new Texture2D(1, 1) : (Object)Activator.CreateInstance(t);
				o.name = Path.GetFileName(path);
			}
			return systemTypeInstance.IsInstanceOfType(o) ? o : null;
		}
		public static Object[] FindObjectsOfTypeAll(Type type) { return Engine.Collect(type, Engine.AllObjects.Concat(Engine.AssetObjects), false); }
	}

	public class UnityException : Exception
	{
		public UnityException() { }
		public UnityException(string message) : base(message) { }
	}
}
