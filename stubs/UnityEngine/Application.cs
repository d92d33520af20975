// Stand-in for UnityEngine.Application and NetworkReachability (headless engine): paths the host sets, URLs recorded not opened.
using System;
using System.IO;

namespace UnityEngine
{
	public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }
	public enum SystemLanguage { English = 10 }
	public enum RuntimePlatform { IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

	public static class Application
	{
		public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		/// <summary>Every Debug message, after it is written.</summary>
		public static event LogCallback logMessageReceived;
		internal static void RaiseLog(string condition, string stackTrace, LogType type) { logMessageReceived?.Invoke(condition, stackTrace, type); }

		internal static string sPersistent, sStreaming;
		internal static NetworkReachability sReachability = NetworkReachability.ReachableViaLocalAreaNetwork;

		public static string persistentDataPath { get { return sPersistent; } }
		public static string streamingAssetsPath { get { return sStreaming; } }
		/// <summary>
		/// These values are fixed in this stub, whereas Unity reports the real play mode, editor
		/// and platform.
		/// </summary>
		public static bool isPlaying { get { return true; } }
		public static bool isEditor { get { return false; } }
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static NetworkReachability internetReachability { get { return sReachability; } }
		public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }

		/// <summary>Recorded in HeadlessEngine.OpenedUrls; nothing is opened.</summary>
		public static void OpenURL(string url)
		{
			Headless.HeadlessEngine.sOpenedUrls.Add(url);
			Debug.Log("[Application] OpenURL (not opened): " + url);
		}
		/// <summary>The device's advertising id is its fixed device id, with ad tracking limited.</summary>
		public static bool RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback delegateMethod)
		{
			// The callback runs before this returns, and the result is true on every platform; in
			// Unity the answer comes later, and unsupported platforms return false.
			delegateMethod(SystemInfo.deviceUniqueIdentifier, false, null);
			return true;
		}

		internal static void SetPaths(string persistent, string streaming)
		{
			sPersistent = Path.GetFullPath(persistent);
			sStreaming = Path.GetFullPath(streaming ?? Path.Combine(AppContext.BaseDirectory, "StreamingAssets"));
			Directory.CreateDirectory(sPersistent);
		}
		static Application() { SetPaths(Path.Combine(Path.GetTempPath(), "headless-unity", "persistent"), null); }
	}
}
