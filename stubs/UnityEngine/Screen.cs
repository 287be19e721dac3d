// Stand-in for UnityEngine.Screen (Unity engine): a fixed 1280x720 window, not full screen; SetResolution changes the size as Unity allows.
namespace UnityEngine
{
	public static class Screen
	{
		static int screenWidth = 1280;
		static int screenHeight = 720;
		static bool isFullScreen;

		public static int width
		{
			get { return screenWidth; }
		}

		public static int height
		{
			get { return screenHeight; }
		}

		public static float dpi
		{
			get { return 96f; }
		}

		public static bool fullScreen
		{
			get { return isFullScreen; }
			set { isFullScreen = value; }
		}

		public static int sleepTimeout = SleepTimeout.SystemSetting;

		public static Resolution currentResolution
		{
			get { return Make(1920, 1080); }
		}

		public static Resolution[] resolutions
		{
			get { return new Resolution[] { Make(800, 600), Make(1024, 768), Make(1280, 720), Make(1280, 800), Make(1366, 768), Make(1600, 900), Make(1920, 1080) }; }
		}

		static Resolution Make(int w, int h)
		{
			Resolution r = new Resolution();
			r.width = w;
			r.height = h;
			return r;
		}

		// Back to the starting window (between tests)
		internal static void Reset()
		{
			screenWidth = 1280;
			screenHeight = 720;
			isFullScreen = false;
			sleepTimeout = SleepTimeout.SystemSetting;
		}

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			if(width <= 0 || height <= 0)
				return;
			screenWidth = width;
			screenHeight = height;
			isFullScreen = fullscreen;
		}
	}
}
