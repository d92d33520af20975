// Stand-in for UnityEngine.Resources (headless engine): text assets and prefab files under the program folder's Resources/, blank placeholders for art.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine.Headless;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly string[] sTextExtensions = { ".json", ".txt", ".bytes", ".csv", ".xml", ".html", ".htm", ".yaml" };
		static readonly Dictionary<(string, Type), Object> sCache = new Dictionary<(string, Type), Object>();
		static readonly string sRoot = Path.Combine(AppContext.BaseDirectory, "Resources");

		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

		/// <summary>
		/// GameObject (or a component of it): "&lt;path&gt;.prefab.json"; TextAsset: "&lt;path&gt;.json|.txt|.bytes|..."; ScriptableObject:
		/// "&lt;path&gt;.asset.json" (its fields); other assets (Sprite, Texture2D, Shader, Material...): a blank placeholder named after the path.
		/// </summary>
		public static Object Load(string path, Type systemTypeInstance)
		{
			if (path == null) return null;
			if (sCache.TryGetValue((path, systemTypeInstance), out Object cached) && cached) return cached;
			Object found = Find(path, systemTypeInstance);
			if (found) sCache[(path, systemTypeInstance)] = found;
			return found;
		}

		static Object Find(string path, Type type)
		{
			string file = Path.Combine(sRoot, path);
			if (typeof(Component).IsAssignableFrom(type))
				return (Load(path, typeof(GameObject)) as GameObject)?.GetComponent(type);
			if (type.IsAssignableFrom(typeof(GameObject)) && File.Exists(file + ".prefab.json"))
			{
				GameObject prefab = PrefabReader.Load(file + ".prefab.json");
				prefab.name = Path.GetFileName(path);
				return prefab;
			}
			if (type.IsAssignableFrom(typeof(TextAsset)))
			{
				string text = sTextExtensions.Select(e => file + e).FirstOrDefault(File.Exists);
				if (text != null) return new TextAsset(File.ReadAllBytes(text)) { name = Path.GetFileName(path) };
				if (type == typeof(TextAsset)) return null;
			}
			if (typeof(ScriptableObject).IsAssignableFrom(type))
			{
				if (!File.Exists(file + ".asset.json")) return null;
				ScriptableObject so = ScriptableObject.CreateInstance(type);
				PrefabReader.Apply(so, JObject.Parse(File.ReadAllText(file + ".asset.json")), null);
				so.name = Path.GetFileName(path);
				return so;
			}
			if (type == typeof(Object) || type.IsAbstract && type != typeof(Texture)) return null;
			var placeholder = (Object)Serialized.New(type == typeof(Texture) ? typeof(Texture2D) : type);
			placeholder.name = Path.GetFileName(path);
			return placeholder;
		}

		public static void UnloadAsset(Object assetToUnload)
		{
			foreach (var key in sCache.Where(p => ReferenceEquals(p.Value, assetToUnload)).Select(p => p.Key).ToList()) sCache.Remove(key);
		}
		/// <summary>Loaded assets stay cached (they are small); the operation is done at once.</summary>
		public static AsyncOperation UnloadUnusedAssets()
		{
			var op = new AsyncOperation();
			op.Complete();
			return op;
		}
		internal static void Clear() { sCache.Clear(); }
	}
}
