namespace Quavarel.Sideloading
{
	/// <summary>
	///     Defines details about an individual asset
	/// </summary>
	public struct SLAssetMetaData
	{
		public const string PLATFORM_ANY = "*";

		public string id;        // the definitive id of the asset (which can be used to get the text/object/texture from cache)
		public string assetType; // the type of asset - typically from 'SLAssetType'
		public string url;       // the internet url to where the asset can be downloaded - Not compulsory but lets the asset

		public string archiveID; // the OTA archive id that can be loaded given the PackageManager is loaded and working
		public long hash;        // a value representing the BINARY file of the asset
		public SLAssetFlags flags;

		public string[] dependancies; // a list of assetIDs within the catalogue that are required for this asset to properly function

		//  optional for values in the catalogue
		public string[] platforms; // optional - used to determine if the app/library should attempt to download/cache the asset - allows multiple url's to be provided in the catalogue and automatically negotiated eg. "All", "iOS", "Android"

		/// <summary>
		/// Null platforms means every platform, while an empty array means none. The loop stops at
		/// the first "*" or device-platform match. For example, {"iOS","*"} is true on any device.
		/// </summary>
		public bool IsSupportedPlatform()
		{
			bool result = platforms == null;
			if (platforms != null)
			{
				for (var i = 0; i < platforms.Length && !result; result |= (platforms[i] == PLATFORM_ANY) || (platforms[i] == Constants.devicePlatform), i++)
				{
				}
			}

			return result;
		}
	}
}
