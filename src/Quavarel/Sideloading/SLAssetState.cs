namespace Quavarel.Sideloading
{
	/// <summary>
	///     Where a requested asset is on its way into the cache
	/// </summary>
	public enum SLAssetState
	{
		Queued,
		Downloading,
		Cached,
		Failed
	}
}
