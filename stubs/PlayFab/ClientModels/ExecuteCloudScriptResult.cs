// Stand-in for PlayFab.ClientModels.ExecuteCloudScriptResult (PlayFab client SDK model), answered by the in-process backend (PlayFabBackend).
using System.Collections.Generic;

namespace PlayFab.ClientModels
{
	public class ExecuteCloudScriptResult
	{
		/// <summary>The function's return value as JSON (its ToString() is the JSON text).</summary>
		public object FunctionResult;
		public List<LogStatement> Logs = new List<LogStatement>();
		/// <summary>Set when the function threw; the call still reports success, as PlayFab does.</summary>
		public ScriptExecutionError Error;
	}
}
