// Stand-in for Facebook.Unity.FacebookDelegate (Facebook SDK for Unity): the callback of a sign-in call.
namespace Facebook.Unity
{
	public delegate void FacebookDelegate<T>(T result) where T : IResult;
}
