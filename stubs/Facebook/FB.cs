// Stand-in for Facebook.Unity.FB (Facebook SDK for Unity): init, log in as the machine's local
// user (see FacebookLocalUser), log out and refresh, with no network.
using System.Collections.Generic;

namespace Facebook.Unity
{
	public static class FB
	{
		private static readonly IMobileFacebook sMobile = new MobileFacebook();

		public static bool IsInitialized { get; private set; }

		public static bool IsLoggedIn
		{
			get { return AccessToken.CurrentAccessToken != null; }
		}

		public static IMobileFacebook Mobile
		{
			get { return sMobile; }
		}

		/// <summary>Picks up a log-in kept from an earlier run, as the SDK does.</summary>
		public static void Init()
		{
			FacebookLocalUser user = FacebookLocalUser.Load();
			AccessToken.CurrentAccessToken = user.TokenString != null ? user.ToToken() : null;
			IsInitialized = true;
		}

		/// <summary>Signs the local user in with a new token (the local user always accepts).</summary>
		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			FacebookLocalUser user = FacebookLocalUser.Load();
			user.SignIn();
			user.Save();
			FacebookResult result = new FacebookResult { AccessToken = AccessToken.CurrentAccessToken = user.ToToken() };
			callback?.Invoke(result);
		}

		public static void LogOut()
		{
			FacebookLocalUser user = FacebookLocalUser.Load();
			user.TokenString = null;
			user.Save();
			AccessToken.CurrentAccessToken = null;
		}
	}
}
