// Stand-in for TapjoyUnity.TJPlacement (Tapjoy Unity plugin): a placement whose content (the
// offerwall) is always available once requested; showing it opens and closes it at once, as a
// user who looks and leaves would.
namespace TapjoyUnity
{
	public class TJPlacement
	{
		public delegate void OnRequestSuccessHandler(TJPlacement placement);
		public delegate void OnRequestFailureHandler(TJPlacement placement, string error);
		public delegate void OnContentReadyHandler(TJPlacement placement);
		public delegate void OnContentShowHandler(TJPlacement placement);
		public delegate void OnContentDismissHandler(TJPlacement placement);

		public static event OnRequestSuccessHandler OnRequestSuccess;
		public static event OnRequestFailureHandler OnRequestFailure;
		public static event OnContentReadyHandler OnContentReady;
		public static event OnContentShowHandler OnContentShow;
		public static event OnContentDismissHandler OnContentDismiss;

		private readonly string mName;
		private bool mContentAvailable;

		private TJPlacement(string name)
		{
			mName = name;
		}

		public static TJPlacement CreatePlacement(string placementName)
		{
			return new TJPlacement(placementName);
		}

		public string GetName()
		{
			return mName;
		}

		public bool IsContentAvailable()
		{
			return mContentAvailable;
		}

		public void RequestContent()
		{
			mContentAvailable = true;
			OnRequestSuccess?.Invoke(this);
			OnContentReady?.Invoke(this);
		}

		/// <summary>Shown content is used up; RequestContent fetches it again.</summary>
		public void ShowContent()
		{
			if (!mContentAvailable)
			{
				OnRequestFailure?.Invoke(this, "No content to show; request content first");
				return;
			}
			mContentAvailable = false;
			OnContentShow?.Invoke(this);
			OnContentDismiss?.Invoke(this);
		}
	}
}
