namespace Quavarel.Sideloading
{
	using System.Collections;
	using System.Collections.Generic;
	using Managers;
	using UnityEngine;

	/// <summary>
	/// While the game loads (after KoSideloadingCache), fetches every required asset of the baked
	/// catalogue for this platform that the cache lacks or holds at another hash, from its url, and
	/// stores it in the cache. RequiredFilesProgress follows them for the loading bar.
	/// </summary>
	public class KoSideloader : KoLoadableManager<KoSideloader>, ILoadable
	{
		public const string LOG_CATEGORY = "Sideloading";

		/// <summary>
		/// How far the required files are: Progress runs from 0 to 1, and is 1 when none are needed.
		/// </summary>
		public class FilesProgress
		{
			public int total;
			public int completed;
			/// <summary>The progress of the file being fetched, 0 to 1.</summary>
			public float current;

			public float Progress
			{
				get { return total == 0 ? 1f : Mathf.Clamp01((completed + current) / total); }
			}
		}

		public FilesProgress RequiredFilesProgress { get; private set; } = new FilesProgress();

		private LoadResponse loadResponse;

		public override int LoadPrority
		{
			get { return -99; }
		}

		#region ILoadable

		public IEnumerator BeginLoad()
		{
			KoSideloadingCache cache = KoSingletonManager<KoSideloadingCache>.Get;
			List<SLAssetContext> requests = new List<SLAssetContext>();
			foreach (SLAssetMetaData metaData in cache.bakedCatalogue.files)
			{
				if ((metaData.flags & SLAssetFlags.Required) == 0 || !metaData.IsSupportedPlatform() || string.IsNullOrEmpty(metaData.url))
				{
					continue;
				}
				SLAssetMetaData? stored = cache.GetAssetMetaData(metaData.id, false);
				if (stored.HasValue && stored.Value.hash == metaData.hash)
				{
					continue;
				}
				requests.Add(new SLAssetContext(metaData) { state = SLAssetState.Queued });
			}

			RequiredFilesProgress.total = requests.Count;
			int failures = 0;
			foreach (SLAssetContext request in requests)
			{
				yield return StartCoroutine(Fetch(request, cache));
				if (request.state == SLAssetState.Failed)
				{
					failures++;
				}
			}

			SetLoadResponse(true, failures == 0, failures == 0 ? string.Empty : string.Format("{0} required files could not be fetched", failures));
		}

		public LoadResponse GetLoadResponse()
		{
			return loadResponse;
		}

		public void SetLoadResponse(bool loadComplete, bool success = true, string message = "")
		{
			loadResponse.loadComplete = loadComplete;
			loadResponse.success = success;
			loadResponse.message = message;
		}

		public void ResetData()
		{
		}

		bool ILoadable.IsLoaded
		{
			get { return IsLoaded; }
			set { IsLoaded = value; }
		}

		#endregion

		private IEnumerator Fetch(SLAssetContext request, KoSideloadingCache cache)
		{
			request.state = SLAssetState.Downloading;
			using (WWW www = new WWW(request.metaData.url))
			{
				while (!www.isDone)
				{
					request.progress = RequiredFilesProgress.current = www.progress;
					yield return null;
				}

				bool stored = string.IsNullOrEmpty(www.error) && cache.StoreAsset(request.metaData, www.bytes);
				request.state = stored ? SLAssetState.Cached : SLAssetState.Failed;
				if (!stored)
				{
					KoLogger.LogError(LOG_CATEGORY, string.Format("[KoSideloader] Could not fetch `{0}` from {1}: {2}", request.metaData.id, request.metaData.url, www.error));
				}
			}

			request.progress = 1f;
			RequiredFilesProgress.current = 0f;
			RequiredFilesProgress.completed++;
		}
	}
}
