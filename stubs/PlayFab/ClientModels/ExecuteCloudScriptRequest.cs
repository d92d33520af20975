// Stand-in for PlayFab.ClientModels.ExecuteCloudScriptRequest (PlayFab client SDK model), answered by the in-process backend (PlayFabBackend).

namespace PlayFab.ClientModels
{
	public class ExecuteCloudScriptRequest
	{
		public string FunctionName;
		public object FunctionParameter;
	}
}
