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

		/// <summary>
		/// Signs the local user in with a new token, or answers cancelled when the host set the user
		/// to decline.
		/// </summary>
		public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
		{
			FacebookLocalUser user = FacebookLocalUser.Load();
			FacebookResult result = new FacebookResult();
			if (user.DeclineLogin)
			{
				result.Cancelled = true;
			}
			else
			{
				user.SignIn();
				user.Save();
				result.AccessToken = AccessToken.CurrentAccessToken = user.ToToken();
			}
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
