// Stand-in for Facebook.Unity.IResult (Facebook SDK for Unity): what every sign-in call answers.
namespace Facebook.Unity
{
	public interface IResult
	{
		string Error { get; }
		bool Cancelled { get; }
	}
}
