// Stand-in for the Facebook SDK's result objects (Facebook SDK for Unity): a log-in or refresh answer.
namespace Facebook.Unity
{
	internal class FacebookResult : ILoginResult, IAccessTokenRefreshResult
	{
		public AccessToken AccessToken { get; set; }
		public string Error { get; set; }
		/// <summary>Never set: the local user does not cancel.</summary>
		public bool Cancelled { get; }
	}
}
