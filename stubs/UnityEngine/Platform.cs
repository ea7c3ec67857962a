// Stand-in for the Unity engine's platform services: Application (a desktop player, so the code's
// desktop branches run), Screen, SystemInfo, Input (the mouse as the host sets it), Time (driven
// by Engine.Tick), PlayerPrefs (one JSON file under Application.persistentDataPath), Debug (to
// stderr), Caching, the Android Java bridge (absent on a desktop player, but for the old-save
// plug-in) and the enums the files use.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Newtonsoft.Json;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXPlayer = 1,
		WindowsPlayer = 2,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13,
		WP8Player = 20,
	}

	public enum NetworkReachability
	{
		NotReachable = 0,
		ReachableViaLocalAreaNetwork = 2,
	}

	public enum SystemLanguage
	{
		English = 10,
		French = 14,
		German = 15,
		Italian = 21,
		Japanese = 22,
		Portuguese = 28,
		Russian = 30,
		Spanish = 34,
	}

	public enum KeyCode
	{
		Space = 32,
	}

	public static class Application
	{
		private static string _persistentDataPath;
		private static RuntimePlatform? _platform;

		/// <summary>The desktop player of the machine this runs on; a test may set another
		/// platform (Engine.Reset puts the desktop one back).</summary>
		public static RuntimePlatform platform
		{
			get
			{
				if (_platform.HasValue)
				{
					return _platform.Value;
				}
				if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
				{
					return RuntimePlatform.WindowsPlayer;
				}
				if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
				{
					return RuntimePlatform.OSXPlayer;
				}
				return RuntimePlatform.LinuxPlayer;
			}
			set { _platform = value; }
		}

		public static bool isEditor => false;

		/// <summary>The player's version: the newest that the files' own version marks name
		/// (UserDataHolder's path notes of 1.13.0).</summary>
		public static string version => "1.13.0";

		public static string identifier => "com.example.farmgame";

		/// <summary>The stand-in has a working network stack: reachable over the local network.</summary>
		public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;

		public static SystemLanguage systemLanguage => SystemLanguage.English;

		/// <summary>$GAME_DATA_DIR, or a folder under the temp dir when it is unset; created on first use.</summary>
		public static string persistentDataPath
		{
			get
			{
				if (_persistentDataPath == null)
				{
					string dir = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
					if (string.IsNullOrEmpty(dir))
					{
						dir = Path.Combine(Path.GetTempPath(), "farmgame-data");
					}
					Directory.CreateDirectory(dir);
					_persistentDataPath = dir;
				}
				return _persistentDataPath;
			}
		}

		public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

		/// <summary>The name of the scene that SceneManager last loaded.</summary>
		public static string loadedLevelName => SceneManagement.SceneManager.GetActiveScene().name;

		/// <summary>The URLs the game opened (a browser or store page), in order; also logged.</summary>
		public static readonly List<string> OpenedUrls = new List<string>();

		public static void OpenURL(string url)
		{
			OpenedUrls.Add(url);
			Debug.Log("[Application] OpenURL " + url);
		}

		internal static void ResetState()
		{
			_persistentDataPath = null;
			_platform = null;
			OpenedUrls.Clear();
		}
	}

	public static class Screen
	{
		public static int width => 1280;
		public static int height => 720;
	}

	public static class SystemInfo
	{
		/// <summary>A stable id for this machine and data folder.</summary>
		public static string deviceUniqueIdentifier
		{
			get
			{
				using (var sha = System.Security.Cryptography.SHA1.Create())
				{
					byte[] hash = sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName + "|" + Application.persistentDataPath));
					return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
				}
			}
		}
	}

	/// <summary>Game time, advanced by Engine.Tick.</summary>
	public static class Time
	{
		// Kept as a double so that many small steps add up without drift.
		internal static double Elapsed;

		public static float time => (float)Elapsed;
		public static float deltaTime { get; internal set; }

		/// <summary>Game time too: the frames are the only clock here.</summary>
		public static float realtimeSinceStartup => (float)Elapsed;

		public static int frameCount { get; internal set; }
	}

	/// <summary>
	/// The mouse as the host sets it. A button set down reads GetMouseButtonDown during the next
	/// frame only, and GetMouseButtonUp likewise after it is set up. There is no keyboard here.
	/// </summary>
	public static class Input
	{
		private static readonly bool[] _held = new bool[3];
		private static readonly bool[] _downPending = new bool[3];
		private static readonly bool[] _upPending = new bool[3];
		private static readonly bool[] _down = new bool[3];
		private static readonly bool[] _up = new bool[3];

		public static void SetMouseButton(int button, bool down)
		{
			if (_held[button] == down)
			{
				return;
			}
			_held[button] = down;
			if (down)
			{
				_downPending[button] = true;
			}
			else
			{
				_upPending[button] = true;
			}
		}

		public static bool GetMouseButton(int button) => _held[button] || _down[button];
		public static bool GetMouseButtonDown(int button) => _down[button];
		public static bool GetMouseButtonUp(int button) => _up[button];

		/// <summary>No key is ever pressed: the host delivers the mouse only.</summary>
		public static bool GetKeyDown(KeyCode key) => false;

		// Called by Engine.Tick at the start of a frame.
		internal static void BeginFrame()
		{
			for (int i = 0; i < _held.Length; i++)
			{
				_down[i] = _downPending[i];
				_up[i] = _upPending[i];
				_downPending[i] = false;
				_upPending[i] = false;
			}
		}

		internal static void ResetState()
		{
			Array.Clear(_held);
			Array.Clear(_downPending);
			Array.Clear(_upPending);
			Array.Clear(_down);
			Array.Clear(_up);
		}
	}

	/// <summary>
	/// Key/value settings kept in one JSON file (PlayerPrefs.json) under Application.persistentDataPath,
	/// written on every Set and Save.
	/// </summary>
	public static class PlayerPrefs
	{
		private static Dictionary<string, object> _values;

		private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

		private static Dictionary<string, object> Values
		{
			get
			{
				if (_values == null)
				{
					_values = File.Exists(FilePath)
						? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, object>()
						: new Dictionary<string, object>();
				}
				return _values;
			}
		}

		public static bool HasKey(string key) => Values.ContainsKey(key);

		public static string GetString(string key) => GetString(key, "");
		public static string GetString(string key, string defaultValue) => Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue;

		// JSON gives whole numbers back as long.
		public static int GetInt(string key, int defaultValue) => Values.TryGetValue(key, out object v) && v is long l ? (int)l : defaultValue;

		public static void SetString(string key, string value)
		{
			Values[key] = value;
			Save();
		}

		public static void SetInt(string key, int value)
		{
			Values[key] = (long)value;
			Save();
		}

		public static void DeleteKey(string key)
		{
			Values.Remove(key);
			Save();
		}

		public static void Save()
		{
			File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values, Formatting.Indented));
		}

		// Forget the loaded values (the file stays); the next call reads the file again.
		internal static void ResetState()
		{
			_values = null;
		}
	}

	public static class Debug
	{
		public static void Log(object message) => Console.Error.WriteLine(message);
		public static void LogWarning(object message) => Console.Error.WriteLine("Warning: " + message);
		public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
		public static void LogException(Exception exception) => Console.Error.WriteLine("Exception: " + exception);
	}

	/// <summary>The stand-in keeps no download cache: every WWW.LoadFromCacheOrDownload downloads.</summary>
	public static class Caching
	{
		public static bool IsVersionCached(string url, int version) => false;
	}

	/// <summary>
	/// The Android Java bridge. A desktop player has no Java VM, so creating one throws, as Unity does
	/// off Android; the files call it only on Android or inside try/catch. The one plug-in that
	/// answers is the game's OldDataPath: GetOldDataPath gives the named file's path in the data
	/// folder, so that an old save placed there is found.
	/// </summary>
	public class AndroidJavaObject : IDisposable
	{
		public AndroidJavaObject(string className, params object[] args)
		{
			if (!className.EndsWith(".OldDataPath"))
			{
				throw new Exception("AndroidJavaObject " + className + ": no Java VM on a desktop player");
			}
		}

		public void Call(string methodName, params object[] args) => throw new Exception("no Java VM on a desktop player");

		public T Call<T>(string methodName, params object[] args)
		{
			if (methodName != "GetOldDataPath")
			{
				throw new Exception("no Java VM on a desktop player");
			}
			return (T)(object)Path.Combine(Application.persistentDataPath, (string)args[0]);
		}

		public T CallStatic<T>(string methodName, params object[] args) => throw new Exception("no Java VM on a desktop player");
		public T GetStatic<T>(string fieldName) => throw new Exception("no Java VM on a desktop player");

		public void Dispose()
		{
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className)
		{
		}
	}
}
