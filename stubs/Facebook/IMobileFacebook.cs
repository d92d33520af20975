// Stand-in for Facebook.Unity.IMobileFacebook (Facebook SDK for Unity): the mobile-only calls (FB.Mobile).
namespace Facebook.Unity
{
	public interface IMobileFacebook
	{
		void RefreshCurrentAccessToken(FacebookDelegate<IAccessTokenRefreshResult> callback = null);
	}
}
