// Stand-in for UnityEngine.SystemInfo and DeviceType (headless engine): a fixed, made-up device.
namespace UnityEngine
{
	public enum DeviceType { Unknown = 0, Handheld = 1, Console = 2, Desktop = 3 }

	public static class SystemInfo
	{
		/// <summary>
		/// The same identifier on every run and machine in this stub, unlike Unity, where it
		/// differs per device.
		/// </summary>
		public static string deviceUniqueIdentifier { get { return "5a1e55d3c1ee4e0f9b7d0c2e8f6a4b3c21d0e9f8"; } }
		public static string deviceModel { get { return "Headless"; } }
		public static string deviceName { get { return "headless"; } }
		public static DeviceType deviceType { get { return DeviceType.Desktop; } }
		public static string operatingSystem { get { return "Headless OS 1.0"; } }
		public static int processorCount { get { return 4; } }
		public static string processorType { get { return "Headless CPU"; } }
		public static int systemMemorySize { get { return 4096; } }
	}
}
