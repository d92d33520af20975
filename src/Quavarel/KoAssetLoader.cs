using System;
using System.Collections.Generic;
using System.Text;
using Quavarel.Managers;
using Quavarel.Newtonsoft.Json;
using Quavarel.Sideloading;
using UnityEngine;

namespace Quavarel
{
    /// <summary>
    /// Loads data and assets for the framework. JSON comes from the Resources text asset at the
    /// given path (or, with useResources false, the path argument is the JSON itself); with
    /// readFromFile a copy of the asset side-loaded into the cache under the same id is read
    /// instead. An absent list loads as empty.
    /// </summary>
    public static class KoAssetLoader
    {
        public static bool HasInternetConnectionViaSideloader
        {
            get { return Application.internetReachability != NetworkReachability.NotReachable; }
        }

        public static List<T> LoadJSONList<T>(string path, bool useResources = true, bool readFromFile = false)
        {
            string json = LoadText(path, useResources, readFromFile);
            return (json == null ? null : JsonConvert.DeserializeObject<List<T>>(json)) ?? new List<T>();
        }

        public static Dictionary<TKey, TValue> LoadJSONDictionary<TKey, TValue>(string path, Func<TValue, TKey> keySelector, bool useResources = true, bool readFromFile = false)
        {
            Dictionary<TKey, TValue> result = new Dictionary<TKey, TValue>();
            foreach (TValue value in LoadJSONList<TValue>(path, useResources, readFromFile))
            {
                result[keySelector(value)] = value;
            }
            return result;
        }

        /// <summary>
        /// The JSON text of a data asset, or null (logged) if there is none.
        /// </summary>
        internal static string LoadText(string path, bool useResources = true, bool readFromFile = false)
        {
            if (!useResources)
            {
                return path;
            }
            if (readFromFile && KoSingletonManager<KoSideloadingCache>.Exists)
            {
                byte[] sideloaded = KoSingletonManager<KoSideloadingCache>.Get.GetAsset(path);
                if (sideloaded != null)
                {
                    return Encoding.UTF8.GetString(sideloaded);
                }
            }
            TextAsset asset = Resources.Load<TextAsset>(path);
            if (asset == null)
            {
                KoLogger.LogWarning("Assets", "No data asset at " + path);
                return null;
            }
            return asset.text;
        }

        /// <summary>
        /// A prefab by its managed asset id through the prefab loader, else any asset by its
        /// Resources path.
        /// </summary>
        public static T LoadAsset<T>(string id) where T : UnityEngine.Object
        {
            T asset = null;
            if (typeof(T) == typeof(GameObject) && KoSingletonManager<KoPrefabLoader>.Exists)
            {
                asset = KoSingletonManager<KoPrefabLoader>.Get.LoadPrefabDirect(id) as T;
            }
            return asset != null ? asset : Resources.Load<T>(id);
        }

        /// <summary>
        /// A sprite of an atlas: from the atlases streamed by the prefab loader, else the sprite
        /// at Resources path atlasPath/spriteName.
        /// </summary>
        public static Sprite LoadSpriteFromAtlas(string atlasPath, string spriteName)
        {
            Sprite sprite = null;
            if (KoSingletonManager<KoPrefabLoader>.Exists)
            {
                sprite = KoSingletonManager<KoPrefabLoader>.Get.LoadSpriteFromSteamingAssets(atlasPath, spriteName);
            }
            return sprite != null ? sprite : Resources.Load<Sprite>(atlasPath + "/" + spriteName);
        }
    }
}
