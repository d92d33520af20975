// Stand-in for UnityEngine.Application and NetworkReachability (headless engine): paths the host sets, URLs recorded not opened.
using System;
using System.IO;

namespace UnityEngine
{
	public enum NetworkReachability { NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2 }
	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German,
		Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian,
		Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
	}
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }

	public static class Application
	{
		public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		/// <summary>Every Debug message, after it is written.</summary>
		public static event LogCallback logMessageReceived;
		internal static void RaiseLog(string condition, string stackTrace, LogType type) { logMessageReceived?.Invoke(condition, stackTrace, type); }

		internal static string sPersistent, sStreaming, sData, sCache;
		internal static NetworkReachability sReachability = NetworkReachability.ReachableViaLocalAreaNetwork;

		public static string persistentDataPath { get { return sPersistent; } }
		public static string streamingAssetsPath { get { return sStreaming; } }
		public static string dataPath { get { return sData; } }
		public static string temporaryCachePath { get { return sCache; } }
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
			delegateMethod(SystemInfo.deviceUniqueIdentifier, false, null);
			return true;
		}

		internal static void SetPaths(string persistent, string streaming, string data)
		{
			sPersistent = Path.GetFullPath(persistent);
			sData = Path.GetFullPath(data ?? AppContext.BaseDirectory);
			sStreaming = Path.GetFullPath(streaming ?? Path.Combine(sData, "StreamingAssets"));
			sCache = Path.Combine(sPersistent, "Cache");
			Directory.CreateDirectory(sPersistent);
			Directory.CreateDirectory(sCache);
		}
		static Application() { SetPaths(Path.Combine(Path.GetTempPath(), "headless-unity", "persistent"), null, null); }
	}
}
