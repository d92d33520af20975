using PlayFab;
using PlayFab.ClientModels;
using System.Text;

namespace Quavarel.PlayFab {
    public static class KoPlayFabExtensions {

		/// <summary>
		///  Format the returned log from a cloud script execution in a readable format
		/// </summary>
		/// <returns></returns>
		public static string GetEncodedLog(this ExecuteCloudScriptResult scriptResult) {
			StringBuilder encodedLogSB = new StringBuilder();

			// A null result gives an empty string. Each log entry becomes one "Level: Message"
			// line ending in a newline.
			if (scriptResult != null) {
				for (int i = 0; i < scriptResult.Logs.Count; ++i) {
					encodedLogSB.AppendFormat("{0}: {1}\n", scriptResult.Logs [i].Level, scriptResult.Logs [i].Message);
				}
			}

			return encodedLogSB.ToString ();
		}

	}

}
