/*
 * Manages which ticker is selected, the screen scroll positions that decide whether selecting is
 * allowed, roster-wide stat totals and assorted game helpers. Each scroll handler sets the allowed
 * flag and stores the position, then MoveTickerStrip sends the start, scrolled and finished events
 * in that order; OnScreenFinishedMoving recomputes the flag from the stored position.
 * SelectTickerAsActive moves the one shared SelectedCatUI panel between tickers and broadcasts
 * ACTIVE_TICKER_CHANGED. UpdateEventData works out from the current quest whether support cats may
 * heal, which CanSupportCatsHeal reports.
 */
using Quavarel;
using Quavarel.Managers;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Catastrophe {
public partial class MainGame : IGame, IGlobalButtonHandler, IEventListener, IDisposable {

	public enum GameMode
	{
		LoadFromCSV,
		HardCodedCatSlotAndFuse
	}

	/// <summary>
	/// A static initializer, so unless assigned elsewhere this holds KoTimeManager.Now as read
	/// once, when the class is first initialized.
	/// </summary>
	public static DateTime GameNow = KoTimeManager.Now;

	private static DateTime mLastTimeDebugButtonClicked = new DateTime(0);
	private static ActorID mLastUniqueCatID = ActorID.Null;

	/// <summary>
	/// The last three members are aliases: NotAvailable equals NotInDuel, and START1V1 and
	/// DuelExtended both equal AnimatingIn, so comparisons cannot tell them apart.
	/// </summary>
	enum DuelState
	{
		NotInDuel,
		AnimatingIn,
		SetupComplete,
		InDuel,
		AnimatingOut,
		NotAvailable = NotInDuel,
		START1V1 = AnimatingIn,
		DuelExtended = AnimatingIn,
	}

	private void ToggleCatAnimations( EventParamsInfo epi )
	{
		bool on = epi.GetParameter< bool >( 0 );
		if( on )
		{
			ShowCatAnimations = true;
		}
		else
		{
			ShowCatAnimations = false;
		}
	}

	private void ToggleCatCrits( EventParamsInfo epi )
	{
		bool on = epi.GetParameter< bool >( 0 );
		if( on )
		{
			ShowDamageNumbers = true;
		}
		else
		{
			ShowDamageNumbers = false;
		}
	}

	private void OnCatDragFinished( EventParamsInfo epi )
	{
	}

	/// <summary>
	/// Makes the given ticker the selected one, with null meaning deselect; a non-null request
	/// cancels the next swipe so the tap is not also read as a swipe.
	/// </summary>
	public void SelectTickerAsActive( Ticker activeTicker )
	{
		if( activeTicker != null )
		{
			SwipeDetector.CancelNextSwipe();
		}

		// While selecting is disallowed, as during scrolls or at the full-ticker position, any
		// request becomes a deselect.
		if( !mTickerSelectIsAllowed )
		{
			activeTicker = null;
		}

		if( mActiveTicker != activeTicker )
		{
			Ticker oldActiveTicker = mActiveTicker;
			mActiveTicker = activeTicker;

			// The shared panel is detached from the old ticker's UI and attached to the new one,
			// then filled at once; with no new ticker it is blanked and hidden.
			if( mGlobalUI.SelectedCatUI )
			{
				if( oldActiveTicker != null )
				{
					oldActiveTicker.GetUI().RemoveUI( mGlobalUI.SelectedCatUI );
					oldActiveTicker.GetUI().CatSelected = false;
				}
				if( activeTicker != null )
				{
					activeTicker.GetUI().CatSelected = true;
					mGlobalUI.SelectedCatUI.ButtonHandler = activeTicker.GetUI().ButtonHandler;
					activeTicker.GetUI().AddUI( mGlobalUI.SelectedCatUI );
					activeTicker.PerformImmediateUpdateForGlobalUI( mGlobalUI.SelectedCatUI );
					mGlobalUI.SelectedCatUI.gameObject.SetActive( true );
				}
				else
				{
					mGlobalUI.SelectedCatUI.SetToBlank();
					mGlobalUI.SelectedCatUI.gameObject.SetActive( false );
				}
				if( mGlobalUI.SelectedCatUI )
				{
					mGlobalUI.SelectedCatUI.ButtonHandler = activeTicker;
				}
			}

			// Listeners receive the old ticker first and the new one second.
			KoEvents.DispatchEvent( ACTIVE_TICKER_CHANGED, new object[] { oldActiveTicker, activeTicker } );
		}
		else if( activeTicker == null )
		{
			KoEvents.DispatchEvent( ACTIVE_TICKER_CHANGED, new object[] { null, null } );
		}
	}

	private void OnTutorialSelectActiveCat( EventParamsInfo epi )
	{
		// The cat ID arrives as a string; an unparsable string logs an error and yields the
		// default ActorID.
		ActorID catId = StringTools.ParseEnum< ActorID >( epi.GetParameter< string >( 0) );
		if( mActiveTicker == null || mActiveTicker.Cat.data.actorID != catId )
		{
			// The first ticker whose cat matches is selected; null tickers and tickers without a
			// cat are skipped, and no match leaves the selection unchanged.
			for( int i = 0; i < mTickers.Count; ++i )
			{
				if( mTickers[ i ] != null )
				{
					if( mTickers[ i ].Cat != null )
					{
						if( mTickers[ i ].Cat.data.actorID == catId )
						{
							SelectTickerAsActive( mTickers[ i ] );
							break;
						}
					}
				}
			}
		}
	}

	private void OnScreenScrolledFullTickers( EventParamsInfo epi )
	{
		// At full tickers selecting is turned off and any current selection is cleared before the
		// strip moves.
		mTickerSelectIsAllowed = false;
		mScreenScrollPos = SCREEN_FULL_TICKER_POS;
		SelectTickerAsActive( null );
		MoveTickerStrip( SCROLL_FULL_TICKERS );
	}

	private void OnScreenScrolledPartTickers( EventParamsInfo epi )
	{
		// At the partial position selecting depends on whether small tickers always show.
		mTickerSelectIsAllowed = GlobalUI.Get.SmallTickersAlwaysShow;
		mScreenScrollPos = SCREEN_PARTIAL_TICKER_POS;
		MoveTickerStrip( SCROLL_PART_TICKERS );
	}

	private void OnScreenScrolledNoTickers( EventParamsInfo epi )
	{
		mTickerSelectIsAllowed = true;
		mScreenScrollPos = SCREEN_NO_TICKER_POS;
		MoveTickerStrip( SCROLL_NO_TICKERS );
	}

	private void OnScreenFinishedMoving( EventParamsInfo epi )
	{
		// Applies the scroll handlers' rule once the move ends: allowed at no tickers,
		// setting-dependent at partial, off at full.
		mTickerSelectIsAllowed = ( mScreenScrollPos == SCREEN_NO_TICKER_POS );
		if( mScreenScrollPos == SCREEN_PARTIAL_TICKER_POS ) 
		{
			mTickerSelectIsAllowed = GlobalUI.Get.SmallTickersAlwaysShow;
		}
		// Positions held by ActorPositions are dropped once the screen settles, as they are on an
		// aspect-ratio change.
		ActorPositions.DestroyLists();
	}

	private void OnAspectRatioChanged( EventParamsInfo epi ) {
		ActorPositions.DestroyLists();
	}

	private void OnScreenStartMoving( EventParamsInfo epi )
	{
		mTickerSelectIsAllowed = false;
	}

	/// <summary>
	/// The strip moves at once: its start, the scrolled tickers and its end are sent, the start and
	/// end with the scroll event's name.
	/// </summary>
	private void MoveTickerStrip( string scrollEvent )
	{
		KoEvents.DispatchEvent( SCREEN_START_MOVING, scrollEvent );
		KoEvents.DispatchEvent( CatSlotUI.SCROLLED_TICKERS );
		KoEvents.DispatchEvent( SCREEN_FINISHED_MOVING, scrollEvent );
	}

	public void DamageRandomCat( double damageToDeal )
	{
		// Only saves with no death time left are candidates, each with weight 1, so every
		// candidate is equally likely.
		List< CatInstance > cats = new List< CatInstance >( PlayerInfo.Get.tickerSaves.Count );
		List< int > weights = new List< int >( PlayerInfo.Get.tickerSaves.Count );
		for( int i = 0; i < PlayerInfo.Get.tickerSaves.Count; ++i )
		{
			TickerSave ts = PlayerInfo.Get.tickerSaves[ i ];
			if( ts.DeathTimeRemaining <= 0 )
			{
				cats.Add( ts.catInstance );
				weights.Add( 1 );
			}
		}
		CatInstance target = MathTools.GetRandom< CatInstance >( cats, weights );
		target.DealDamage( damageToDeal );
		KoLogger.Debug( string.Format( "`{0}` has {1} health remaining", target.data.actorID, target.CurrentHealth ) );
	}

	private void OnEventHasChanged( EventParamsInfo epi )
	{
		// A new event reloads heal eligibility, requests a fresh wave, then resets the round's
		// minutes played to zero.
		UpdateEventData();
		RequestNewWave( false );
		PlayerInfo.Get.roundMinutesPlayed = 0;
	}

	private void OnLocationHasChanged( EventParamsInfo epi )
	{
		UpdateEventData();
	}

	/// <summary>
	/// Sums DPSDamage over every ticker in mTickers; the three methods below sum other per-ticker
	/// stats the same way.
	/// </summary>
	protected double CalculateTotalAliveBuffedDPS()
	{
		double dps = 0;
		for( int i = 0; i < mTickers.Count; ++i )
		{
			double newDPS = mTickers[ i ].DPSDamage;
			dps += newDPS;
		}
		return dps;
	}

	protected double CalculateTotalAliveUnbuffedDPS()
	{
		double dps = 0;
		for( int i = 0; i < mTickers.Count; ++i )
		{
			double newDPS = mTickers[ i ].UnbuffedDPSDamage;
			dps += newDPS;
		}
		return dps;
	}

	protected double CalculateTotalAliveBuffedHealing()
	{
		double healing = 0;
		for( int i = 0; i < mTickers.Count; ++i )
		{
			double newHealing = mTickers[ i ].BuffedHealing;
			healing += newHealing;
		}
		return healing; 
	}

	protected double CalculateTotalAliveUnbuffedHealing()
	{
		double healing = 0;
		for( int i = 0; i < mTickers.Count; ++i )
		{
			double newHealing = mTickers[ i ].UnbuffedHealing;
			healing += newHealing;
		}
		return healing; 
	}

	private void OnUpdateRosterStats( EventParamsInfo epi )
	{
		Dictionary< PopupStats.RosterStats, double > rosterStats = new Dictionary< PopupStats.RosterStats, double >();
		double buffedDPS = CalculateTotalAliveBuffedDPS();
		double unbuffedDPS = CalculateTotalAliveUnbuffedDPS();
		// Healing totals are stored multiplied by 100; for example, a summed 0.25 is stored as 25.
		double buffedHealing = 100 * CalculateTotalAliveBuffedHealing();
		double unbuffedHealing = 100 * CalculateTotalAliveUnbuffedHealing();
		rosterStats[ PopupStats.RosterStats.BuffedDPS ] = buffedDPS;
		rosterStats[ PopupStats.RosterStats.UnbuffedDPS ] = unbuffedDPS;
		rosterStats[ PopupStats.RosterStats.BuffedHealing ] = buffedHealing;
		rosterStats[ PopupStats.RosterStats.UnbuffedHealing ] = unbuffedHealing;
		rosterStats[ PopupStats.RosterStats.OfflineGoldPerHour ] = CalcGoldEarnedOverHours( 1 );
		PlayerInfo.Get.SetCurrentRosterStats( rosterStats );
	}

	private void UpdateEventData()
	{
		// The flag starts false, so a null quest or an unknown quest type leaves healing off.
		mSupportCatsCanHeal = false;
		QuestInstance quest = PlayerInfo.Get.currentQuestInstance;
		if( quest != null )
		{
			switch( quest.Data.eventType )
			{
			case QuestData.QuestType.Campaign:
			case QuestData.QuestType.Event:
			case QuestData.QuestType.Challenge:
			case QuestData.QuestType.Tutorial:
			{
				mSupportCatsCanHeal = false;
				int timesCompleted = ( PlayerInfo.Get.currentQuestInstance != null ? 
					PlayerInfo.Get.currentQuestInstance.timesCompleted : 0 );
				// Scans locations from start to end inclusive, at the quest's completion count;
				// one location where enemies or bosses can attack is enough to allow healing.
				for( int location = quest.Data.startLocation; location <= quest.Data.endLocation; ++location )
				{
					LocationData currLocQ = LocationManager.Get.GetLocationData( location, timesCompleted );
					if( currLocQ.canEnemiesAttack || currLocQ.canBossesAttack )
					{
						mSupportCatsCanHeal = true;
						break;
					}
				}
			}
			break;
			default:
				Logger.Error( string.Format( "unknown event type " + quest.Data.eventType ) );
				break;
			}
		}
	}

	public bool CanSupportCatsHeal()
	{
		return mSupportCatsCanHeal;
	}

	/// <summary>
	/// Returns a new list, so callers can add or remove entries without touching mTickers; the
	/// tickers themselves are shared.
	/// </summary>
	public List< Ticker > GetAllCats()
	{
		return new List< Ticker >( mTickers );
	}

	/// <summary>
	/// After dialogue_catabase_001 is completed, changes are allowed only when no dialogue is
	/// active or one of the two listed dialogues is; before that, more than one lifetime prestige
	/// or a location above 20 allows them.
	/// </summary>
	public static bool CanChangeSideBarState()
	{
		bool can = false;
		if ( CatDialogueManager.Get.IsDialogueCompleted( "dialogue_catabase_001" ) )
		{
			KoDialogueData ddata = CatDialogueManager.Get.GetActiveDialogueData();
			if ( ddata == null || ddata.id == "dialogue_catabase_001_1" || ddata.id == "dialogue_catabase_003")
			{
				can = true;
			}
		}
		else if ( KoSingletonManager< KoStatManager >.Get.GetStat( "lifetime", "TIMES_PRESTIGED", 0 ) > 1
		 || PlayerInfo.Get.location > 20 )
		{
			can = true;
		}
		return can;
	}

	public List< ActorPosition > GetAvailableCatPositions()
	{
		// Returns the field itself, so callers share this list and can change it.
		return mAvailableCatPositions;
	}

	public int CalcChestHours() {
		int baseHours = StaticVariables.Get.GetInt( "offlineMaximumHoursBase" );
		baseHours += PlayerInfo.Get.extraOfflineHours;
		return baseHours;
	}

	/// <summary>
	/// Returns the first index whose threshold is at least percent, else the last index. With
	/// thresholds 0.25, 0.5 and 1.0, a percent of 0.4 gives 1 and 1.2 gives 2; an empty list gives
	/// -1.
	/// </summary>
	public int CalcChestIndex( float percent )
	{
		List< float > chestIndexPercentages = StaticVariables.Get.GetList< float >( "ChestIndexPercentages" );
		for ( int i = 0; i < chestIndexPercentages.Count; i++ )
		{
			if ( percent <= chestIndexPercentages[ i ] ) {
				return i;
			}
		}
		return ( chestIndexPercentages.Count - 1 );
	}

	/// <summary>
	/// Pairs overrides with slot inits by index and copies costs and discount location only where
	/// the slot IDs match; mismatches are logged and skipped. Every slot updater is then notified,
	/// even if some entries were skipped. A null list or a count mismatch is logged and changes
	/// nothing.
	/// </summary>
	public void ApplySlotOverrides( List< SlotOverrideData > slotOverrides )
	{
		if( slotOverrides != null )
		{
			if( slotOverrides.Count == mCatSlotInits.Count )
			{
				for( int i = 0; i < mCatSlotInits.Count; ++i )
				{
					CatSlotInit slot = mCatSlotInits[ i ];
					SlotOverrideData overrideData = slotOverrides[ i ];

					if( slot.thisCatSlotID == overrideData.catSlotID )
					{
						slot.NoralPurchaseCost = overrideData.purchaseCost;
						slot.CheapPurchaseCost = overrideData.cheapPurchaseCost;
						slot.DiscountLocation = overrideData.discountLocation;
					}
					else
					{
						Logger.Error(
							string.Format( "Slots and SlotOverrides are out of sync. {0} != {1}",
							slot.thisCatSlotID, overrideData.catSlotID )
						);
					}
				}
				for( int i = 0; i < mCatSlotUpdaters.Count; ++i )
				{
					mCatSlotUpdaters[ i ].SlotOverridden();
				}
			}
			else
			{
				Logger.Error( string.Format( "Slots and SlotOverrides have different lengths. {0} != {1}",
					slotOverrides.Count, mCatSlotInits.Count ) );
			}
		}
		else
		{
			Logger.Error( "The slot overrides are NULL" );
		}
	}

	/// <summary>
	/// Opens a mailto URL; subject and body are percent-escaped so spaces, ampersands and newlines
	/// survive in the query string.
	/// </summary>
	public static void SendEmail( string emailAddress, string subject, string body )
	{
		Application.OpenURL( "mailto:" + emailAddress + "?subject=" + Uri.EscapeDataString( subject ) + "&body=" + Uri.EscapeDataString( body ) );
	}

	/// <summary>
	/// Tells each non-null enemy in the current group to forget this ticker; with no group or enemy
	/// list it does nothing.
	/// </summary>
	public void ForgetAboutTicker( Ticker ticker )
	{
		if( CurrentEnemyGroup != null && CurrentEnemyGroup.enemies != null )
		{
			for( int i = 0; i < CurrentEnemyGroup.enemies.Count; ++i )
			{
				EnemyInstance enemy = CurrentEnemyGroup.enemies[ i ];
				if( enemy != null )
				{
					enemy.ForgetAboutTicker( ticker );
				}
			}
		}
	}
}
}
