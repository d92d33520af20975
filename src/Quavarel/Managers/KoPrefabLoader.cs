using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Quavarel.Sideloading;
using Quavarel.Utils;
using System.Security.Cryptography;
using Quavarel.Extensions;

namespace Quavarel.Managers {
    /// <summary>
    /// Quavarel's prefab creation and serialization manager. Attempting to pool objects should be done via PoolManager.
    /// 
    /// The prefab loader has network and disk support for Asset Bundles. 
    /// In the editor, it will use the actual prefab on the disk, unless 
    /// <see cref="useBundleScenesInEditor"/> is true. You may load your prefabs with  the blocking LoadPrefabDirect, or with  LoadPrefab.
    /// 
    /// This class is setup to be a mediator class and work in conjunction with the sideloader/patching system and asset bundle system.
    /// <para>
    /// LoadPrefab can not create prefabs that are not in an Asset Bundle
    /// </para>
    /// </summary>
    public class KoPrefabLoader : KoSingletonManager<KoPrefabLoader> {
		/// <summary>
		/// Set this to true to ensure you are using asset bundle prefabs in the editor. This is 
		/// useful to check camera bugs in the editor.
		/// </summary>
		public bool useBundleScenesInEditor = false;

		/// <summary>
		/// A lookup table to retieve the asset bundles corresponding to the managed asset id
		/// </summary>
		protected Dictionary<string, ManagedAssetBundle> assetBundles = new Dictionary<string, ManagedAssetBundle>();

		/// <summary>
		/// A lookup table to retrieve the managed asset data corresponding to the managed asset id
		/// </summary>
		protected Dictionary<string, KoManagedAssetData> managedAssetDataLookupTable = new Dictionary<string, KoManagedAssetData>();



		/// <summary>
		/// Sprite metadata per atlas, keyed first by the lowercased AtlasNames entry minus its last
		/// four characters, then by sprite name.
		/// </summary>
		protected Dictionary<string, Dictionary<string, KoSpriteMetaData>> streamedAtlasLookupTable = new Dictionary<string, Dictionary<string, KoSpriteMetaData>>();
		/// <summary>
		/// Textures use the same keys. Lookups append ".png" to the atlas name, so keys must end in
		/// ".png". For example, an entry "ui.png.txt" gives the key "ui.png".
		/// </summary>
		protected Dictionary<string, Texture2D> streamedTextures = new Dictionary<string, Texture2D>();


        /// <summary>
        /// Initialize runs in Awake, so the atlas tables start filling early but stay empty until
        /// the streaming-asset requests finish.
        /// </summary>
        protected override void Awake () {
			base.Awake ();
			Initialize();
		}

		protected override void OnDestroy() {
			// Unload(true) also destroys assets loaded from each bundle. Locked bundles refuse to
			// unload and stay loaded.
			if (assetBundles != null) {
				assetBundles.ForEachValue((ManagedAssetBundle bundle) => {
					bundle.Unload(true);
				});
			}

			base.OnDestroy();
		}


        #region Prefab and AB Loading 

        public virtual void Initialize() {
			// Both coroutines read the same AtlasNames list and run independently; neither waits
			// for the other.
			StartCoroutine (LoadTextFiles ());
			StartCoroutine (LoadTextureFiles ());
		}

		IEnumerator LoadTextureFiles(){
			List<string> atlasNames = KoAssetLoader.LoadJSONList<string> ("AtlasNames", true, true); 

			for (int i = 0; i < atlasNames.Count; ++i) {
				string atlasName = atlasNames [i];
				// Drops the last four characters of the entry. An entry shorter than four
				// characters throws.
				atlasName = atlasName.Remove (atlasName.Length - 4);

				string filePath = Path.Combine (Application.streamingAssetsPath, "Atlases/" + atlasName);
				WWW textureWWW = new WWW (filePath);


                // Yielding a WWW suspends the coroutine until the request completes.
                yield return textureWWW;
                //Wait until texture is downloaded

                if (!streamedTextures.ContainsKey(atlasName)) {
                    streamedTextures.Add (atlasName.ToLower(), textureWWW.texture);
				}
			}
		}

		IEnumerator LoadTextFiles(){
			List<string> atlasNames = KoAssetLoader.LoadJSONList<string> ("AtlasNames", true, true); 

			for (int i = 0; i < atlasNames.Count; ++i) {
				//Start download
				string filePath = Path.Combine (Application.streamingAssetsPath, "Atlases/" + atlasNames [i]);
				WWW textWWW = new WWW (filePath);

                yield return textWWW;
                //Wait until text is downloaded


                List<KoSpriteMetaData> spriteMetaData = KoAssetLoader.LoadJSONList<KoSpriteMetaData>(textWWW.text, false, false);
				for (int j = 0; j < spriteMetaData.Count; ++j) {
					string atlasName = atlasNames [i].Remove (atlasNames [i].Length - 4).ToLower();
					if (!streamedAtlasLookupTable.ContainsKey(atlasName)) {
						streamedAtlasLookupTable.Add (atlasName, new Dictionary<string, KoSpriteMetaData> ());
					}

					// A later entry with the same sprite name replaces the earlier one.
					if (!streamedAtlasLookupTable[atlasName].ContainsKey(spriteMetaData[j].name)) {
						streamedAtlasLookupTable[atlasName].Add (spriteMetaData[j].name, spriteMetaData[j]);
					}else{
						streamedAtlasLookupTable[atlasName][spriteMetaData[j].name] = spriteMetaData[j];
					}
				}
			}
		}

		/// <summary>
		/// Synchronous lookup. It returns null until both the texture and the metadata of the atlas
		/// have streamed in, or when the sprite name is absent. A new Sprite at 100 pixels per unit
		/// is created on every call.
		/// </summary>
		public Sprite LoadSpriteFromSteamingAssets(string atlasPath, string spriteName){
			Sprite sprite = null;
			// Only the part after the last '/' names the atlas, so "UI/icons" becomes "icons.png".
			// With no '/', LastIndexOf gives -1 and Remove(0, 0) keeps the whole path.
			int index = atlasPath.LastIndexOf ("/");
			string atlasName = atlasPath.Remove (0, index + 1);
			atlasName += ".png";

			if (streamedTextures.ContainsKey(atlasName.ToLower())) {
				if(streamedAtlasLookupTable.ContainsKey(atlasName.ToLower())){
					if (streamedAtlasLookupTable[atlasName.ToLower()].ContainsKey (spriteName)) {
						Texture2D tex = streamedTextures [atlasName.ToLower()];

						if (tex != null) {
							KoSpriteMetaData spriteMetaData = streamedAtlasLookupTable [atlasName.ToLower()] [spriteName];
							sprite = Sprite.Create (tex, spriteMetaData.rect, spriteMetaData.pivot, 100);
						}
					}
				}
			}


			return sprite;
		}

		/// <summary>
		/// The async variant streams the texture file again instead of using the cached texture. It
		/// falls back to KoAssetLoader.LoadSpriteFromAtlas when metadata or texture is missing. The
		/// callback always runs, possibly with null.
		/// </summary>
		public void LoadSpriteFromSteamingAssets(string atlasPath, string spriteName, Action<Sprite> callback){
			StartCoroutine (LoadSprite (atlasPath, spriteName, callback));
		}

		private IEnumerator LoadSprite(string atlasPath, string spriteName, Action<Sprite> callback){
			Sprite sprite = null;
			int index = atlasPath.LastIndexOf ("/");
			string atlasName = atlasPath.Remove (0, index + 1);
			atlasName += ".png";

			if(streamedAtlasLookupTable.ContainsKey(atlasName.ToLower())){
				if (streamedAtlasLookupTable [atlasName.ToLower ()].ContainsKey (spriteName)) {
					KoSpriteMetaData spriteMetaData = streamedAtlasLookupTable [atlasName.ToLower ()] [spriteName];

                    string filePath = Path.Combine (Application.streamingAssetsPath, "Atlases/" + atlasName);
					WWW textureWWW = new WWW (filePath);
					yield return textureWWW;

					Texture2D tex = textureWWW.texture;

					if (tex != null) {
						sprite = Sprite.Create (tex, spriteMetaData.rect, spriteMetaData.pivot, 100);
					}
				}
			}

			if (sprite == null) {
				sprite = KoAssetLoader.LoadSpriteFromAtlas (atlasPath, spriteName);
			}

			callback (sprite);
		}
		
        /// <summary>
        /// Blocking load from Resources. Returns null when the id is unknown or has no
        /// resourcePath.
        /// </summary>
        public GameObject LoadPrefabDirect(string managedAssetID) {
			GameObject result = null;
			KoManagedAssetData data = GetManagedAssetData(managedAssetID);


			if (data != null && !string.IsNullOrEmpty(data.resourcePath)) {
				result = Resources.Load<GameObject>(data.resourcePath);
			}


            return result;
        }

        /// <summary>
        /// In the editor, unless useBundleScenesInEditor is set, this loads the scene named by
        /// subAssetID directly. Otherwise it loads the bundle and opens its first scene. A non-null
        /// lock keeps the bundle from unloading until that owner releases it.
        /// </summary>
        public IEnumerator LoadSceneAsync(string assetID, object @lock, LoadSceneMode mode = LoadSceneMode.Single)
        {
            ManagedAssetBundle managedBundle = null;
            KoManagedAssetData managedData = GetManagedAssetData(assetID);

            if (Application.isEditor && useBundleScenesInEditor == false)
            {
                var sceneLoadRequest = SceneManager.LoadSceneAsync(managedData.subAssetID, mode);
                sceneLoadRequest.allowSceneActivation = true;

                yield return sceneLoadRequest;
            }
            else
            {
                yield return StartCoroutine(GetManagedAssetBundle(managedData, (ManagedAssetBundle _managedBundle) => {
                    managedBundle = _managedBundle;
                }));

                // The implicit bool conversion is false for null and for a bundle whose
                // AssetBundle was unloaded.
                if (((bool)managedBundle) == true)
                {
                    // A failed lock is only logged; the scene still loads without the bundle being
                    // held.
                    if (@lock != null && managedBundle.Semaphore.Lock(@lock) == false)
                    {
                        KoLogger.LogError(string.Format("[KoPrefabLoader] LoadSceneAsync: The asset bundle \"{0}\", \"{1}\" could not be locked with \"{2}\"",
                            managedData.id, managedData.assetBundleID, @lock));
                    }

                    // All sub-assets are loaded before the scene is activated.
                    yield return StartCoroutine(managedBundle.LoadAllAsync());

                    // Only the first scene path is used, loaded by its file name without
                    // extension. A bundle with no scenes throws here.
                    string sceneName = Path.GetFileNameWithoutExtension(managedBundle.Bundle.GetAllScenePaths()[0]);

                    KoLogger.Log(string.Format("[KoPrefabLoader] LoadSceneAsync: Loading scene \"{0}\" in mode \"{1}\"",
                        sceneName, mode));

                    var request = SceneManager.LoadSceneAsync(sceneName, mode);
                    request.allowSceneActivation = true;

                    yield return request;
                }
                else
                {
                    KoLogger.LogError(string.Format("[KoPrefabLoader] LoadSceneAsync: Could not find managed asset bundle \"{0}\"", assetID));
                }
            }
        }

        /// <summary>
        /// Returns the path to a local asset bundle. The prefab loader first attempts to use this, 
        /// as it removes an internet request.
        /// </summary>
        /// <returns></returns>
        protected virtual string GetLocalAssetBundlePath(KoManagedAssetData assetData) {
			Debug.Log (Application.streamingAssetsPath + "/" + assetData.assetBundleID);
			// The bundle file is named by assetBundleID directly under the streaming assets
			// folder.
			return string.Format("{0}/{1}", Application.streamingAssetsPath, assetData.assetBundleID);
		}

		/// <summary>
		/// Returns the path to the cached asset bundle. This should first check the sideloading cache, and if its 
		/// not there, it should see if the AutoPatcher or any other mechanisms may require a downloaded AB from the internet.
		/// 
		/// wwwURL and wwwVersion will only be used if the AB is not found.
		/// </summary>
		/// <param name="assetData"></param>
		/// <param name="wwwURL"></param>
		/// <param name="wwwVersion"></param>
		protected virtual void GetCachedAssetBundlePath(KoManagedAssetData assetData, out string wwwURL, out int wwwVersion) {
			// These defaults mean no cached bundle. A null URL makes GetManagedAssetBundle skip
			// the cache and try the local file.
			wwwURL = null;
			wwwVersion = -1;

			if (KoSingletonManager<KoSideloadingCache>.Exists == false) {
				KoLogger.LogError("[KoPrefabLoader] Asset bundles have not been setup with KoSideloader or KoSideloadingCache yet");
			}
        }

		/// <summary>
		/// Returns the registered bundle while it is still loaded. Otherwise it tries the cached
		/// bundle, then the local file, and registers whatever loads under data.id. The callback
		/// gets null on failure or when data is null.
		/// </summary>
		protected IEnumerator GetManagedAssetBundle(KoManagedAssetData data, Action<ManagedAssetBundle> callback) {
			ManagedAssetBundle result = null;

			if (data != null) {
				if (assetBundles.TryGetValue (data.id, out result) == true) {
					// An entry whose AssetBundle was unloaded outside the loader is dropped here
					// and reloaded below.
					if (((bool)result) == false) {
						KoLogger.LogWarning (string.Format("[KoPrefabLoader] GetManagedAssetBundle: The asset bundle \"{0}\" has been unloaded, removing from list.", data.id));
						assetBundles.Remove (data.id);
						result = null;
					}
				}

				if (result == null) {
					//The ManagedAssetBundle has to be created first, then loaded
					AssetBundle bundle = null;
					string path = null;
					int version = 0;

					GetCachedAssetBundlePath (data, out path, out version);

					if (string.IsNullOrEmpty (path) == false) {
						// The version selects the cache entry; a different version downloads the
						// bundle again.
						using (WWW www = WWW.LoadFromCacheOrDownload (path, version)) {
							yield return www;

							if (string.IsNullOrEmpty (www.error) == true) {
								bundle = www.assetBundle;
								KoLogger.Log (string.Format ("[KoPrefabLoader] GetManagedAssetBundle: Using cached asset bundle for \"{0}\", \"{1}\"", data.id, data.assetBundleID));
							} else {
								KoLogger.LogWarning (string.Format ("[KoPrefabLoader] GetManagedAssetBundle: The cached asset bundle \"{0}\", \"{1}\" could not be loaded with error \"{2}\"", data.id, data.assetBundleID, www.error));
							}
						}
					}

					path = GetLocalAssetBundlePath (data);
					Debug.Log (path);
					// The local file is tried only when no cached bundle loaded and the file
					// exists.
					if (bundle == null && string.IsNullOrEmpty (path) == false && KoObjectTools.DoesFileExist (path) == true) {
						using (WWW www = new WWW (path)) {
							yield return www;

							if (string.IsNullOrEmpty (www.error) == true) {
								if (www.assetBundle == null) {
									Debug.Log ("www assetbundle is null");
								}
								if (www.assetBundle != null) {
									bundle = www.assetBundle;
									KoLogger.Log (string.Format ("[KoPrefabLoader] GetManagedAssetBundle: Using local asset bundle for \"{0}\", \"{1}\"", data.id, data.assetBundleID));
								} else {
									Debug.Log ("www assetbundle is null for:" + path);
								}
							} else {
								KoLogger.LogWarning (string.Format ("[KoPrefabLoader] GetManagedAssetBundle: The local asset bundle \"{0}\", \"{1}\" could not be loaded with error \"{2}\"", data.id, data.assetBundleID, www.error));
							}
						}
					}

					if(bundle != null){
						result = new ManagedAssetBundle ();
						result.ID = data.id;
						result.Bundle = bundle;

						// Indexer assignment overwrites any stale entry with the same id.
						assetBundles [result.ID] = result;
					}else{
						Debug.Log ("bundle is null,dataid = " + data.id);
					}
				}
			}

			// The callback runs on every path, including failure, when result is null.
			if (callback != null) {
				callback (result);
			} else {
				KoLogger.LogWarning ("[KoPrefabLoader] GetManagedAssetBundle invoked without a callback. All async operations should include a callback");
			}
		}

		/// <summary>
		/// Loads and async loads the gameobject at a given path 
		/// </summary>
		/// <returns>the async proccess coroutine</returns>
		/// <param name="managedAssetID">The managed asset id to load.</param>
		/// <param name="testDelaySeconds">Added delay time in seconds for testing purposes (defaults 0.0)</param>
		public IEnumerator LoadPrefabWithTestDelay(string managedAssetID, float testDelaySeconds, Action<GameObject> callback) {
			// Waits first, then runs LoadPrefab inside the same coroutine.
			yield return new WaitForSeconds(testDelaySeconds);
			yield return LoadPrefab(managedAssetID, callback);
		}

		/// <summary>
		/// The bundle is tried first only when the data names both a bundle and a sub-asset.
		/// Resources is the fallback when that yields nothing. The callback may receive null.
		/// </summary>
		public IEnumerator LoadPrefab(string managedAssetID, Action<GameObject> callback)
		{
			GameObject result = null;
			KoManagedAssetData managedData = GetManagedAssetData (managedAssetID);

			if (managedData != null && string.IsNullOrEmpty (managedData.assetBundleID) == false && string.IsNullOrEmpty (managedData.subAssetID) == false) {
				// The bundle is released right after loading with Unload(false), so the returned
				// prefab stays usable.
				yield return StartCoroutine(GetAndUnloadBundleSubAsset<GameObject>(managedAssetID, (GameObject obj) => {
					result = obj;
				}));
			}

			if (result == null) {
				result = LoadPrefabDirect (managedAssetID);
			}

			if (callback != null) {
				callback (result);
			} else {
				KoLogger.LogWarning ("[KoPrefabLoader] LoadPrefab invoked without a callback. All async operations should include a callback");
			}
		}

        #endregion
        #region AB Sub-asset Functions

        /// <summary>
        /// Grabs managed asset data from the asset data lookup table
        /// </summary>
        /// <param name="assetID"></param>
        /// <returns>managed asset data; null if not found.</returns>
        public KoManagedAssetData GetManagedAssetData(string assetID) {
			KoManagedAssetData data = null;

			// A null id returns null instead of throwing from the dictionary lookup.
			if (assetID != null) {
				managedAssetDataLookupTable.TryGetValue (assetID, out data);
			}

			return data;
		}

		/// <summary>
		/// Load a sub asset from an asset bundle
		/// This will automatically associate the bundle with the current lock.
		/// Use ReleaseAssetBundle to remove an association with a given lock, which
		/// will unload the asset if no other lock holds the bundle.
		/// </summary>
		/// <param name="assetID">The managed asset id</param>
		/// <param name="lock">the lock/owner of the bundle (every released calls ReleaseAssetBundle with this)</param>
		/// <param name="callback">callback(the managedAssetBundle)</param>
		/// <returns></returns>
		public IEnumerator GetBundleSubAsset<T>(string assetID, object @lock, Action<T> callback) where T : UnityEngine.Object {
			ManagedAssetBundle managedBundle = null;
			KoManagedAssetData managedData = GetManagedAssetData (assetID);
			T result = null;

			yield return StartCoroutine(GetManagedAssetBundle(managedData, (ManagedAssetBundle bundle) => {
				managedBundle = bundle;
			}));

			if ((bool)managedBundle) {
				if (@lock != null && managedBundle.Semaphore.Lock (@lock) == false) {
					KoLogger.LogError (string.Format ("[KoPrefabLoader] GetBundleSubAsset: The asset bundle \"{0}\", \"{1}\" could not be locked with \"{2}\"", managedData.id, managedData.assetBundleID, @lock));
				}

				yield return StartCoroutine(managedBundle.LoadSubAssetAsync<T>(managedData.subAssetID, (T asset) => {
					result = asset;
				}));

				// LoadSubAssetAsync skips its callback when the asset is missing, so result stays
				// null and this logs an error.
				if (!(bool)result) {
					KoLogger.LogError (string.Format ("[KoPrefabLoader] GetBundleSubAsset: The asset bundle \"{0}\", \"{1}\" does not contain the subasset \"{2}\"", managedData.id, managedData.assetBundleID, managedData.subAssetID));
				}
			}

			if (callback != null) {
				callback(result);
			} else {
				KoLogger.LogWarning("[KoPrefabLoader] GetBundleSubAsset invoked without a callback. All async operations should include a callback");
			}
		}

		/// <summary>
		/// Load a sub asset from an asset bundle and release the asset bundle.
		/// 
		/// This calls GetBundleSubAsset then ReleaseAssetBundle in a coroutine.
		/// </summary>
		/// <param name="assetID">The managed asset id</param>
		/// <param name="callback">callback(the unloaded managedAssetBundle)</param>
		/// <returns></returns>
		public IEnumerator GetAndUnloadBundleSubAsset<T>(string assetID, Action<T> callback) where T : UnityEngine.Object {
			T result = null;

			yield return StartCoroutine(GetBundleSubAsset<T>(assetID, null, (T obj) => {
				result = obj;
			}));

			// With a null lock, this unloads the bundle unless another owner holds it. Loaded
			// assets are kept because unloadSubAssets is false.
			ReleaseAssetBundle (assetID, null);

			if (callback != null) {
				callback(result);
			} else {
				KoLogger.LogWarning("[KoPrefabLoader] GetAndUnloadBundleSubAsset invoked without a callback. All async operations should include a callback");
			}
		}

		/// <summary>
		/// Released an asset bundle
		/// </summary>
		/// <param name="assetID">The managed asset id</param>
		/// <param name="lock">the lock/owner of the bundle (every released calls ReleaseAssetBundle with this)</param>
		/// <returns>true if the bundle was unloaded.</returns>
		public bool ReleaseAssetBundle(string assetID, object @lock, bool unloadSubAssets = false) {
			bool result = false;
			ManagedAssetBundle bundle = null;

			if (assetBundles.TryGetValue (assetID, out bundle)) {
				if ((bool)bundle) {
					if (@lock != null) {
						bundle.Semaphore.Unlock (@lock);
					}

					if (bundle.Unload (unloadSubAssets) == true) {
						result = true;
						bundle = null;

						// The entry is removed from the registry only after a successful unload,
						// so a locked bundle stays reachable for a later release.
						assetBundles.Remove (assetID);
					}
				}
			} else {
				KoLogger.LogWarning (string.Format ("[KoPrefabLoader] ReleaseAssetBundle: Unable to find the ManagedAssetBundle \"{0}\"", assetID));
			}

			return result;
		}

		#endregion
	}

	[Serializable]
	public class KoManagedAssetData {
		public string id;
		public string assetBundleID;
		public string subAssetID;

		public string resourcePath;
	}
}
