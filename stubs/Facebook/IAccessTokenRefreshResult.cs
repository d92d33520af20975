// Stand-in for Facebook.Unity.IAccessTokenRefreshResult (Facebook SDK for Unity): the answer to a token refresh.
namespace Facebook.Unity
{
	public interface IAccessTokenRefreshResult : IResult
	{
		AccessToken AccessToken { get; }
	}
}
