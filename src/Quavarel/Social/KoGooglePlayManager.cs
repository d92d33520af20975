/*
 * Acts as a loadable manager whose BeginLoad runs the virtual Initialize hook, which is empty
 * here, and then records a complete, successful load that GetLoadResponse hands back to the
 * loader. Subclasses can override Initialize and ResetData to add setup, and both GCM entry points
 * throw NotSupportedException.
 */
namespace Quavarel.Social
{
	using System;
	using System.Collections;
	using Managers;
	using UnityEngine;

	public class KoGooglePlayManager : KoLoadableManager<KoGooglePlayManager>, ILoadable
	{
		public bool IsInitialized { get; protected set; }
		public string RemoteNotificationToken { get; protected set; }

		[SerializeField] protected string androidID;


		private LoadResponse loadResponse;


		public string AndroidID { get { return androidID; } }

		protected virtual void OnEditorAwake()
		{
			Initialize();
		}

		public virtual IEnumerator BeginLoad()
		{
			Initialize();
			// The load is marked complete right after Initialize returns, so any work Initialize
			// starts asynchronously is not waited for.
			SetLoadResponse(true);

			yield break;
		}

		public virtual void ResetData()
		{
			RemoteNotificationToken = null;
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


		protected virtual void Initialize()
		{
		}

		public void InitializeGCM(Action<string, string> callback = null)
		{
			throw new NotSupportedException();
		}

		public IEnumerator InitializeGCMAsync(Action<string, string> callback = null)
		{
			throw new NotSupportedException();
		}


		#region Explicit ILoadable


		bool ILoadable.IsLoaded
		{
			get { return IsLoaded; }
			set { IsLoaded = value; }
		}

		#endregion
	}
}
