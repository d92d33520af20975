using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Quavarel.Sideloading;

namespace Quavarel {
    /// <summary>
    /// 에셋번들의 래퍼클래스
    /// 존재하는 경우에만 로드될 수 있게 해줌
    /// </summary>
    public sealed class ManagedAssetBundle {
        /// <summary>
        /// 멀티스레드 환경에서 록을 하기위한 세마포어
        /// </summary>
        MultiLock semaphore = new MultiLock();


        /// <summary>
        /// 현재 번들에 로드된 서브에셋 딕셔너리
        /// </summary>
        Dictionary<string, SubAsset> loadedSubAssets = new Dictionary<string, SubAsset>();


        /// <summary>
        /// Created by KoPrefabLoader.GetManagedAssetBundle, which sets ID and Bundle.
        /// </summary>
        internal ManagedAssetBundle() {
        }


        #region Sideloading API
        
        /// <summary>
        /// Gets the identifier. This is defined in a ManagedAssetData for a given assetBundleID (the assetBundle's name).
        /// </summary>
        /// <value>The identifier.</value>
        public string ID { get; internal set; }


        /// <summary>
        /// Gets the asset bundle 
        /// </summary>
        /// <value>The asset bundle.</value>
        public AssetBundle Bundle { get; internal set; }


        /// <summary>
        /// Gets a value indicating whether this instance is loaded.
        /// </summary>
        /// <value><c>true</c> if this instance is loaded; otherwise, <c>false</c>.</value>
        public bool IsLoaded { get { return Bundle != null; } }



        /// <summary>
        /// Gets the multithreaded lock of the mutex
        /// </summary>
        /// <value>The semaphore.</value>
        public MultiLock Semaphore { get { return semaphore; } }


        /// <summary>
        /// Unload this instance. This method requires the AssetBundle to not be locked. Set unloadSubAssets
        /// to true to unload all instances of its content. If the sub assets are still in use, behaviour is undefined?
        /// </summary>
        /// <param name="unloadSubAssets">If set to <c>true</c> unload sub assets.</param>
        public bool Unload(bool unloadSubAssets = false) {
            bool result = false;

            // Refuses while any owner holds the lock. On success, it clears the sub-asset cache
            // and ID, and the implicit bool becomes false.
            if (Semaphore.IsLocked == false && Bundle != null) {
                Bundle.Unload(unloadSubAssets);
                Bundle = null;
                loadedSubAssets.Clear();

                ID = null;
                result = true;
            }

            return result;
        }


        /// <summary>
        /// Loads a sub asset if it already has not been loaded
        /// </summary>
        /// <returns>The sub asset.</returns>
        /// <param name="name">Name.</param>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        public T LoadSubAsset<T>(string name) where T : UnityEngine.Object {
            T result = null;

            SubAsset subAsset = null;

            // A cache hit returns the stored asset without touching the bundle. A missing asset is
            // not cached, and the call returns null.
            if (loadedSubAssets.TryGetValue(name, out subAsset) == false) {
                T asset = Bundle.LoadAsset<T>(name);

                if (asset) {
                    subAsset = new SubAsset {
                        name = name,
                        asset = asset
                    };

                    loadedSubAssets[name] = subAsset;
                }
            }


            if (subAsset != null) {
                // The 'as' cast gives null when the cached asset has a different type.
                result = subAsset.asset as T;
            }

            return result;
        }


        /// <summary>
        /// Asynchronously loads a subasset if it already has not been loaded
        /// </summary>
        /// <param name="name">Name.</param>
        /// <param name="callback">Callback.</param>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        /// <returns>The sub asset async.</returns>
        public IEnumerator LoadSubAssetAsync<T>(string name, Action<T> callback) where T : UnityEngine.Object
        {
            SubAsset subasset = null;

            // When the asset is missing after loading, the callback is never invoked, so callers
            // must preset their result.
            if (loadedSubAssets.TryGetValue(name, out subasset))
            {
                T result = subasset.asset as T;

                if (callback != null)
                {
                    callback(result);
                }
            }
            else
            {
                var request = Bundle.LoadAssetAsync<T>(name);
                yield return request;

                T asset = request.asset as T;

                if (asset)
                {
                    subasset = new SubAsset
                    {
                        name = name,
                        asset = asset
                    };

                    loadedSubAssets[name] = subasset;

                    if (callback != null)
                    {
                        callback(asset);
                    }
                }
            }
        }

        /// <summary>
        /// Loads the asset bundle and all subassets async
        /// </summary>
        /// <returns>async waiting process</returns>
        public IEnumerator LoadAllAsync() {
            // Requires a loaded Bundle; this throws after Unload.
            var assetBundle = this.Bundle;

			foreach (string assetName in assetBundle.GetAllAssetNames()) {
				// Names already in the cache are skipped, so assets loaded earlier are not
				// requested twice.
				if (loadedSubAssets.ContainsKey (assetName) == false) {
					var request = assetBundle.LoadAssetAsync (assetName);
					yield return request;

					UnityEngine.Object asset = request.asset;

					if (asset) {
						SubAsset subasset = new SubAsset {
							name = assetName,
							asset = asset
						};

						loadedSubAssets [assetName] = subasset;
                    }
                }
			}
		}
        #endregion

        /// <summary>
        /// Lets callers write if (bundle), which is false for null or unloaded bundles.
        /// ReferenceEquals tests for a null reference directly.
        /// </summary>
        public static implicit operator bool(ManagedAssetBundle managedAssetBundle) {
            bool result = false;

            if (ReferenceEquals(managedAssetBundle, null) == false) {
                result = managedAssetBundle.IsLoaded;
            }

            return result;
        }

        #region Internal Classes

        class SubAsset {
            public string name;
            public UnityEngine.Object asset;
        }
        #endregion
    }
}
