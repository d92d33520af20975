// Stand-in for PlayFab.PlayFabError (PlayFab client SDK): the error a failed call reports.
namespace PlayFab
{
	public class PlayFabError
	{
		public int HttpCode;
		public PlayFabErrorCode Error;
		public string ErrorMessage;

		public PlayFabError()
		{
		}

		internal PlayFabError(int httpCode, PlayFabErrorCode error, string message)
		{
			HttpCode = httpCode;
			Error = error;
			ErrorMessage = message;
		}
	}
}
