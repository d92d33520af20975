namespace Quavarel.Sideloading
{
	using System;
	using System.Collections.Generic;

	public class SLCatalogue
	{
		/// <summary>
		/// Local time at construction; Json.NET overwrites it when the JSON supplies timeCreated.
		/// </summary>
		public DateTime timeCreated = System.DateTime.Now;
		public List<SLAssetMetaData> files = new List<SLAssetMetaData>();

		/// <summary>
		///     Gets the meta data for a specific asset ID
		/// </summary>
		/// <param name="id">The ID to search for</param>
		/// <returns>The meta data or a default instance</returns>
		public SLAssetMetaData GetAssetMetaDataByID(string id)
		{
			// The first match wins. Not found returns default, whose id is null, so callers can
			// test id for null.
			foreach (SLAssetMetaData asset in files)
			{
				if (asset.id.Equals(id))
				{
					return asset;
				}
			}

			return default(SLAssetMetaData);
		}

		/// <summary>
		///     Get the meta data for an asset url
		/// </summary>
		/// <param name="url">The url to search for</param>
		/// <returns>The meta data or a default instance</returns>
		public SLAssetMetaData GetAssetMetaDataByUrl(string url)
		{
			// Entries without a url are skipped.
			foreach (SLAssetMetaData asset in files)
			{
				if (asset.url != null && asset.url.Equals(url))
				{
					return asset;
				}
			}

			return default(SLAssetMetaData);
		}
	}
}
