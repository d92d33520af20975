namespace Quavarel.Sideloading
{
	using System;

	/// <summary>
	///     Options of an asset in the catalogue
	/// </summary>
	[Flags]
	public enum SLAssetFlags
	{
		None = 0,
		/// <summary>Stored encrypted in the cache (KoCryptography).</summary>
		SecureInCache = 1 << 0,
		/// <summary>Fetched by KoSideloader while the game loads.</summary>
		Required = 1 << 1
	}
}
