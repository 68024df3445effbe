// Stand-in for UnityEngine.Screen (headless: a 1920x1080 full screen; see README).
namespace UnityEngine
{
	/// <summary>
	/// Fixed values, where Unity reports the real display.
	/// </summary>
	public static class Screen
	{
		public static int width => 1920;
		public static int height => 1080;
		public static bool fullScreen => true;
		public static Resolution currentResolution => new Resolution { width = width, height = height };
		public static int sleepTimeout { get; set; }
	}

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
	}
}
