/*
 * Fills the popup with one ShopGatchaEntry per distinct cat found in the active sources of the
 * GachaBoxData passed as its first argument. IndexSet holds the cat on the card, and NextData and
 * PrevData step around it in the entry list, wrapping at the ends. While the popup is open, every
 * entry receives the next and previous entry events, and OnTerminate removes those listeners.
 */
using System.Collections.Generic;
using Catastrophe;
using Quavarel;
using Quavarel.Managers;
using Quavarel.Tuning;
using Quavarel.UI;
using UnityEngine;

/// <summary>
/// The cats a gacha box can give, one entry each (opened with the box). The cat whose card is
/// shown is IndexSet; the card's arrows page through the list by the next/prev entry events.
/// </summary>
public class SummonEntryScreen : UIPopupBase, IEventListener
{
    [SerializeField] protected GameObject entryPrefab;
    [SerializeField] protected Transform entryContainer;

    protected List<ShopGatchaEntry> entries = new List<ShopGatchaEntry>();

    public CatData IndexSet { get; set; }

    public CatData NextData
    {
        get { return Neighbour(1); }
    }

    public CatData PrevData
    {
        get { return Neighbour(-1); }
    }

    public override void OnInitialize(object[] args)
    {
        base.OnInitialize(args);
        GachaBoxData box = args.Length > 0 ? args[0] as GachaBoxData : null;
        if (box != null)
        {
            List<GachaSourceData> sources;
            List<int> weights;
            List<GachaBoxData.SourceEntry> sourceEntries;
            box.GetActiveGachaSources(out sources, out weights, out sourceEntries);
            foreach (GachaSourceData source in sources)
            {
                foreach (GachaEntryData entryData in source.entries)
                {
                    int stars;
                    ActorID actorID;
                    CatRewardManager.ExtractCatFromReward(entryData, out stars, out actorID);
                    CatData catData = actorID != ActorID.Null ? KoSingletonManager<CharacterManager>.Get.GetCatData(actorID) : null;
                    // Only the first occurrence of a cat creates an entry, with that occurrence's
                    // star count. An actor that resolves to no CatData is skipped.
                    if (catData != null && entries.Find(e => e.Data == catData) == null)
                    {
                        GameObject go = Instantiate(entryPrefab);
                        go.transform.SetParent(entryContainer, false);
                        ShopGatchaEntry entry = go.GetComponent<ShopGatchaEntry>();
                        entry.Initialize(catData, stars, this);
                        entries.Add(entry);
                    }
                }
            }
        }

        // The listeners are registered with this screen as owner, which lets the single
        // RemoveListener call in OnTerminate remove both.
        KoEvents.RegisterEventListener(ShopGatchaEntry.NEXT_ENTRY, this, epi => entries.ForEach(e => e.NextCardEvent(epi)));
        KoEvents.RegisterEventListener(ShopGatchaEntry.PREV_ENTRY, this, epi => entries.ForEach(e => e.PrevCardEvent(epi)));
    }

    public override void OnTerminate()
    {
        KoEvents.RemoveListener(this);
        base.OnTerminate();
    }

    CatData Neighbour(int step)
    {
        int index = entries.FindIndex(e => e.Data == IndexSet);
        // If IndexSet is not found in the list, the current cat is returned unchanged.
        if (index < 0 || entries.Count == 0)
        {
            return IndexSet;
        }
        // Adding Count keeps the left operand non-negative, because C#'s % takes the sign of the
        // dividend. For example, with 3 entries, index 0 and step -1 give (0 - 1 + 3) % 3 = 2, the
        // last entry.
        return entries[(index + step + entries.Count) % entries.Count].Data;
    }
}
