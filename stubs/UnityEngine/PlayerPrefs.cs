// Stand-in for UnityEngine.PlayerPrefs (headless engine): a JSON file in persistentDataPath, written on every set and on Save.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		sealed class Store
		{
			public Dictionary<string, int> ints = new Dictionary<string, int>();
			public Dictionary<string, float> floats = new Dictionary<string, float>();
			public Dictionary<string, string> strings = new Dictionary<string, string>();
		}
		static Store sStore;
		static readonly object sLock = new object();

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }
		static Store Data
		{
			get
			{
				if (sStore == null)
					sStore = File.Exists(FilePath) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(FilePath)) ?? new Store() : new Store();
				return sStore;
			}
		}
		internal static void Forget() { lock (sLock) sStore = null; }

		public static void SetInt(string key, int value) { lock (sLock) { Remove(key); Data.ints[key] = value; Write(); } }
		public static void SetFloat(string key, float value) { lock (sLock) { Remove(key); Data.floats[key] = value; Write(); } }
		public static void SetString(string key, string value) { lock (sLock) { Remove(key); Data.strings[key] = value ?? ""; Write(); } }
		public static int GetInt(string key, int defaultValue = 0) { lock (sLock) return Data.ints.TryGetValue(key, out int v) ? v : defaultValue; }
		public static float GetFloat(string key, float defaultValue = 0f) { lock (sLock) return Data.floats.TryGetValue(key, out float v) ? v : defaultValue; }
		public static string GetString(string key, string defaultValue = "") { lock (sLock) return Data.strings.TryGetValue(key, out string v) ? v : defaultValue; }
		public static bool HasKey(string key) { lock (sLock) return Data.ints.ContainsKey(key) || Data.floats.ContainsKey(key) || Data.strings.ContainsKey(key); }
		public static void DeleteKey(string key) { lock (sLock) { Remove(key); Write(); } }
		public static void DeleteAll() { lock (sLock) { sStore = new Store(); Write(); } }
		public static void Save() { lock (sLock) Write(); }

		static void Remove(string key) { Data.ints.Remove(key); Data.floats.Remove(key); Data.strings.Remove(key); }
		static void Write() { File.WriteAllText(FilePath, JsonConvert.SerializeObject(Data, Formatting.Indented)); }
	}
}
