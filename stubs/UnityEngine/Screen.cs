// Stand-in for UnityEngine.Screen, Resolution and SleepTimeout (headless engine): a fixed portrait phone screen, settable.
namespace UnityEngine
{
	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public static class Screen
	{
		internal const int DefaultWidth = 1080, DefaultHeight = 1920;
		public static int width { get; private set; } = DefaultWidth;
		public static int height { get; private set; } = DefaultHeight;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
		public static Resolution currentResolution { get { return new Resolution { width = width, height = height }; } }
		/// <summary>
		/// Applies the new size at once and ignores fullscreen, unlike Unity, which applies a
		/// resolution switch when the current frame ends.
		/// </summary>
		public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; }
		internal static void Reset() { SetResolution(DefaultWidth, DefaultHeight, true); sleepTimeout = SleepTimeout.SystemSetting; }
	}
}
