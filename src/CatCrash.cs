using System.Collections;
using Quavarel;
using Quavarel.IO;
using Quavarel.Managers;
using Quavarel.Store;
using UnityEngine;
using Catastrophe;

public class CatCrash : KoSingletonManager< CatCrash >, IEventListener
{
    #region Public Data & Getters

    [SerializeField]
    private string appIOSID;
    [SerializeField]
    private string appAndroidID;
    [SerializeField]
    private string appWebID;

    public string IOSID
    {
        get { return appIOSID; }
    }
    public string AndroidID
    {
        get { return appAndroidID; }
    }
    public string WebID
    {
        get { return appWebID; }
    }

    #endregion

    #region Protected & Private Data

    /// <summary>
    /// Set only by Init; until it is called, every public method below returns without doing
    /// anything.
    /// </summary>
    bool initialize;

    #endregion

    #region Protected & Private Methods

    protected override void Awake()
    {
        base.Awake();
        // The username is set once PlayerInfo exists, but has no effect unless Init has already
        // run.
        StartCoroutine(DelaySetUsername());
        // Purchases map to transactions named by item ID; starting two purchases of one item
        // reuses the name.
        KoEvents.RegisterEventListener("STARTPURCHASE", this, PurchaseStarted);
        KoEvents.RegisterEventListener("COMPLETEDPURCHASE", this, PurchaseCompleted);
        KoEvents.RegisterEventListener("saveUUIDDifferent", this, OnUUIDChanged);
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// Initalize the Crashlytics Plug-in
    /// </summary>
    public void Init(string appID)
    {
        initialize = true;
    }

    /// <summary>
    /// A manually caught Exception.
    /// </summary>
    public void LogHandledException(System.Exception e)
    {
        if (initialize)
        {
        }

    }

    /// <summary>
    /// The name or uuid of the user to help identify crash logs.
    /// </summary>
    public void SetUsername(string name)
    {
        if (initialize)
        {
        }

    }

    /// <summary>
    /// A breadcrumb to showing the user's touches on screen.
    /// </summary>
    public void LeaveBreadcrumbs(string breadcrumb)
    {
        if (initialize)
        {
        }
    }

    /// <summary>
    /// Start a crash transaction to watch time and if it is successful
    /// </summary>
    /// <param name="name"></param>
    public void BeginTransaction(string name)
    {
        if (initialize)
        {
        }

    }

    /// <summary>
    /// Cancels a crash transaction
    /// </summary>
    /// <param name="name"></param>
    public void CancelTransaction(string name)
    {
        if (initialize)
        {
        }

    }

    /// <summary>
    /// Ends a crash transaction successfully
    /// </summary>
    /// <param name="name"></param>
    public void EndTransaction(string name)
    {
        if (initialize)
        {
        }
    }

    /// <summary>
    /// Failes a crash transaction
    /// </summary>
    /// <param name="name"></param>
    public void FailTransaction(string name)
    {
        if (initialize)
        {
        }

    }
    #endregion

    #region Coroutines
    /// <summary>
    /// Need to delay for auth to be set
    /// </summary>
    /// <returns></returns>
    private IEnumerator DelaySetUsername()
    {
        yield return new WaitUntil(() => PlayerInfo.Exists);
        SetUsername(PlayerInfo.UUID);
    }
    #endregion

    #region Events
    private void OnUUIDChanged(EventParamsInfo epi)
    {
        SetUsername(PlayerInfo.UUID);
    }

    private void PurchaseStarted(EventParamsInfo epi)
    {
        KoPurchaseItem item = epi.GetParameter(0, null as KoPurchaseItem);
        if (item != null)
        {
            BeginTransaction(item.ID);
        }
    } 

    private void PurchaseCompleted(EventParamsInfo epi)
    {
        KoPurchaseItem item = epi.GetParameter(0, null as KoPurchaseItem);
        // A missing result gives the default value, and then IsSuccessful decides whether the
        // transaction ends or is cancelled.
        KoPurchaseResult result = epi.GetParameter(1, default(KoPurchaseResult));
        if ( item != null)
        {
            if ( result.IsSuccessful )
            {
                EndTransaction(item.ID);
            }
            else
            {
                CancelTransaction( item.ID );
            }
        }
    }
    #endregion
}
