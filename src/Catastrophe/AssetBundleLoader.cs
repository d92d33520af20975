/*
 * Coroutine that downloads an asset bundle, through the cache when caching is enabled, and leaves
 * one loaded asset in Obj for the caller to read once the coroutine finishes; Obj stays null if
 * the download reports an error.
 */
using Quavarel;
using UnityEngine;

namespace Catastrophe
{
	public class AssetBundleLoader
	{
		public Object Obj;
		
        public System.Collections.IEnumerator LoadBundle<T>(string url, int version, string assetName, string assetPath)
            where T : Object
		{
		    Obj = null;
		    WWW download;
            if (Caching.enabled)
		    {
                // LoadFromCacheOrDownload needs the cache to be ready, so the coroutine waits a
                // frame at a time; version selects which cached copy counts as current.
                while (!Caching.ready)
                {
                    yield return null;
                }
                download = WWW.LoadFromCacheOrDownload(url, version);
            }
            else
		    {
                download = new WWW(url);
            }
                
            yield return download;

            if (download.error != null)
            {
                Debug.LogError(download.error);
                download.Dispose();
                yield break;
            }

            var assetBundle = download.assetBundle;
            download.Dispose();
            download = null;

            // A null or empty assetName takes the bundle's main asset; otherwise the named asset
            // of type T is loaded.
            if (assetName == string.Empty || assetName == null)
			{
				Obj = assetBundle.mainAsset;
			}
			else
			{
				Obj = assetBundle.LoadAsset(assetName, typeof(T));
			}
			
			// Unload(false) releases the bundle but keeps already loaded objects, so Obj stays
			// usable.
			assetBundle.Unload(false);
		}
	}	
}
