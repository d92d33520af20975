/*
 * Takes part in loading and saving but keeps no state: loading completes at once, Save and Load do
 * nothing, every gain reports zero, CanPrestige is always false and Prestige throws. Its constants
 * still matter elsewhere; the quest manager uses the prestige stat session to reset and restore
 * MAX_LOCATION_VISITED.
 */
using Quavarel;
using Quavarel.Managers;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[AutoImport(typeof(CatSerializationManager))]
public class PrestigeManager : KoLoadableManager<PrestigeManager>, ILoadable, ISavableSystem, IEventListener
{
    protected const string PRESTIGE_MILESTONES = "prestigeMilestones";
    protected const string PRESTIGE_NODES = "prestigeNodes";
    protected const string HIGHEST_PRESTIGE_LOCATION = "highestPrestigeLocation";
    public const string PRESTIGE_COMPLETED = "PrestigeCompleted";
    /// <summary>
    /// Stat session under which the quest manager sets MAX_LOCATION_VISITED to 0 at a quest's start
    /// and writes the stored value back at its end.
    /// </summary>
    public const string STAT_SESSION_PRESTIGE = "prestige";
    private LoadResponse loadResponse;

    protected void Initialize()
    {
    }


    /// <summary>
    /// The editor wake-up runs the same empty Initialize that loading runs.
    /// </summary>
    protected void OnEditorAwake()
    {
        Initialize();
    }

    public IEnumerator BeginLoad()
    {
        Initialize();

        // No work is done before this, so the load reports success in the same step it begins.
        SetLoadResponse(true);
        yield break;
    }

    public virtual void ResetData()
    {
    }

    public LoadResponse GetLoadResponse()
    {
        return loadResponse;
    }

    public void SetLoadResponse(bool loadComplete, bool success = true, string message = "")
    {
        loadResponse.loadComplete = loadComplete;
        loadResponse.success = success;
        loadResponse.message = message;
    }

    public void Save(KoSavingContext context)
    {
    }

    public void Load(KoLoadingContext context)
    {
    }

    public double CurrentPrestigeCurrencyGain
    {
        get
        {
            return 0;
        }
    }

    public double CatchupPrestigeCurrency()
    {
        return 0;
    }

    public int CurrentFreeGachaGain
    {
        get
        {
            return 0;
        }
    }

    public bool CanPrestige
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// Always throws NotSupportedException; since CanPrestige is always false, callers that check
    /// it first never get here.
    /// </summary>
    public void Prestige()
    {
        throw new System.NotSupportedException();
    }

}
