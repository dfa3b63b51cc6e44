// Stand-in for UnityEngine's static services: Time, Input (touches that the host sets), Screen,
// Application (Android; persistentDataPath from the UNITY_PERSISTENT_DATA_PATH setting), Debug,
// PlayerPrefs (kept in a file in persistentDataPath), SystemInfo and a few attributes and enums.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using StandIn;

namespace UnityEngine
{
	public static class Time
	{
		public static float time { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float fixedDeltaTime = Engine.FrameTime;
		public static float timeScale = 1f;
		public static int frameCount => Engine.FrameCount;
		/// <summary>
		/// Unity reads the real clock here; in this stub it is the sum of the frame steps, so it
		/// stands still within a frame.
		/// </summary>
		public static float realtimeSinceStartup => unscaledTime;
		public static float timeSinceLevelLoad => time;

		internal static void Advance(float dt)
		{
			unscaledDeltaTime = dt;
			unscaledTime += dt;
			deltaTime = dt * timeScale;
			time += deltaTime;
		}
		internal static void Reset() { time = unscaledTime = deltaTime = unscaledDeltaTime = 0f; timeScale = 1f; }
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId;
		public Vector2 position;
		public Vector2 deltaPosition;
		public TouchPhase phase;
		public int tapCount;
	}

	public enum KeyCode { None, Space, Escape, Return, A, D, E, P, Q, S, W }

	public static class Input
	{
		static readonly List<Touch> s_Touches = new List<Touch>();
		static bool s_MouseDown, s_MouseUp;
		public static bool multiTouchEnabled = true;
		/// <summary>
		/// Always zero here; Unity gives the device's accelerometer reading.
		/// </summary>
		public static Vector3 acceleration => Vector3.zero;
		public static int touchCount => s_Touches.Count;
		public static Touch[] touches => s_Touches.ToArray();
		public static Touch GetTouch(int i) => s_Touches[i];
		public static Vector3 mousePosition => s_Touches.Count > 0 ? (Vector3)s_Touches[0].position : Vector3.zero;
		public static bool GetMouseButton(int button) => button == 0 && s_Touches.Count > 0 && s_Touches[0].phase != TouchPhase.Ended;
		public static bool GetMouseButtonDown(int button) => button == 0 && s_MouseDown;
		public static bool GetMouseButtonUp(int button) => button == 0 && s_MouseUp;
		/// <summary>
		/// Keys and axes never register in this stub, unlike Unity, which reads the keyboard and
		/// the configured input axes.
		/// </summary>
		public static bool GetKey(KeyCode key) => false;
		public static bool GetKeyDown(KeyCode key) => false;
		public static float GetAxis(string axis) => 0f;

		/// <summary>Host: a finger goes down, moves to a point, or lifts (the phase shows for one frame).</summary>
		public static void Press(int finger, Vector2 at) { Lift(finger); s_Touches.Add(new Touch { fingerId = finger, position = at, phase = TouchPhase.Began, tapCount = 1 }); }
		public static void Move(int finger, Vector2 to)
		{
			int i = s_Touches.FindIndex(t => t.fingerId == finger);
			if (i < 0) return;
			Touch t = s_Touches[i];
			t.deltaPosition = to - t.position; t.position = to; t.phase = TouchPhase.Moved;
			s_Touches[i] = t;
		}
		public static void Lift(int finger)
		{
			int i = s_Touches.FindIndex(t => t.fingerId == finger);
			if (i < 0) return;
			Touch t = s_Touches[i];
			t.phase = TouchPhase.Ended; t.deltaPosition = Vector2.zero;
			s_Touches[i] = t;
		}
		internal static void BeginFrame()
		{
			s_MouseDown = s_Touches.Any(t => t.fingerId == 0 && t.phase == TouchPhase.Began);
			s_MouseUp = s_Touches.Any(t => t.fingerId == 0 && t.phase == TouchPhase.Ended);
		}
		internal static void EndFrame()
		{
			s_Touches.RemoveAll(t => t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled);
			for (int i = 0; i < s_Touches.Count; ++i)
			{
				Touch t = s_Touches[i];
				t.phase = TouchPhase.Stationary; t.deltaPosition = Vector2.zero;
				s_Touches[i] = t;
			}
		}
		internal static void Reset() { s_Touches.Clear(); s_MouseDown = s_MouseUp = false; }
	}

	public static class Screen
	{
		public static int width = 1920;
		public static int height = 1080;
		public static float dpi = 326f;
		public static bool fullScreen = true;
		public static int sleepTimeout;
	}

	public static class SleepTimeout { public const int NeverSleep = -1; }

	public enum RuntimePlatform { OSXEditor, WindowsEditor, IPhonePlayer, Android, LinuxPlayer }
	public enum SystemLanguage { English, French, German, Spanish, Italian, Portuguese, Dutch, Russian, Japanese, Chinese, Korean, Unknown }
	public enum LogType { Error, Assert, Warning, Log, Exception }

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;
		public static RuntimePlatform platform => RuntimePlatform.Android;
		public static SystemLanguage systemLanguage = SystemLanguage.English;
		public static bool isEditor => false;
		public static bool isMobilePlatform => true;
		public static string version => "1.0";
		public static int targetFrameRate = 60;
		public static bool runInBackground;
		public static string persistentDataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
				if (string.IsNullOrEmpty(path)) path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "game-standin");
				Directory.CreateDirectory(path);
				return path;
			}
		}
		/// <summary>The URLs the game asked to open, in order (a phone would switch to the browser or store).</summary>
		public static readonly List<string> OpenedURLs = new List<string>();
		public static void OpenURL(string url) { OpenedURLs.Add(url); Debug.Log("Application.OpenURL: " + url); }
		/// <summary>
		/// Only logs; Unity closes the player.
		/// </summary>
		public static void Quit() { Debug.Log("Application.Quit"); }
		internal static void Raise(string message, string stack, LogType type) => logMessageReceived?.Invoke(message, stack, type);
		internal static void Reset() { logMessageReceived = null; OpenedURLs.Clear(); systemLanguage = SystemLanguage.English; }
	}

	public static class Debug
	{
		public static bool isDebugBuild => true;
		public static void Log(object message) => Write(message?.ToString() ?? "Null", "", LogType.Log);
		public static void Log(object message, Object context) => Log(message);
		public static void LogWarning(object message) => Write(message?.ToString() ?? "Null", "", LogType.Warning);
		public static void LogWarning(object message, Object context) => LogWarning(message);
		public static void LogError(object message) => Write(message?.ToString() ?? "Null", "", LogType.Error);
		public static void LogError(object message, Object context) => LogError(message);
		public static void LogException(Exception ex) => Write(ex.GetType().Name + ": " + ex.Message, ex.StackTrace ?? "", LogType.Exception);
		public static void Break() => Log("Debug.Break");
		public static void DrawLine(Vector3 a, Vector3 b) { }
		public static void DrawLine(Vector3 a, Vector3 b, Color c) { }
		public static void DrawLine(Vector3 a, Vector3 b, Color c, float duration) { }
		public static void DrawRay(Vector3 a, Vector3 dir) { }
		public static void DrawRay(Vector3 a, Vector3 dir, Color c) { }
		public static void DrawRay(Vector3 a, Vector3 dir, Color c, float duration) { }

		static void Write(string message, string stack, LogType type)
		{
			Engine.Log(message, type);
			Application.Raise(message, stack, type);
		}
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, JsonElement> s_Values;
		static string s_File;

		static Dictionary<string, JsonElement> Values
		{
			get
			{
				string file = Path.Combine(Application.persistentDataPath, "playerprefs.json");
				if (s_Values == null || s_File != file)
				{
					s_File = file;
					s_Values = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(file)) : new Dictionary<string, JsonElement>();
				}
				return s_Values;
			}
		}

		/// <summary>
		/// Each set writes the whole file at once, unlike Unity, which writes its prefs to disk on
		/// Save or when the player quits.
		/// </summary>
		static void Set(string key, object value)
		{
			Values[key] = JsonSerializer.SerializeToElement(value);
			File.WriteAllText(s_File, JsonSerializer.Serialize(s_Values));
		}

		public static int GetInt(string key) => GetInt(key, 0);
		public static int GetInt(string key, int defaultValue) => Values.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number && e.TryGetInt32(out int v) ? v : defaultValue;
		public static float GetFloat(string key) => GetFloat(key, 0f);
		public static float GetFloat(string key, float defaultValue) => Values.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number ? e.GetSingle() : defaultValue;
		public static string GetString(string key) => GetString(key, "");
		public static string GetString(string key, string defaultValue) => Values.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.String ? e.GetString() : defaultValue;
		public static void SetInt(string key, int value) => Set(key, value);
		public static void SetFloat(string key, float value) => Set(key, value);
		public static void SetString(string key, string value) => Set(key, value);
		public static bool HasKey(string key) => Values.ContainsKey(key);
		public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
		public static void DeleteAll() { Values.Clear(); Save(); }
		public static void Save() => File.WriteAllText(Path.Combine(Application.persistentDataPath, "playerprefs.json"), JsonSerializer.Serialize(Values));
		internal static void Reset() { s_Values = null; }
	}

	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier => "standin-device";
		public static string deviceModel => "Stand-in phone";
		public static string operatingSystem => "Android";
	}

	[AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
	[AttributeUsage(AttributeTargets.Field)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
	[AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tip) { } }
	[AttributeUsage(AttributeTargets.Field)] public class SpaceAttribute : Attribute { public SpaceAttribute() { } public SpaceAttribute(float h) { } }
	[AttributeUsage(AttributeTargets.Field)] public class TextAreaAttribute : Attribute { public TextAreaAttribute() { } public TextAreaAttribute(int a, int b) { } }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)] public class RequireComponent : Attribute { public RequireComponent(Type t) { } }

	public struct LayerMask
	{
		public int value;
		/// <summary>
		/// Unity looks the name up in the project's layers and gives -1 for an unknown one. Here
		/// any name but Default hashes to 8 to 31, and since .NET randomizes string hash codes per
		/// process, the number can change between runs.
		/// </summary>
		public static int NameToLayer(string name) => name == "Default" ? 0 : Math.Abs(name.GetHashCode() % 24) + 8;
		public static implicit operator int(LayerMask m) => m.value;
		public static implicit operator LayerMask(int v) => new LayerMask { value = v };
	}
}
