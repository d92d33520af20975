// Stand-in support for the outside services (backend, sign-in, offerwall, notifications): each
// keeps its state in a JSON file under persistentDataPath/services/, which the host or a test may
// read, edit or delete between runs.
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace HeadlessServices
{
	internal static class ServiceFiles
	{
		private static string Directory
		{
			get { return Path.Combine(Application.persistentDataPath, "services"); }
		}

		private static string PathOf(string name)
		{
			return Path.Combine(Directory, name + ".json");
		}

		/// <summary>Reads the service's file, or a fresh state when there is none.</summary>
		public static T Load<T>(string name) where T : new()
		{
			string path = PathOf(name);
			if (!File.Exists(path))
			{
				return new T();
			}
			T state = JsonConvert.DeserializeObject<T>(File.ReadAllText(path));
			return state == null ? new T() : state;
		}

		public static void Save(string name, object state)
		{
			System.IO.Directory.CreateDirectory(Directory);
			File.WriteAllText(PathOf(name), JsonConvert.SerializeObject(state, Formatting.Indented));
		}
	}
}
