// Stand-in for the Facebook SDK's mobile implementation (Facebook SDK for Unity): refreshes the local user's token.
namespace Facebook.Unity
{
	internal class MobileFacebook : IMobileFacebook
	{
		/// <summary>Extends a held token; with none, answers an error and no token.</summary>
		public void RefreshCurrentAccessToken(FacebookDelegate<IAccessTokenRefreshResult> callback = null)
		{
			FacebookLocalUser user = FacebookLocalUser.Load();
			FacebookResult result = new FacebookResult();
			if (user.TokenString == null)
			{
				result.Error = "No active access token to refresh";
			}
			else
			{
				user.Refresh();
				user.Save();
				result.AccessToken = AccessToken.CurrentAccessToken = user.ToToken();
			}
			callback?.Invoke(result);
		}
	}
}
