// Stand-in for UnityEngine.AssetBundle, AssetBundleRequest and Caching (headless engine): a bundle file is JSON naming assets under Resources/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Headless bundle file: {"assets": {"assets/prefabs/x.prefab": "Resources/path", ...}, "scenes": ["Assets/Scenes/Name.unity"], "main": "asset name"}.
	/// Assets load through Resources by their path; scenes must be registered with the host.
	/// </summary>
	public sealed class AssetBundle : Object
	{
		Dictionary<string, string> mAssets = new Dictionary<string, string>();
		string[] mScenes = new string[0];
		string mMain;

		internal static AssetBundle FromBytes(byte[] data, string source)
		{
			try
			{
				JObject json = JObject.Parse(new UTF8Encoding(false).GetString(data).TrimStart('\uFEFF'));
				return new AssetBundle
				{
					name = Path.GetFileNameWithoutExtension(source),
					mAssets = json["assets"]?.ToObject<Dictionary<string, string>>() ?? new Dictionary<string, string>(),
					mScenes = json["scenes"]?.ToObject<string[]>() ?? new string[0],
					mMain = (string)json["main"]
				};
			}
			catch (Exception e)
			{
				Debug.LogError("The AssetBundle '" + source + "' can't be loaded: " + e.Message);
				return null;
			}
		}

		public string[] GetAllAssetNames() { return mAssets.Keys.ToArray(); }
		public string[] GetAllScenePaths() { return (string[])mScenes.Clone(); }
		public Object mainAsset { get { return mMain == null ? null : LoadAsset(mMain); } }

		/// <summary>By full asset name or by file name without extension, ignoring case (as Unity).</summary>
		public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }
		public T LoadAsset<T>(string name) where T : Object { return LoadAsset(name, typeof(T)) as T; }
		public Object LoadAsset(string name, Type type)
		{
			string key = mAssets.Keys.FirstOrDefault(k => string.Equals(k, name, StringComparison.OrdinalIgnoreCase))
				?? mAssets.Keys.FirstOrDefault(k => string.Equals(Path.GetFileNameWithoutExtension(k), name, StringComparison.OrdinalIgnoreCase));
			return key == null ? null : Resources.Load(mAssets[key], type);
		}
		public AssetBundleRequest LoadAssetAsync(string name) { return LoadAssetAsync(name, typeof(Object)); }
		public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object { return LoadAssetAsync(name, typeof(T)); }
		public AssetBundleRequest LoadAssetAsync(string name, Type type)
		{
			var request = new AssetBundleRequest { mAsset = LoadAsset(name, type) };
			request.Complete();
			return request;
		}
		/// <summary>The bundle object is gone afterwards (compares equal to null).</summary>
		public void Unload(bool unloadAllLoadedObjects) { mDestroyed = true; }
	}

	public sealed class AssetBundleRequest : AsyncOperation
	{
		internal Object mAsset;
		public Object asset { get { return mAsset; } }
	}

	public static class Caching
	{
		public static bool enabled { get { return true; } }
		public static bool ready { get { return true; } }
	}
}
