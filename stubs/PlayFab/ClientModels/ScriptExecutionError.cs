// Stand-in for PlayFab.ClientModels.ScriptExecutionError (PlayFab client SDK model), answered by the in-process backend (PlayFabBackend).

namespace PlayFab.ClientModels
{
	public class ScriptExecutionError
	{
		public string Error;
		public string Message;
	}
}
