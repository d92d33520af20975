namespace Quavarel.Sideloading
{
	using System.Text;
	using UnityEngine;

	/// <summary>
	///     Typed reads of cached assets on top of KoSideloadingCache.GetAssetAsync; the callback gets
	///     null when the asset is not in the cache.
	/// </summary>
	public static class KoSideloadingCacheAssets
	{
		public static void GetTextAsync(this KoSideloadingCache cache, string assetID, KoSideloadingCache.GetAssetAsyncCallback<string> callback)
		{
			cache.GetAssetAsync(assetID, bytes => callback(bytes == null ? null : Encoding.UTF8.GetString(bytes)));
		}

		public static void GetTextureAsync(this KoSideloadingCache cache, string assetID, KoSideloadingCache.GetAssetAsyncCallback<Texture2D> callback)
		{
			cache.GetAssetAsync(assetID, bytes =>
			{
				Texture2D texture = null;
				if (bytes != null)
				{
					texture = new Texture2D(2, 2) { name = assetID };
					texture.LoadImage(bytes);
				}
				callback(texture);
			});
		}
	}
}
