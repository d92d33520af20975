// Stand-in for PlayFab.ClientModels.LogStatement (PlayFab client SDK model), answered by the in-process backend (PlayFabBackend).

namespace PlayFab.ClientModels
{
	public class LogStatement
	{
		public string Level;
		public string Message;
	}
}
