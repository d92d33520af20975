// Stand-in for UnityEngine.PlayerPrefs (headless engine): a JSON file in persistentDataPath, written on every set and on Save.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
	/// <summary>
	/// Writes the whole file on every SetInt or SetString, where Unity writes to disk on Save or on
	/// quit; GetInt, floats and deleting keys are absent.
	/// </summary>
	public static class PlayerPrefs
	{
		sealed class Store
		{
			public Dictionary<string, int> ints = new Dictionary<string, int>();
			public Dictionary<string, string> strings = new Dictionary<string, string>();
		}
		static Store sStore;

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
		internal static void Forget() { sStore = null; }

		public static void SetInt(string key, int value) { Data.strings.Remove(key); Data.ints[key] = value; Save(); }
		public static void SetString(string key, string value) { Data.ints.Remove(key); Data.strings[key] = value ?? ""; Save(); }
		public static string GetString(string key, string defaultValue = "") { return Data.strings.TryGetValue(key, out string v) ? v : defaultValue; }
		public static bool HasKey(string key) { return Data.ints.ContainsKey(key) || Data.strings.ContainsKey(key); }
		public static void Save() { File.WriteAllText(FilePath, JsonConvert.SerializeObject(Data, Formatting.Indented)); }
	}
}
