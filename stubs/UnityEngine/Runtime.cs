// Stand-in for the Unity engine's runtime services: Time (simulated), Debug (to standard output), Application,
// Screen, PlayerPrefs (a JSON file in the device folder, DEVICE_DATA), Input (set by the host), QualitySettings.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine
{
	public static class Time
	{
		static float scale = 1f;
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		/// <summary>
		/// Unity gives wall-clock seconds since launch here; this stub returns the simulated
		/// unscaled time summed by Advance, so it stands still between host steps.
		/// </summary>
		public static float realtimeSinceStartup => unscaledTime;
		/// <summary>
		/// In Unity this restarts from zero when a level loads; here it is simply time, which only
		/// Reset sets back to zero.
		/// </summary>
		public static float timeSinceLevelLoad => time;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		/// <summary>
		/// Unity smooths this over recent frames; here it is just deltaTime.
		/// </summary>
		public static float smoothDeltaTime => deltaTime;
		public static int frameCount { get; private set; }
		public static float timeScale
		{
			get { return scale; }
			set { if (value < 0) throw new ArgumentException("Time.timeScale is out of range."); scale = value; }
		}
		internal static void Advance(float step)
		{
			frameCount++;
			unscaledDeltaTime = step; unscaledTime += step;
			deltaTime = step * scale; time += deltaTime;
		}
		internal static void Reset() { scale = 1f; time = deltaTime = unscaledTime = unscaledDeltaTime = 0; frameCount = 0; }
	}

	public enum LogType { Error, Assert, Warning, Log, Exception }

	public static class Debug
	{
		public static bool isDebugBuild = true;
		public static event Action<string, LogType> logged;
		static void Write(object message, LogType type)
		{
			string text = message?.ToString() ?? "Null";
			lock (typeof(Debug))
			{
				Console.Out.WriteLine((type == LogType.Log ? "" : type + ": ") + text);
				Console.Out.Flush();
			}
			logged?.Invoke(text, type);
		}
		public static void Log(object message) => Write(message, LogType.Log);
		public static void Log(object message, Object context) => Write(message, LogType.Log);
		public static void LogFormat(string format, params object[] args) => Write(string.Format(format, args), LogType.Log);
		public static void LogWarning(object message) => Write(message, LogType.Warning);
		public static void LogWarning(object message, Object context) => Write(message, LogType.Warning);
		public static void LogError(object message) => Write(message, LogType.Error);
		public static void LogError(object message, Object context) => Write(message, LogType.Error);
		public static void LogErrorFormat(string format, params object[] args) => Write(string.Format(format, args), LogType.Error);
		public static void LogException(Exception e) => Write(e, LogType.Exception);
		public static void LogException(Exception e, Object context) => Write(e, LogType.Exception);
		public static void Assert(bool condition) { if (!condition) Write("Assertion failed", LogType.Assert); }
		public static void Assert(bool condition, object message) { if (!condition) Write(message, LogType.Assert); }
		public static void DrawLine(Vector3 a, Vector3 b) { }
		public static void DrawLine(Vector3 a, Vector3 b, Color c) { }
		public static void DrawRay(Vector3 a, Vector3 d) { }
		public static void DrawRay(Vector3 a, Vector3 d, Color c) { }
	}

	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

	public static class Application
	{
		public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
		public static bool isEditor => false;
		public static bool isPlaying => true;
		public static string version = "1.0";
		public static string bundleIdentifier = "com.game.conquest";
		public static string identifier => bundleIdentifier;
		public static int targetFrameRate = -1;
		public static bool runInBackground;
		public static NetworkReachability internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static event Action<string> urlOpened;
		public static event Action quitRequested;
		public static string persistentDataPath
		{
			get
			{
				string dir = Environment.GetEnvironmentVariable("DEVICE_DATA");
				if (string.IsNullOrEmpty(dir)) dir = Path.Combine(Directory.GetCurrentDirectory(), "data", "device");
				Directory.CreateDirectory(dir);
				return Path.GetFullPath(dir);
			}
		}
		/// <summary>
		/// Unity gives each of these paths its own folder; here both are the persistent data
		/// folder.
		/// </summary>
		public static string temporaryCachePath => persistentDataPath;
		public static string dataPath => persistentDataPath;
		public static string loadedLevelName => Engine.loadedScene;
		public static int loadedLevel => Engine.loadedSceneIndex;
		public static int levelCount => 2;
		public static void LoadLevel(string name) => Engine.RequestLoad(name);
		public static void LoadLevel(int index) => Engine.RequestLoad(Engine.SceneName(index));
		public static AsyncOperation LoadLevelAsync(string name) => Engine.RequestLoad(name);
		public static AsyncOperation LoadLevelAsync(int index) => Engine.RequestLoad(Engine.SceneName(index));
		public static void OpenURL(string url)
		{
			Debug.Log("Application.OpenURL: " + url);
			urlOpened?.Invoke(url);
		}
		public static void Quit()
		{
			Debug.Log("Application.Quit");
			quitRequested?.Invoke();
		}
	}

	public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5, Landscape = 3 }
	public enum DeviceOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceUp, FaceDown }
	public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

	public static class Screen
	{
		public static int width = 1280;
		public static int height = 720;
		public static float dpi = 160f;
		public static ScreenOrientation orientation = ScreenOrientation.LandscapeLeft;
		public static int sleepTimeout = SleepTimeout.SystemSetting;
		public static bool autorotateToPortrait, autorotateToPortraitUpsideDown, autorotateToLandscapeLeft = true, autorotateToLandscapeRight = true;
		public static bool fullScreen = true;
	}

	public static class QualitySettings
	{
		public static int vSyncCount;
		public static int antiAliasing;
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, object> values;
		static string loadedFrom;

		static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

		static Dictionary<string, object> Values
		{
			get
			{
				string path = FilePath;
				if (values == null || loadedFrom != path)
				{
					loadedFrom = path;
					values = File.Exists(path) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(path)) : new Dictionary<string, object>();
				}
				return values;
			}
		}

		public static void Save()
		{
			lock (typeof(PlayerPrefs)) File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values, Formatting.Indented));
		}

		/// <summary>
		/// Unity writes preferences to disk only on Save or on quit, but here every set, delete and
		/// clear rewrites the JSON file at once.
		/// </summary>
		static void Set(string key, object value) { lock (typeof(PlayerPrefs)) { Values[key] = value; Save(); } }
		static object Get(string key) { lock (typeof(PlayerPrefs)) return Values.TryGetValue(key, out object v) ? v : null; }

		public static bool HasKey(string key) => Get(key) != null;
		public static void DeleteKey(string key) { lock (typeof(PlayerPrefs)) { Values.Remove(key); Save(); } }
		public static void DeleteAll() { lock (typeof(PlayerPrefs)) { Values.Clear(); Save(); } }
		public static void SetInt(string key, int value) => Set(key, (long)value);
		public static void SetFloat(string key, float value) => Set(key, (double)value);
		public static void SetString(string key, string value) => Set(key, value);
		public static int GetInt(string key) => GetInt(key, 0);
		public static int GetInt(string key, int defaultValue) => Get(key) is long l ? (int)l : defaultValue;
		public static float GetFloat(string key) => GetFloat(key, 0f);
		public static float GetFloat(string key, float defaultValue) { object v = Get(key); return v is double d ? (float)d : v is long l ? l : defaultValue; }
		public static string GetString(string key) => GetString(key, "");
		public static string GetString(string key, string defaultValue) => Get(key) is string s ? s : defaultValue;
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public struct Touch
	{
		public int fingerId;
		public Vector2 position, deltaPosition, rawPosition;
		public float deltaTime;
		public int tapCount;
		public TouchPhase phase;
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127, UpArrow = 273, DownArrow, RightArrow, LeftArrow, F1 = 282,
		Mouse0 = 323, Mouse1, Mouse2
	}

	// Input is the host's: the host sets the touches, mouse and keys of the coming frames.
	public static class Input
	{
		public static Touch[] touches = new Touch[0];
		public static Vector3 mousePosition;
		public static Vector2 mouseScrollDelta;
		public static bool multiTouchEnabled = true;
		public static bool touchSupported = true;
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> up = new HashSet<KeyCode>();
		public static int touchCount => touches.Length;
		public static Touch GetTouch(int index) => touches[index];
		public static bool GetKeyDown(KeyCode key) => down.Contains(key);
		public static bool GetKeyUp(KeyCode key) => up.Contains(key);
		public static bool GetKey(KeyCode key) => held.Contains(key);
		public static bool GetMouseButton(int button) => held.Contains(KeyCode.Mouse0 + button);
		public static bool GetMouseButtonDown(int button) => down.Contains(KeyCode.Mouse0 + button);
		public static bool GetMouseButtonUp(int button) => up.Contains(KeyCode.Mouse0 + button);
		/// <summary>
		/// Every axis reads 0 in this stub, whatever the host presses, unlike Unity, which returns
		/// the axis value.
		/// </summary>
		public static float GetAxis(string axis) => 0f;

		// host side
		public static void PressKey(KeyCode key) { down.Add(key); held.Add(key); }
		public static void ReleaseKey(KeyCode key) { held.Remove(key); up.Add(key); }
		internal static void EndFrame() { down.Clear(); up.Clear(); }
	}
}
