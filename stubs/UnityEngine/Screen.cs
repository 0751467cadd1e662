// Stand-in for the Unity engine: the screen (a virtual 1280x720 window unless the host sets another size).
namespace UnityEngine
{
	public static class Screen
	{
		static readonly Resolution[] s_Resolutions =
		{
			new Resolution { width = 800, height = 600, refreshRate = 60 },
			new Resolution { width = 1024, height = 768, refreshRate = 60 },
			new Resolution { width = 1280, height = 720, refreshRate = 60 },
			new Resolution { width = 1920, height = 1080, refreshRate = 60 }
		};

		public static int width { get; set; } = 1280;
		public static int height { get; set; } = 720;
		public static bool fullScreen { get; set; }
		public static float dpi => 96f;

		// the monitor: the largest listed mode
		public static Resolution currentResolution => s_Resolutions[s_Resolutions.Length - 1];
		public static Resolution[] resolutions => (Resolution[])s_Resolutions.Clone();

		public static void SetResolution(int w, int h, bool full)
		{
			width = w;
			height = h;
			fullScreen = full;
		}

		public static void SetResolution(int w, int h, bool full, int preferredRefreshRate) { SetResolution(w, h, full); }
	}
}
