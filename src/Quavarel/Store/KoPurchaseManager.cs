/*
 * Runs the store's purchase flow for both in-game currency and real-money IAPs, and keeps per-item
 * purchase statistics. PurchaseItem validates a request and starts the WaitForPurchase coroutine.
 * That coroutine either deducts currency and gives the item, or, when the cost has an iapID, calls
 * BeginIAP and waits on the shared iapPurchaseRequest until IAPPurchaseCompleted fills it from the
 * IIAPStore event. When a PurchaseInventory exists, IAP items are granted through
 * RestorePurchasesFromInventory and ProductsRestoredByStoreID instead of directly. Finished
 * purchases dispatch COMPLETED_PURCHASE, which OnCompletedPurchase handles to update statistics,
 * optionally claim repeatable rewards and save. Initialize must run first to wire these listeners.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;
using Quavarel.Managers;
using Quavarel.Extensions;
using Quavarel.Analytics;
using Quavarel.Security;
using Quavarel.Store;
using Quavarel;
using System;

namespace Quavarel.Store
{
    /// <summary>
    /// Abstract. Subclasses supply SecureWallet and GetItemForIAPID, and may override IAPStore,
    /// PurchaseInventory, cost modifiers and the timeout.
    /// </summary>
    [AutoImport( typeof( KoSerializationManager ) )]
    public abstract class KoPurchaseManager : KoLoadableManager<KoPurchaseManager>, IEventListener, ILoadable, ISavableSystem
    {
        public const string LOG_CATEGORY = "Store";
        /// <summary>
        /// Event names dispatched through KoEvents. START_PURCHASE carries the item,
        /// COMPLETED_PURCHASE carries the item, result and scalar, and REPEATABLE_REWARD_CLAIMED
        /// carries the claimed repeatable.
        /// </summary>
        public const string START_PURCHASE = "STARTPURCHASE";
        public const string COMPLETED_PURCHASE = "COMPLETEDPURCHASE";
        public const string REPEATABLE_REWARD_CLAIMED = "REPEATABLE_REWARD_CLAIMED";

        /// <summary>
        /// Read by OnCompletedPurchase to decide whether to save after a successful or a failed
        /// purchase. automaticallyClaimRepeatables lets it claim claimable repeatable rewards after
        /// each purchase.
        /// </summary>
        [Header("General")]
        public bool saveAfterSuccessfulPurchase = true;
        public bool saveAfterFailedPurchase = false;
        public bool automaticallyClaimRepeatables = false;

        /// <summary>
        /// acknowledgeIAPsOnSave makes OnGameSaved ask the IAP store to acknowledge purchases after
        /// each successful save. restoreOnStart makes Initialize schedule an inventory restore once
        /// loading completes.
        /// </summary>
        [Header("IAP")]
        public bool acknowledgeIAPsOnSave = true;
        public bool restoreOnStart = true;

        /// <summary>
        /// State of the one IAP being tracked. BeginIAP resets it, IAPPurchaseCompleted fills it,
        /// and WaitForPurchase polls isComplete and result. A second BeginIAP overwrites the first
        /// request.
        /// </summary>
        protected struct IAPPurchaseRequest
        {
            public string iapMasterID;
            public KoPurchaseResult result;
            public bool isComplete;
        }

        /// <summary>
        /// Key under which Save stores the context dictionary and Load reads it back.
        /// </summary>
        const string SAVE_KEY_PURCHASE_ITEM_CONTEXTS = "KoPurchaseManager:purchaseItemContexts";
        /// <summary>
        /// The scalar argument is passed through unchanged from PurchaseItem.
        /// </summary>
        public delegate void PurchaseCompleteCallback(
	    	KoPurchaseItem item,
	    	string purchaseLocation,
	    	KoPurchaseResult result,
	    	double scalar);

        protected IAPPurchaseRequest iapPurchaseRequest;
        /// <summary>
        /// IsPurchaseInProgress is true whenever this is non-null.
        /// </summary>
        protected PurchaseCompleteCallback purchaseCompleteCallback;

        /// <summary>
        /// Filled by SetLoadResponse and returned by GetLoadResponse to the loader.
        /// </summary>
        LoadResponse loadResponse;

        /// <summary>
        /// Statistics per purchase item, keyed by a HashedString built from the item ID.
        /// GetPurchaseItemContext creates entries on demand, and Save and Load persist them.
        /// </summary>
        Dictionary<HashedString, KoPurchaseItemContext> purchaseItemContexts = new Dictionary<HashedString, KoPurchaseItemContext>();

        /// <summary>
        /// True from the start of RestorePurchasesFromInventory until its inventory callback has
        /// given the restored items. WaitForPurchase keeps waiting while it is set.
        /// </summary>
        public bool IsRestoringPurchases
        {
            get;
            private set;
        }

        /// <summary>
        /// The maximum time that can elapse before the purchase is considered timed out
        /// </summary>
        public virtual float PurchaseTimeout
        {
            get
            {
                // WaitForPurchase compares this against accumulated frame time, so it is in
                // seconds. float.MaxValue means a pending IAP in the base class effectively never
                // times out.
                return float.MaxValue;
            }
        }

        /// <summary>
        /// Balances that HasEnoughCurrency reads and DeductCurrency charges.
        /// </summary>
        public abstract IEnumWallet SecureWallet { get; }
        /// <summary>
        /// Hooks called as an inventory restore starts and after its items have been given.
        /// </summary>
        protected virtual void RestorePurchasesStarted()
        {
        }
        protected virtual void RestorePurchasesEnded()
        {
        }

        /// <summary>
        /// Removes the subscription made in Initialize, so the store's completion event no longer
        /// calls into this destroyed manager.
        /// </summary>
        protected override void OnDestroy()
        {
            if (IAPStore != null)
            {
                IAPStore.onProductPurchaseCompleted -= IAPPurchaseCompleted;
            }

            base.OnDestroy();
        }

        protected void OnEditorAwake()
        {
            Initialize();
        }

        /// <summary>
        /// Loader entry point. It initializes synchronously, reports a successful load, and ends
        /// without waiting a frame.
        /// </summary>
        public IEnumerator BeginLoad()
        {
            Initialize();
            SetLoadResponse( true, true );
            yield break;
        }

        public override int LoadPrority
        {
            get
            {
                return 1000;
            }
        }

        /// <summary>
        /// Clears only the per-item statistics; wallet and inventory contents are not touched here.
        /// </summary>
        public virtual void ResetData()
        {
            purchaseItemContexts.Clear();
        }

        public LoadResponse GetLoadResponse()
        {
            return loadResponse;
        }

        public void SetLoadResponse( bool loadComplete, bool success = true, string message = "" )
        {
            loadResponse.loadComplete = loadComplete;
            loadResponse.success = success;
            loadResponse.message = message;
        }

        /// <summary>
        /// Explicit interface implementation that forwards to the IsLoaded inherited from the
        /// manager base.
        /// </summary>
        bool ILoadable.IsLoaded
        {
            get
            {
                return IsLoaded;
            }
            set
            {
                IsLoaded = value;
            }
        }

        /// <summary>
        /// Callers treat a null result as an unknown IAP master ID.
        /// </summary>
        public abstract KoPurchaseItem GetItemForIAPID(string iapMasterID);

        public virtual void Save(KoSavingContext context)
        {
            context.SaveObject( SAVE_KEY_PURCHASE_ITEM_CONTEXTS, purchaseItemContexts );
        }

        /// <summary>
        /// Assigns a new dictionary, with an empty one as the default, so any contexts created
        /// before loading are dropped.
        /// </summary>
        public virtual void Load(KoLoadingContext context)
        {
            purchaseItemContexts = context.LoadObject( SAVE_KEY_PURCHASE_ITEM_CONTEXTS, new Dictionary<HashedString, KoPurchaseItemContext>() );
        }

        public bool IsPurchaseInProgress
        {
            get
            {
                return purchaseCompleteCallback != null;
            }
        }

        /// <summary>
        /// Defaults to the KoIAPManager singleton. It can be null, so callers check it before use.
        /// </summary>
        public virtual IIAPStore IAPStore
        {
            get
            {
                return KoIAPManager.Get;
            }
        }

        /// <summary>
        /// The base version constructs a new KoPlayFabInventory on each access, so it is never null
        /// unless overridden.
        /// </summary>
        public virtual IPurchaseInventory PurchaseInventory
        {
            get
            {
                return new KoPlayFabInventory();
            }
        }

        /// <summary>
        /// Grants the item's rewards according to its RewardBehaviour and passes flags through to
        /// the reward manager. Returns true only in the Regular branch when KoRewardManager exists,
        /// even if the reward list is null or empty. A null item and every other branch return
        /// false.
        /// </summary>
        public virtual bool GiveItem( KoPurchaseItem item, int flags )
        {
            bool result = false;
            if( item != null )
            {
                switch( item.RewardBehaviour )
                {
                    case KoPurchaseRewardBehaviour.Regular:
                        if ( KoRewardManager.Exists )
                        {
                            result = true;
                            for ( int i = 0; item.Rewards != null && i < item.Rewards.Count; i++ )
                            {
                                KoRewardManager.Get.Award( item.Rewards[i], flags );
                            }
                            
                        }
                        else
                        {
                            KoLogger.LogError( LOG_CATEGORY, string.Format( "[KoPurchaseManager] GiveItem: The reward behaviour is set to `{0}` but KoRewardManager is not in the scene", item.RewardBehaviour ) );
                        }
                        break;
                    case KoPurchaseRewardBehaviour.RepeatableByDate:
                        if ( KoInventoryManager.Exists )
                        {
                            // The whole item is stored in the inventory as a date-based
                            // repeatable. Its rewards are claimed later, for example by
                            // OnCompletedPurchase when automatic claiming is on.
                            RepeatableRewardByDate repeatables = new RepeatableRewardByDate( item );
                            KoInventoryManager.Get.AddItem( repeatables );
                            for ( int i = 0; item.Rewards != null && i < item.Rewards.Count; i++ )
                            {
                                // Some rewards can be configured to require a one-time purchase only. These are rewarded immediately and won't be managed by the inventory
                                if ( item.Rewards[i].GetMetaData( "NotRepeatable" ) == "TRUE" )
                                {
                                    KoRewardManager.Get.Award( item.Rewards[i], flags );
                                }
                            }
                        }
                        else
                        {
                            KoLogger.LogError( LOG_CATEGORY, string.Format( "[KoPurchaseManager] GiveItem: The reward behaviour is set to `{0}` but KoInventoryManager is not in the scene", item.RewardBehaviour ) );
                        }
                        break;
                    default:
                        KoLogger.LogError( LOG_CATEGORY, string.Format( "[KoPurchaseManager] GiveItem: Unknown purchase reward behaviour `{0}`", item.RewardBehaviour ) );
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the stored context for the item's ID, creating and registering an empty one on
        /// first request; a null item gives null. The stored object itself is returned, so callers
        /// update the statistics in place.
        /// </summary>
        public KoPurchaseItemContext GetPurchaseItemContext( KoPurchaseItem purchaseItem )
        {
            KoPurchaseItemContext result = null;
            if( purchaseItem != null && !purchaseItemContexts.TryGetValue( purchaseItem.ID, out result ) )
            {
                result = new KoPurchaseItemContext( purchaseItem.ID );
                purchaseItemContexts.Add( purchaseItem.ID, result );
            }

            return result;
        }

        /// <summary>
        /// Charges each currency by passing its negated amount, because KoWallet's
        /// ImposeAddNegativeCurrency rejects amounts above zero. For example, a cost of 50 becomes
        /// an addition of -50. A null cost does nothing.
        /// </summary>
        public virtual void DeductCurrency( Cost cost )
        {
            if( cost != null )
            {
                cost.Currencies.ForEach( ( key, value ) =>
                {
                    SecureWallet.ImposeAddNegativeCurrency( key, -value );
                } );
            }
        }

        /// <summary>
        /// The base version ignores scalar and returns the unmodified cost; overrides can use
        /// scalar to change it. A null item costs an empty Cost.
        /// </summary>
        public virtual Cost GetCostAfterModifiers( KoPurchaseItem purchaseItem, double scalar = 1 )
        {
            return purchaseItem == null ? new Cost() : purchaseItem.UnmodifiedCost;
        }

        /// <summary>
        /// Returns false with an error for a null cost, and true when the cost lists no currencies.
        /// Otherwise it is true only if every listed currency is covered: with 30 coins in the
        /// wallet, a cost of 50 coins gives false.
        /// </summary>
        public virtual bool HasEnoughCurrency( Cost cost )
        {
            bool result = false;
            if ( cost != null )
            {
                result = true;
                if ( cost.Currencies != null )
                {
                    // Stop checking once a single currency is short
                    cost.Currencies.ForEach( ( key, value ) =>
                    {
                        if ( result )
                        {
                            result = SecureWallet[ key ] >= value;
                        }
                    } );
                }
            }
            else
            {
                Debug.LogError( "[PurchaseManager] HasEnoughCurrency: provided cost is null" );
            }

            return result;
        }

        /// <summary>
        /// Unlike the Cost overload, this reads the item's unmodified cost and treats a null item
        /// or null cost as affordable. PurchaseItem uses the other overload.
        /// </summary>
        public virtual bool HasEnoughCurrency( KoPurchaseItem item )
        {
            bool result = true;
            if ( item != null && item.UnmodifiedCost != null )
            {
                // Verify the wallet has enough of the local currency the item is being purchased with
                item.UnmodifiedCost.Currencies.ForEach( ( currency, amount ) =>
                {
                    if ( SecureWallet[ currency ] < amount )
                    {
                        result = false;
                    }
                } );
            }

            return result;
        }


        /// <summary>
        /// Runs the checks in order (purchase in progress, known reward behaviour, enough currency)
        /// and keeps the first failing code, because each check runs only while the result is still
        /// successful. A valid request continues asynchronously in WaitForPurchase, while a failure
        /// calls back at once. START_PURCHASE is dispatched before any check, and
        /// COMPLETED_PURCHASE follows each early exit.
        /// </summary>
        public virtual void PurchaseItem( KoPurchaseItem item, string purchaseLocation, PurchaseCompleteCallback callback, double scalar = 1 )
        {
            var result = new KoPurchaseResult();
            result.resultCode = PurchaseResultConstants.RESULT_SUCCESSFUL;

            KoEvents.DispatchEvent(START_PURCHASE, item);

            if (callback != null )
            {

                if (item != null)
                {
                    // The cost after modifiers is what gets checked and later deducted; scalar
                    // affects it only through GetCostAfterModifiers.
                    Cost cost = GetCostAfterModifiers( item, scalar );

                    // Is a purchase currently in progress?
                    if ( result.IsSuccessful && IsPurchaseInProgress )
                    {
                        result.resultCode = PurchaseResultConstants.RESULT_PURCHASE_IN_PROGRESS;
                    }

                    // Verify the item's reward behaviour is set and is one of the defined behaviours
                    if ( result.IsSuccessful )
                    {
                        // Enum.IsDefined also rejects integers cast to the enum that match no
                        // declared behaviour.
                        if( item.RewardBehaviour == KoPurchaseRewardBehaviour.None || !Enum.IsDefined( typeof(KoPurchaseRewardBehaviour), item.RewardBehaviour ) )
                        {
                            result.resultCode = PurchaseResultConstants.RESULT_UNKNOWN_REWARD_BEHAVIOUR;
                        }
                    }

                    // Check whether the player can afford the purchase
                    if ( result.IsSuccessful && !HasEnoughCurrency( cost ) )
                    {
                        result.resultCode = PurchaseResultConstants.RESULT_NOT_ENOUGH_CURRENCY;
                    }
                    else result.currencySpent = cost;

                    // If no errors have occurred, initiate the purchase sequence
                    if ( result.IsSuccessful )
                    {
                        // Returns without calling back; WaitForPurchase calls the callback and
                        // dispatches COMPLETED_PURCHASE when it finishes.
                        StartCoroutine(  WaitForPurchase( item, purchaseLocation, callback, result, scalar ) );
                        return;
                    }

                    // If one more errors occured during preprocessing, callback then break out
                    else if (callback != null)
                    {
                        KoLogger.LogError( string.Format( "[PurchaseManager] PurchaseItem: one or more errors occured during preprocessing. Failed purchase with error `{0}`", PurchaseResultConstants.GetResultCodeName( result.resultCode ) ) );
                        callback(item, purchaseLocation, result, scalar);
                        KoEvents.DispatchEvent(COMPLETED_PURCHASE, item, result, scalar);
                    }
                }
                else
                {
                    KoLogger.LogError("[PurchaseManager] PurchaseItem: The provided item is null");
                    result.resultCode = PurchaseResultConstants.RESULT_UNKNOWN_PURCHASE_ITEM;
                    callback.Invoke(item, purchaseLocation, result, scalar);
                    KoEvents.DispatchEvent(COMPLETED_PURCHASE, item, result, scalar);
                }
            }
            else
            {
                // There is no callback to report to, but COMPLETED_PURCHASE is still dispatched so
                // listeners such as OnCompletedPurchase run.
                KoLogger.LogError( "[PurchaseManager] PurchaseItem: The callback is null" );
                KoEvents.DispatchEvent( COMPLETED_PURCHASE, item, result, scalar );
            }
        }

        /// <summary>
        /// Determine if this purchase manager is able to restore a specific item
        /// </summary>
        /// <param name="storeSpecificIAPID"></param>
        /// <returns></returns>
        public virtual bool CanRestoreItemWithID( string storeSpecificIAPID )
        {
            // False when the store is missing or uninitialized, when the ID has no master ID, or
            // when no item matches it. The check grants nothing.
            bool result = false;

            // Can anything on the store be retrieved?
            if( IAPStore != null && IAPStore.IsInitialized )
            {
                // Convert the store-specific ID to the master ID, and verify it isn't null
                string masterID = IAPStore.AnyStoreIDToMasterID( storeSpecificIAPID );
                if( !string.IsNullOrEmpty( masterID ) )
                {
                    // Verify an item is known by this ID
                    KoPurchaseItem item = GetItemForIAPID( masterID );
                    if( item != null )
                    {
                        result = true;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Restores the purchases from the inventory of the service that holds the 
        /// purchases
        /// </summary>
        /// <returns></returns>
        public IEnumerator RestorePurchasesFromInventory()
        {
            // Waits, possibly for several frames, until both the inventory and the IAP store
            // report initialized, then asks the inventory for unused purchase items and gives them
            // through ProductsRestoredByStoreID. IsRestoringPurchases is set before the first
            // yield, so a caller starting this with StartCoroutine sees it true immediately.
            if( PurchaseInventory != null )
            {
                IsRestoringPurchases = true;
                RestorePurchasesStarted();

                KoLogger.Log( LOG_CATEGORY, "[KoPurchaseManager] RestorePurchasesFromInventory: Waiting to restore purchases" );
                yield return new WaitUntil( () => 
                    PurchaseInventory.IsInitialized &&          // Inventory has connected
                    IAPStore != null && IAPStore.IsInitialized  // Provider has connected
                );

                KoLogger.Log( LOG_CATEGORY, "[KoPurchaseManager] RestorePurchasesFromInventory: Requesting unused purchase items" );
                yield return StartCoroutine( PurchaseInventory.GetUnusedPurchaseItems( ( IList<string> newItemIDs ) =>
                {
                    ProductsRestoredByStoreID( newItemIDs );
                    // Cleared only inside the callback, after the items are given; this is what
                    // lets a waiting WaitForPurchase finish.
                    IsRestoringPurchases = false;
                    RestorePurchasesEnded();
                } ) );
            }
            else
            {
                KoLogger.LogWarning( LOG_CATEGORY, "[KoPurchaseManager] RestorePurchasesFromInventory: No PurchaseInventory exists" );
            }
        }

        /// <summary>
        /// Subscribes to the IAP completion event and registers the save and completion listeners.
        /// If restoreOnStart is set, it also schedules a restore for when the loader finishes.
        /// Called by BeginLoad and OnEditorAwake.
        /// </summary>
        protected virtual void Initialize()
        {
            if( IAPStore != null )
            {
                IAPStore.onProductPurchaseCompleted += IAPPurchaseCompleted;
            }
            
            KoEvents.RegisterEventListener( "gameSavedSuccessfully", this, OnGameSaved );
            KoEvents.RegisterEventListener( COMPLETED_PURCHASE, this, OnCompletedPurchase );

            if( restoreOnStart )
            {
                KoEvents.RegisterEventListener( "loader|LOADING_COMPLETE", this, () =>
                {
                    StartCoroutine( RestorePurchasesFromInventory() );
                } );
            }
        }

        /// <summary>
        /// Resets the shared request before starting the store purchase. The new request has result
        /// code 0, which counts as successful, and is not complete. The store's outcome arrives
        /// later through IAPPurchaseCompleted. If the store is missing or uninitialized, the
        /// request is marked complete with an error, so the WaitForPurchase loop exits before its
        /// first wait.
        /// </summary>
        protected virtual void BeginIAP(string iapID)
        {
            // Setup the IAP request
            iapPurchaseRequest = new IAPPurchaseRequest();
            iapPurchaseRequest.iapMasterID = iapID;

            if( IAPStore != null )
            {
                KoLogger.Log( LOG_CATEGORY, string.Format("[KoPurchaseManager] BeginIAP: Using IIAPStore \"{0}\"", IAPStore.GetType().Name) );

                // The store is initialized and can complete the transaction
                if( IAPStore.IsInitialized )
                {
                    IAPStore.StartPurchase( iapID );
                }

                // The IAP Store is configured, but needs to re-initialize first
                else
                {
                    // Step 1 in the purchase has completed with a failure
                    iapPurchaseRequest.isComplete = true;
                    iapPurchaseRequest.result.resultCode = PurchaseResultConstants.RESULT_IAP_NOT_INITIALIZED;
                    KoLogger.LogError( LOG_CATEGORY, "[KoPurchaseManager] BeginIAP: The IIAPStore has not initialized yet" );
                }
            }

            // No IAP Store is configured
            else
            {
                // Step 1 in the purchase has completed with a failure
                iapPurchaseRequest.isComplete = true;
                iapPurchaseRequest.result.resultCode = PurchaseResultConstants.RESULT_STORE_NOT_CONNECTED;
                KoLogger.LogError( LOG_CATEGORY, "[KoPurchaseManager] BeginIAP: There is no IIAPStore to process the real-money transaction" );
            }
        }

        /// <summary>
        /// Finishes a validated purchase. Items whose cost has an iapID go through BeginIAP and
        /// wait for the store; other items have currency deducted and are given here. The callback
        /// runs before COMPLETED_PURCHASE is dispatched.
        /// </summary>
        protected virtual IEnumerator WaitForPurchase(KoPurchaseItem item, string purchaseLocation, PurchaseCompleteCallback callback, KoPurchaseResult result, double scalar = 1)
        {
            // Wait for the IAP to complete first
            if( !string.IsNullOrEmpty( item.UnmodifiedCost.iapID ) )
            {
                BeginIAP( item.UnmodifiedCost.iapID );
                // The loop keeps waiting while the IAP is pending or an inventory restore is
                // running, and stops at once if the request holds an error. IAPPurchaseCompleted
                // starts a restore when an inventory exists, so a successful IAP ends only after
                // that restore finishes. After the loop, the IAP's result replaces the caller's,
                // including currencySpent.
                float timeWaited = 0.0f;

                // Purchase is completed once the iapTransactionComplete is set from the async method of step 1
                while ( ( !iapPurchaseRequest.isComplete || IsRestoringPurchases) && iapPurchaseRequest.result.IsSuccessful )
                {
                    yield return new WaitForFixedUpdate();
                    // Accumulates frame time once per fixed step and compares it with
                    // PurchaseTimeout.
                    timeWaited += Time.deltaTime;

                    // Verify the request has not timed out
                    if (timeWaited > PurchaseTimeout)
                    {
                        iapPurchaseRequest.result.resultCode = PurchaseResultConstants.RESULT_IAP_TIMEDOUT;
                        break;
                    }

                }

                // Was the IAP completed successfully?
                result = iapPurchaseRequest.result;
                if( !result.IsSuccessful )
                {
                }


                // IAP completed without error, and no inventory is present to revalidate the item
                else if( PurchaseInventory == null )
                {
                    // When an inventory is present the item is not given here; it arrives through
                    // the restore started by IAPPurchaseCompleted.
                    KoLogger.LogWarning( LOG_CATEGORY, "[KoPurchaseManager] IAP completely successfully, however no PurchaseInventory exists. Giving the item directly (unsecure)" );
                    GiveItem( item, 0 );
                }
            }

            // This isn't an IAP, simply give the purchase item even though verification has not occured
            else if( result.IsSuccessful )
            {
                // Currency is deducted only on this non-IAP path, using the cost recorded by
                // PurchaseItem.
                DeductCurrency( result.currencySpent );
                GiveItem( item, 0 );
            }


            // Track successful in-game purchases using Google Analytics
            if (result.IsSuccessful && KoAnalyticsManager.Exists)
            {
                (KoAnalyticsManager.Get as KoAnalyticsManager).GoogleLogEvent(
                    "Purchase",     // Category
                    "Succeeded",    // Action
                    item.ID,        // Label
                    0);             // Value
            }

            callback(item, purchaseLocation, result, scalar);
            KoEvents.DispatchEvent(COMPLETED_PURCHASE, item, result, scalar);
        }

        /// <summary>
        /// Gives the items matching the restored store-specific IAP IDs
        /// </summary>
        /// <param name="iapStoreIDs"></param>
        protected void ProductsRestoredByStoreID( IList<string> iapStoreIDs )
        {
            // Process all of the IAP store IDs
            if ( iapStoreIDs != null )
            {

                // Restore the purchases
                for ( int i = 0; i < iapStoreIDs.Count; i++ )
                {
                    // Convert the store-specific ID to the master ID, and verify it isn't null
                    string masterID = IAPStore.AnyStoreIDToMasterID( iapStoreIDs[i] );

                    // Unmapped store IDs are logged and skipped. IAPStore is used unchecked here
                    // because RestorePurchasesFromInventory waits until it exists before calling
                    // this.
                    if ( !string.IsNullOrEmpty( masterID ) )
                    {
                        // Verify we know of an item by this ID
                        KoPurchaseItem item = GetItemForIAPID( masterID );
                        if ( item != null )
                        {
                            KoLogger.Log( LOG_CATEGORY, string.Format( "[KoPurchaseManager] Adding IAP \"{0}\" (item \"{1}\") to the inventory", masterID, item.ID ) );

                            // Restore the purchase directly and ignore any pre-purchase operations (such as removing currency)
                            GiveItem( item, 8 );
                            // Restored items are given with flags 8 where purchases use 0, and no
                            // currency is charged.
                            KoPurchaseItemContext itemContext = GetPurchaseItemContext( item );
                            if ( itemContext != null )
                            {
                                // timesPurchased is raised to at least 1 rather than incremented,
                                // so 0 becomes 1 and 3 stays 3. Interactions still grow by one on
                                // each restore, and both timestamps get the same value.
                                itemContext.timesPurchased = Math.Max( 1, itemContext.timesPurchased );
                                itemContext.timesInteracted += 1;
                                itemContext.lastTimePurchased = itemContext.lastTimeInteracted = DateTime.Now;
                            }
                        }
                        else
                        {
                            KoLogger.LogError( LOG_CATEGORY, string.Format( "[KoPurchaseManager] Unable to add IAP \"{0}\" to the inventory because no matching item was found", masterID ) );
                        }
                    }
                    else
                    {
                        KoLogger.LogError( LOG_CATEGORY, string.Format( "[KoPurchaseManager] Unable to add IAP \"{0}\" because no master ID was found for it", iapStoreIDs[i] ) );
                    }
                }
            }
        }

        /// <summary>
        /// Fills the shared request that WaitForPurchase polls. It does not compare iapMasterID
        /// with the pending request.
        /// </summary>
        protected virtual void IAPPurchaseCompleted(string iapMasterID, KoPurchaseResult result)
        {
            // Signal completion
            iapPurchaseRequest.iapMasterID = iapMasterID;
            iapPurchaseRequest.result = result;
            iapPurchaseRequest.isComplete = true;

            // Immediately restore purchases if possible
            if ( PurchaseInventory != null )
            {
                // StartCoroutine runs the restore up to its first yield, so IsRestoringPurchases
                // is already true when this returns and WaitForPurchase keeps waiting.
                StartCoroutine( RestorePurchasesFromInventory() );
            }

			if (!result.IsSuccessful)
			{
				Debug.LogFormat( "Could not purchase item \"{0}\", with error \"{1}\"", iapMasterID, PurchaseResultConstants.GetResultCodeName( result.resultCode ) );
			}
        }

        /// <summary>
        /// Registered for gameSavedSuccessfully, so acknowledgement happens only after a successful
        /// save. The count returned by the store is logged only when it is above zero.
        /// </summary>
        protected virtual void OnGameSaved()
        {
            if ( acknowledgeIAPsOnSave && IAPStore != null )
            {
                int failures = IAPStore.AcknowledgePurchases();
                if( failures > 0 )
                {
                    KoLogger.Log( LOG_CATEGORY, string.Format( "[KoPurchaseManager] Acknowledged {0} IAPs", failures ) );
                }
            }
        }

        /// <summary>
        /// Handles every COMPLETED_PURCHASE event. Parameters are read in dispatch order; a missing
        /// item becomes null, and a missing result becomes a default one whose code 0 counts as
        /// success. A null item skips the statistics, because GetPurchaseItemContext returns null
        /// for it.
        /// </summary>
        protected virtual void OnCompletedPurchase(EventParamsInfo epi)
        {
            KoPurchaseItem item = epi.GetParameter<KoPurchaseItem>( 0, null );
            KoPurchaseResult result = epi.GetParameter<KoPurchaseResult>( 1, new KoPurchaseResult() );

            // Track item context
            KoPurchaseItemContext itemContext = GetPurchaseItemContext( item );
            if ( itemContext != null )
            {
                // Successful transaction?
                if ( result.IsSuccessful )
                {
                    // Track success values so we have them later if needed
                    itemContext.lastTimePurchased = DateTime.Now;
                    itemContext.timesPurchased += 1;
                }

                // Track interactivity regardless of success
                itemContext.lastTimeInteracted = DateTime.Now;
                itemContext.timesInteracted += 1;
            }

            // Automatically claim any repeatables (if enabled)
            if ( automaticallyClaimRepeatables && KoInventoryManager.Exists && KoRewardManager.Exists )
            {
                // Find all repeatables in the inventory
                List<IRepeatableReward> repeatables = KoInventoryManager.Get.GetItemsOfType<IRepeatableReward>( new RepeatableRewardClaimableRestriction( true ) );
        
                // Attempt to claim each repeatable
                for ( int i = 0; i < repeatables.Count; ++i )
                {
                    IRepeatableReward item2 = repeatables[i];
                    if ( item2 != null && item2.IsClaimableNow() )
                    {
                        // Give all the rewards
                        foreach ( IAwardable reward in item2.Claim() )
                        {
                            KoRewardManager.Get.Award( reward, 0 );
                        }

                        KoEvents.DispatchEvent( REPEATABLE_REWARD_CLAIMED, item2 );
                        KoLogger.Debug( LOG_CATEGORY, string.Format("Claimed repeatable reward. ID `{0}`, uses remaining {1}", item2.ID, item2.UsesRemaining) );
                        // Checked after Claim, so a reward whose last use was just claimed is
                        // removed from the inventory immediately.
                        if ( item2.IsExpired )
                        {
                            KoInventoryManager.Get.RemoveItem( item2 );
                        }
                    }
                }
            }

            // Save to local and cloud (as allowed) so that any new rewards or inventory is logged
            if ( KoSerializationManager.Exists )
            {
                // By default this saves after successes but not after failures.
                if ( (result.IsSuccessful && saveAfterSuccessfulPurchase) || (!result.IsSuccessful && saveAfterFailedPurchase) )
                {
                    KoLogger.Log( LOG_CATEGORY, string.Format( "[KoPurchaseManager] Purchase completed. Saving to local & cloud sources (if applicable)" ) );
                    KoSerializationManager.Get.lastSavedCloudTime = default( DateTime );
                    KoSerializationManager.Get.Save();
                }
            }
        }
    }
}
