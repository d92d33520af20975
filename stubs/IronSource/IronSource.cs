// Stand-in for IronSource (ironSource mediation SDK for Unity, the rewarded-video network the
// framework's KoIronSourceAPI wraps): a rewarded video is always available, and a shown one plays
// to the end: rewarded, closed.
public class IronSource
{
	private static readonly IronSource sAgent = new IronSource();

	public static IronSource Agent
	{
		get { return sAgent; }
	}

	public bool isRewardedVideoAvailable()
	{
		return true;
	}

	public void showRewardedVideo()
	{
		showRewardedVideo("DefaultRewardedVideo");
	}

	public void showRewardedVideo(string placementName)
	{
		UnityEngine.Debug.Log("[IronSource] Showing rewarded video for placement " + placementName);
		IronSourceEvents.Raise(placementName);
	}
}
