// Stand-in for PlayFab.PlayFabErrorCode (PlayFab client SDK): the error codes the in-process backend answers with.
namespace PlayFab
{
	public enum PlayFabErrorCode
	{
		Unknown,
		InvalidParams,
		AccountNotFound,
		AccountBanned,
		NotAuthenticated,
		InvalidFacebookToken,
		UsersAlreadyFriends,
		GenericIdAlreadyInUse,
		CloudScriptNotFound
	}
}
