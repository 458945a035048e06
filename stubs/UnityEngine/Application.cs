// Stand-in for UnityEngine's Application, Screen, Resolution and QualitySettings: a player on a 1920x1080 display, on Engine.Platform (LinuxPlayer unless set).
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, WebGLPlayer = 17 }

	public enum SystemLanguage { English = 10, French = 14, German = 15, Italian = 21, Spanish = 34 }

	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;

		public static string persistentDataPath
		{
			get
			{
				Directory.CreateDirectory(Engine.PersistentDataPath);
				return Engine.PersistentDataPath;
			}
		}
		public static RuntimePlatform platform => Engine.Platform;
		public static bool isEditor => false;
		/// <summary>
		/// Both values are fixed here, whereas Unity reports the operating system's language and
		/// the device's current network reachability.
		/// </summary>
		public static SystemLanguage systemLanguage => SystemLanguage.English;
		public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
		public static int targetFrameRate { get; set; } = -1;

		public static void Quit() { Engine.QuitRequested = true; }
		/// <summary>
		/// The link is only logged here, whereas Unity hands it to the system to open.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }

		internal static void Log(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);
	}

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }
		public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
	}

	public static class Screen
	{
		static readonly int[] s_modes = { 1024, 768, 1280, 720, 1280, 800, 1366, 768, 1600, 900, 1680, 1050, 1920, 1080 };

		public static int width { get; private set; } = 1920;
		public static int height { get; private set; } = 1080;
		public static bool fullScreen { get; set; } = true;

		public static Resolution[] resolutions
		{
			get
			{
				Resolution[] r = new Resolution[s_modes.Length / 2];
				for (int i = 0; i < r.Length; i++)
				{
					r[i] = new Resolution { width = s_modes[2 * i], height = s_modes[2 * i + 1], refreshRate = 60 };
				}
				return r;
			}
		}

		/// <summary>
		/// Width and height change at once here, whereas in Unity a resolution switch takes effect
		/// only when the current frame ends.
		/// </summary>
		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
			fullScreen = fullscreen;
		}

		internal static void Reset() { SetResolution(1920, 1080, true); }
	}

	public static class QualitySettings
	{
		static readonly string[] s_names = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
		static int s_level = s_names.Length - 1;

		public static string[] names => (string[])s_names.Clone();
		public static int GetQualityLevel() => s_level;
		public static void SetQualityLevel(int index, bool applyExpensiveChanges) { s_level = System.Math.Clamp(index, 0, s_names.Length - 1); }

		internal static void Reset() { s_level = s_names.Length - 1; }
	}
}
