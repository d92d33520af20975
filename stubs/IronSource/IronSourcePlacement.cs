// Stand-in for IronSourcePlacement (ironSource mediation SDK for Unity): the placement a reward was earned in.
public class IronSourcePlacement
{
	private readonly string mPlacementName;

	internal IronSourcePlacement(string placementName)
	{
		mPlacementName = placementName;
	}

	public string getPlacementName()
	{
		return mPlacementName;
	}
}
