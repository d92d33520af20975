// Stand-in for IronSourceEvents (ironSource mediation SDK for Unity): the rewarded-video events.
using System;

public static class IronSourceEvents
{
	public static event Action<IronSourcePlacement> onRewardedVideoAdRewardedEvent;
	public static event Action onRewardedVideoAdClosedEvent;

	/// <summary>A video played to its end: reward granted, closed.</summary>
	internal static void Raise(string placementName)
	{
		onRewardedVideoAdRewardedEvent?.Invoke(new IronSourcePlacement(placementName));
		onRewardedVideoAdClosedEvent?.Invoke();
	}
}
