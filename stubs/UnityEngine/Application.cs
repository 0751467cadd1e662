// Stand-in for the Unity engine: Application (paths, platform, level loading through EngineHost's scene builders, URLs, quit, log event).
using System;
using System.IO;

namespace UnityEngine
{
	public sealed class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;

		internal static void RaiseLog(string condition, string stackTrace, LogType type) => logMessageReceived?.Invoke(condition, stackTrace, type);

		internal static string persistentPath;

		public static string persistentDataPath
		{
			get
			{
				if (persistentPath == null)
				{
					string env = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH");
					persistentPath = !string.IsNullOrEmpty(env) ? env
						: Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "UnityStandIn", "persistent");
				}
				Directory.CreateDirectory(persistentPath);
				return persistentPath;
			}
		}

		public static string dataPath => Path.Combine(AppContext.BaseDirectory, "Data");
		public static string streamingAssetsPath => Path.Combine(dataPath, "StreamingAssets");

		public static RuntimePlatform platform =>
			OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;

		/// <summary>
		/// These are fixed here; Unity reports isEditor true whenever it runs inside the Editor,
		/// and isPlaying false there outside Play mode.
		/// </summary>
		public static bool isPlaying => true;
		public static bool isEditor => false;

		internal static SystemLanguage language = SystemLanguage.English;
		public static SystemLanguage systemLanguage => language;

		public static bool runInBackground { get; set; }
		public static int targetFrameRate { get; set; } = -1;

		public static string loadedLevelName => EngineHost.activeScene ?? "";

		public static void LoadLevel(string name) => EngineHost.LoadScene(name, false);
		public static void LoadLevel(int index) => EngineHost.LoadScene(EngineHost.SceneName(index), false);
		public static void LoadLevelAdditive(string name) => EngineHost.LoadScene(name, true);
		public static AsyncOperation LoadLevelAsync(string name) => EngineHost.LoadSceneAsync(name, false);
		public static AsyncOperation LoadLevelAdditiveAsync(string name) => EngineHost.LoadSceneAsync(name, true);

		public static bool HasProLicense() => false;

		/// <summary>
		/// Unity opens the URL in the system browser; this stub only records it in
		/// EngineHost.OpenedUrls and prints it.
		/// </summary>
		public static void OpenURL(string url)
		{
			EngineHost.OpenedUrls.Add(url);
			Console.Out.WriteLine("OpenURL: " + url);
			Console.Out.Flush();
		}

		public static void ExternalEval(string script) => Debug.Log("ExternalEval: " + script);

		public static void Quit() => EngineHost.Quit();

		/// <summary>
		/// Unity saves the rendered frame; this stub writes a fresh Texture2D of screen size, so
		/// the file never shows what was drawn.
		/// </summary>
		public static void CaptureScreenshot(string filename)
		{
			Texture2D blank = new Texture2D(Math.Max(1, Screen.width), Math.Max(1, Screen.height));
			string path = Path.GetFullPath(filename);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllBytes(path, blank.EncodeToPNG());
		}
	}
}
