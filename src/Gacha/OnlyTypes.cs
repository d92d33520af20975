/*
 * Restricts gacha entries to a set of reward categories; each constructor copies its input, and an
 * empty set rejects every entry.
 */
namespace Gacha
{
  public class OnlyTypes : IGachaRestriction
  {
    protected System.Collections.Generic.List<RewardCategory> types = new System.Collections.Generic.List<RewardCategory>();

    public OnlyTypes(RewardCategory[] _types)
    {
      types = new System.Collections.Generic.List<RewardCategory>(_types);
    }

    public OnlyTypes(System.Collections.Generic.List<RewardCategory> _types)
    {
      types = new System.Collections.Generic.List<RewardCategory>(_types);
    }

    public bool CanUseEntry(GachaEntryData entry)
    {
      return types.Contains(entry.rewardType);
    }
  }

}
