using System.Collections.Generic;
using Catastrophe;
using Quavarel;
using Quavarel.Managers;

/// <summary>
/// Gives the game's rewards by category: cats into the inventory, currencies, free gacha pulls,
/// permanent buffs and gold rain. Flag 8 marks a restored purchase; cats it gives are reported to
/// the purchase manager so it can add the GachaStar bonus afterwards.
/// </summary>
public class CatRewardManager : KoRewardManager
{
    public const string LOG_CATEGORY = "Rewards";
    public const int FLAG_RESTORED = 8;

    public static CatRewardManager Get
    {
        get { return KoSingletonManager<KoRewardManager>.Get as CatRewardManager; }
    }

    public override bool Award(IAwardable award, int flags = 0)
    {
        RewardCategory category;
        if (award == null || !StringTools.TryParseEnum(award.Category, out category))
        {
            KoLogger.LogError(LOG_CATEGORY, string.Format("[CatRewardManager] Award: Unknown reward category \"{0}\"", award != null ? award.Category : null));
            return false;
        }

        bool success = true;
        switch (category)
        {
            case RewardCategory.CatTier1:
            case RewardCategory.CatTier2:
            case RewardCategory.CatTier3:
            case RewardCategory.CatTier4:
            case RewardCategory.CatTier5:
                success = AwardCats(category, award, flags);
                break;
            case RewardCategory.Currency:
                CurrencyType currency;
                success = StringTools.TryParseEnum(award.Item, out currency) && currency != CurrencyType.Null;
                if (success)
                {
                    PlayerInfo.Get.AddCurrency(currency, award.Quantity);
                }
                break;
            case RewardCategory.Gachapon:
                success = GachaponManager.Get.GetGachaBoxData(award.Item) != null;
                if (success)
                {
                    PlayerInfo.Get.AddFreeGacha(award.Item, award.Context ?? LOG_CATEGORY, (int)award.Quantity);
                }
                break;
            case RewardCategory.PermanentBuff:
                BoostData boost = ModifierManager.Get.GetBoostData(award.Item);
                success = boost != null;
                if (success)
                {
                    PlayerInfo.Get.rewardBonuses.Add(new StatBonus
                    {
                        id = boost.id,
                        effect = boost.effect,
                        op = boost.op,
                        value = (float)award.Quantity,
                        targetHashes = new List<uint> { HashedString.StringToUInt("Global") },
                        targetTrait = ActorTrait.All,
                        source = ModifierSource.Shop
                    });
                }
                break;
            case RewardCategory.RainGold:
                PlayerInfo.Get.AddCurrency(CurrencyType.Soft, ModifierManager.Get.GetCurveValue("RainGold", KoSingletonManager<LocationManager>.Get.LocationNumber) * award.Quantity);
                break;
            case RewardCategory.NotAwardable:
                // A marker (e.g. the gacha box a summon item opens); there is nothing to give.
                break;
        }

        if (!success)
        {
            KoLogger.LogError(LOG_CATEGORY, string.Format("[CatRewardManager] Award: Could not give [{0}, {1}, {2}]", award.Category, award.Item, award.Value));
        }
        return success;
    }

    /// <summary>
    /// Adds Quantity cats (at least one) of the item's actor with the tier's stars. Rebuilding the
    /// buffs is left to the caller, since this also runs before the game scene exists (restored
    /// purchases).
    /// </summary>
    protected bool AwardCats(RewardCategory category, IAwardable award, int flags)
    {
        ActorID actorID = StringTools.ParseEnum<ActorID>(award.Item, ActorID.Null);
        CatData catData = actorID != ActorID.Null ? KoSingletonManager<CharacterManager>.Get.GetCatData(actorID) : null;
        if (catData == null)
        {
            return false;
        }

        for (int i = 0; i < System.Math.Max(1, (int)award.Quantity); i++)
        {
            CatInstance cat = new CatInstance(catData) { NumberOfBoostedStars = CatTierToStars(category.ToString()), ExtraStars = 0, IsLocked = true };
            CatInventoryManager.Get.AddItem(cat, true);
            if ((flags & FLAG_RESTORED) != 0 && CatPurchaseManager.GetAsIs != null)
            {
                CatPurchaseManager.Get.AddToRestoredCats(cat);
            }
        }
        return true;
    }

    /// <summary>
    /// Stars of a cat tier category name (CatTier3 gives 3); 0 for any other category.
    /// </summary>
    public static int CatTierToStars(string category)
    {
        RewardCategory tier;
        if (StringTools.TryParseEnum(category, out tier) && tier >= RewardCategory.CatTier1 && tier <= RewardCategory.CatTier5)
        {
            return (int)tier - (int)RewardCategory.CatTier1 + 1;
        }
        return 0;
    }

    /// <summary>
    /// The stars and actor of a cat reward; 0 and ActorID.Null when it is not one.
    /// </summary>
    public static void ExtractCatFromReward(KoReward reward, out int stars, out ActorID actorID)
    {
        stars = CatTierToStars(reward.Category);
        actorID = stars > 0 ? StringTools.ParseEnum<ActorID>(reward.Item, ActorID.Null) : ActorID.Null;
    }

    public static void ExtractCatFromReward(KoReward? reward, out int stars, out ActorID actorID)
    {
        ExtractCatFromReward(reward ?? new KoReward(), out stars, out actorID);
    }

    /// <summary>
    /// Adds a reward's amount to the text replacement numbers under the key its kind is shown
    /// with: soft, hard, prestige, media (ad currency), event or box (gacha pulls).
    /// </summary>
    public static void AddRewardToNumbers(Dictionary<string, double> numbers, string category, double quantity, string item)
    {
        string key = null;
        RewardCategory rewardCategory = RewardCategory.NotAwardable;
        CurrencyType currency = CurrencyType.Null;
        StringTools.TryParseEnum(category, out rewardCategory);
        switch (rewardCategory)
        {
            case RewardCategory.Currency:
                StringTools.TryParseEnum(item, out currency);
                switch (currency)
                {
                    case CurrencyType.Soft: key = "soft"; break;
                    case CurrencyType.Hard: key = "hard"; break;
                    case CurrencyType.Prestige: key = "prestige"; break;
                    case CurrencyType.AdCurrency: key = "media"; break;
                    case CurrencyType.Event: key = "event"; break;
                }
                break;
            case RewardCategory.Gachapon:
                key = "box";
                break;
        }

        if (key != null)
        {
            double current;
            numbers.TryGetValue(key, out current);
            numbers[key] = current + quantity;
        }
    }

    /// <summary>
    /// The replacement numbers for a list of rewards: "amount" is the first reward's amount,
    /// "amount" + index each reward's (amount0, amount1, ...), and each reward adds to the key of
    /// its kind (see AddRewardToNumbers).
    /// </summary>
    public static Dictionary<string, double> GetNumberTableFromRewards(List<KoReward> rewards)
    {
        Dictionary<string, double> numbers = new Dictionary<string, double>();
        for (int i = 0; rewards != null && i < rewards.Count; i++)
        {
            if (i == 0)
            {
                numbers["amount"] = rewards[i].Quantity;
            }
            numbers["amount" + i] = rewards[i].Quantity;
            AddRewardToNumbers(numbers, rewards[i].Category, rewards[i].Quantity, rewards[i].Item);
        }
        return numbers;
    }
}
