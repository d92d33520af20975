/*
 * Runs the main cat game scene as a singleton. On Start it builds a MainGame, registers for
 * game-wide events, shows any pending ban, version and compensation popups, and queues a save.
 * Each frame it routes mouse presses on cats to their CatController and, once a start-up frame
 * delay has run out, passes elapsed time and number-key crit input to MainGame.Update. It also
 * settles local-versus-cloud save conflicts behind a pause and a save lock, and schedules local
 * notifications for the next cat slot. Lock, pause and the frame counter are shared between the
 * event handlers and these coroutines.
 */
using UnityEngine;
using Quavarel;
using Quavarel.Debugging;
using Quavarel.Managers;
using Quavarel.Notifications;
using System.Collections.Generic;
using Quavarel.Utils;
using System;
using System.Collections;
using Quavarel.Social;
using Quavarel.Analytics;
using Quavarel.UI;
using Quavarel.Core;
using Quavarel.Dashboard;
using UnityEngine.SceneManagement;
using Quavarel.KDebugging;
using ICSharpCode.SharpZipLib.GZip;
using Quavarel.Newtonsoft.Json;

namespace Catastrophe {
	/// <summary>
	/// A KoSingletonManager subclass, so other code reaches the live instance through Get or
	/// GetAsIs; it implements IEventListener so KoEvents.RemoveListener(this) can drop every
	/// handler it registered in Start at once.
	/// </summary>
	public class MainGameBehaviour : KoSingletonManager<MainGameBehaviour>,  IEventListener {

		///////////////
		/// CONSTANTS
		///////////////
		public const string BACKGROUND_CLICKED = "BACKGROUND_CLICKED";

		/// <summary>
		/// Name of the scene that LoadComicScene loads additively on top of the current one.
		/// </summary>
		public string comicScene;


		////////////////
		/// INSPECTOR-SET VALUES
		////////////////
		public GameObject globalUI;

		////////////////
		/// CLASS VARIABLES
		////////////////
		public MainGame mMainGame;
		/// <summary>
		/// Updated only from OnApplicationFocus, which also forwards the same value to
		/// MainGame.OnFocus.
		/// </summary>
		public bool mHasFocus = true;
		/// <summary>
		/// True only while the most recent PanelOpen event named the location HUD panel.
		/// </summary>
		public bool mMainPanelVisible = true;

		public bool IsInitialized {get;protected set;}

		private GameObject mDebugActorsGO;
		private int mDoNothingForFirstFewFramesCounter;	// after new game is started every once in a while somewhere it will ack like 1 extra second which
		// all stems from the Start() or whereabouts in which ODIN code gets loaded from disk and presumably processed
		// this is just a band-aid fix to that, the number 100 was chosen...arbitrarily.  i'm sure there may need to be adjustments for
		// people that are either on lower powered devices or considering this is being chosen as a frame count instead of a delta time,
		// that i might have to get some extra data from lower playerbase to decided on the boundary i chose >_>;;
		public bool InitialDelayInProgress
		{
			get
			{
				return mDoNothingForFirstFewFramesCounter > 0;
			}
		}

		/// <summary>
		/// Debug buttons drawn by OnGUI, keyed by their label; AddButton overwrites an existing
		/// label instead of adding a second button.
		/// </summary>
		private Dictionary<string, System.Action> mButtons = new Dictionary<string, Action>();
		/// <summary>
		/// Stays null until AddError runs, so OnGUI draws no error rows at all before then.
		/// </summary>
		private List<string> mErrorList = null;
		/// <summary>
		/// The cat whose mouse press is still being tracked; drag and release events go to it until
		/// the button is released or a press lands off every cat.
		/// </summary>
		private CatController mLastClickHitACat = null;
		/// <summary>
		/// The same lock object must be handed to both Lock and Unlock on the serializer's
		/// SaveLock, so one instance is kept for the whole cloud-conflict flow.
		/// </summary>
		protected KoNamedLock saveLock = new KoNamedLock("MainGameBehaviour");
		/// <summary>
		/// Stops OnLocationMoved from starting a second reminder coroutine while one popup is still
		/// open.
		/// </summary>
		private bool isShowingFacebookReminder = false;

		////////////////
		/// CONSTRUCTORS
		////////////////
		public MainGameBehaviour()
		{
			
		}

		////////////////
		/// PUBLIC METHODS
		////////////////
		public void Save()
		{
			// Counts as a failure if SaveLocalAndCloud returns false or if the serializer's save
			// lock is still held after the call, for example during a cloud conflict.
			bool success = CatSerializationManager.Get.SaveLocalAndCloud() && !CatSerializationManager.Get.SaveLock.IsLocked;
			string message = CatLocalizationManager.Get.Translate("ui_save_title");
			string description = CatLocalizationManager.Get.Translate(success ? "ui_save_desc" : "ui_save_desc_failed");
			GlobalUI.Get.MainUI.Spawn("ui_popup_simple_okay", message, description);
		}

		////////////////
		/// MonoBehaviour/INHERITED METHODS
		////////////////

		// Awake is called when the script instance is being loaded.
		protected override void Awake()
		{
			base.Awake();
			KoUniqueID.Init();
		}//END Awake()

		// Use this for initialization
		protected override void Start()
		{
			// The dev-name lookup is set before base.Start, so the analytics manager already has
			// it when the singleton's own start-up runs.
			KoAnalyticsManager.SetDUIDToDevNameLookup(DevNames.Get.GetDevNames());

			base.Start();

			// MainGame must exist before DelayConstructBuffsAndAbilities starts, because that
			// coroutine polls mMainGame on its first frame.
			mMainGame = new MainGame();
			IGlobalUI iGlobalUI = globalUI.GetComponent<IGlobalUI>();
			IUIPopulator mainUIPopulator = this.gameObject.GetComponent<IUIPopulator>();
			mMainGame.Start(iGlobalUI, mainUIPopulator, KoTimeManager.Now, MainGame.GameMode.LoadFromCSV, StaticVariables.Get, GachaponManager.Get);
			StartCoroutine(DelayConstructBuffsAndAbilities());

			IsInitialized = true;
			// Every handler registered here is removed in one call in OnDestroy and in Dump.
			KoEvents.RegisterEventListener("PanelOpen", this, OnPanelOpen);
			KoEvents.RegisterEventListener("internetTimeCallback", this, OnTimeUpdated);
			KoEvents.RegisterEventListener("ResetGameState", this, OnReset);
			KoEvents.RegisterEventListener("bossFightStarted", this, OnBossFightStarted);
			KoEvents.RegisterEventListener("saveUUIDDifferent", this, OnSaveDestinationChanged);
			KoEvents.RegisterEventListener("newCloudSaveAvailable", this, OnNewCloudSaveAvailable);
			KoEvents.RegisterEventListener("toggle_cats", this, ToggleAllCats);
			KoEvents.RegisterEventListener("equipCat", this, OnDialogueEquipCat);
			KoEvents.RegisterEventListener("LocationMoved", this, OnLocationMoved);
			KoEvents.RegisterEventListener("ALL_TABS_SPAWNED", this, OnAllTabsSpawned);
			StartCoroutine(NavigationMenuManager.Get.LoadAllTabs());

			if(KoSingletonManager<Quavarel.Utils.KoPlayFabManager>.Exists)
			{
				// The ban notice needs three things at once: a PlayFab manager, a ban flag on the
				// account, and the showBanNotification static switch; the notice is queued for 10
				// seconds.
				if(CatPlayFabManager.Get.IsBanned && StaticVariables.Get.GetBool("showBanNotification") && KoSingletonManager<NotificationQueue>.Exists)
				{
					string plString = CatLocalizationManager.Get.Translate("playfab_ban_notification");
					KoSingletonManager<NotificationQueue>.Get.Enqueue(plString, 10f);
				}
			}

			this.CheckGameVersion();

			// debug version of main game behaviour
			DebugMenu.AddButton("CATS OFF!", ToggleCats);

			KoDebugger.AddGeneralButton("Comic Scene", LoadComicScene);

			// Holds back MainGame.Update for 99 Update calls: the counter drops to 0 during the
			// 100th, and that same frame runs the game. ALL_TABS_SPAWNED can end the wait sooner.
			mDoNothingForFirstFewFramesCounter = 100;

			CatSerializationManager.Get.Save(0);
			PlayerInfo.Get.hasShownLoginThisSession = false;
			// Sends the saved animation and crit settings out as events, so listeners match the
			// player's settings from the first frame.
			KoEvents.DispatchEvent("toggle_anims", PlayerInfo.Get.settings.animToggle);
			KoEvents.DispatchEvent("toggle_crits", PlayerInfo.Get.settings.critToggle);
			StartCoroutine(PresentCompensations());
		}//END Start()

		public void LoadComicScene()
		{
			// Only loads when the UI reports that navigating away is allowed; otherwise the call
			// does nothing.
			if(GlobalUI.Exists && GlobalUI.Get.CanNavigateAway)
			{
				SceneManager.LoadScene(comicScene, LoadSceneMode.Additive);
				Resources.UnloadUnusedAssets();
			}
		}

		private IEnumerator PresentCompensations()
		{
			// Waits for the PR manager to exist and finish downloading, and for GlobalUI to exist,
			// because the popup below needs GlobalUI.
			yield return new WaitUntil(() => KoPRManager.Exists && KoPRManager.Get.FinishedDownloadingCompensations && GlobalUI.Exists);

			// need to copy the list
			List<KoCompensation> compensations = new List<KoCompensation>(KoPRManager.Get.GetCompensations());

			// will retrieve compensations that haven't been given yet and add them
			StartCoroutine(KoPRManager.Get.GiveCompensations());

			// if any exists, show a popup
			if(compensations.Count > 0)
			{
				// One generic popup is shown however many compensations are pending; the list is
				// snapshotted before GiveCompensations starts, so the check uses the list as it
				// stood at that moment.
				string title      = CatLocalizationManager.Get.Translate("comp_title_generic");
				string desc       = CatLocalizationManager.Get.Translate("comp_desc_notification");
				GlobalUI.Get.FullscreenUI.SpawnWhenReady("ui_popup_simple_okay", SpawnCriteria.OnlyPopupEntity, title, desc);
			}
		}

		private void OnLocationMoved()
		{
			// The reminder shows only for players who have not seen it, are not logged in to
			// Facebook, have no reminder already open, and have reached the location number set by
			// facebookReminderMinLocation.
			if(!PlayerInfo.Get.hasSeenFacebookReminder && !isShowingFacebookReminder && !KoFacebookAPI.IsLoggedIn && LocationManager.Get.LocationNumber >= StaticVariables.Get.GetInt("facebookReminderMinLocation"))
			{
				StartCoroutine(ShowFacebookReminder());
			}
		}

		protected IEnumerator ShowFacebookReminder()
		{
			isShowingFacebookReminder = true;
			UITHandle<KoSimpleYesNoPopup> handle = GlobalUI.Get.FullscreenUI.SpawnEntityTypeWhenReady<KoSimpleYesNoPopup>("ui_popup_facebook_remind", SpawnCriteria.OnlyPopupEntity);
			// Yielding the handle keeps the coroutine waiting on the popup; only after that is the
			// reminder marked as seen and the in-progress flag cleared.
			yield return handle;
			PlayerInfo.Get.hasSeenFacebookReminder = true;
			isShowingFacebookReminder = false;
		}
		private void OnAllTabsSpawned(EventParamsInfo epi)
		{
			Debug.LogFormat("FRAME: <b>{0}</b> transition complete", Time.frameCount);
			// Ends the start-up frame delay early, so MainGame.Update runs from the next frame on.
			mDoNothingForFirstFewFramesCounter = 0;
		}
		private void OnDialogueEquipCat(EventParamsInfo epi)
		{
			// Parameter 0 is an actor ID name; a name that does not parse becomes ActorID.Null and
			// the event is ignored.
			string actorID = epi.GetParameter<string>(0);
			ActorID catId = StringTools.ParseEnum<ActorID>(actorID, ActorID.Null);
			if(catId != ActorID.Null)
			{
				List<CatInstance> catsOfId = CatInventoryManager.Get.GetItemsOfType<CatInstance>(new CatActorIDRestriction(catId));
				if(catsOfId.Count > 0)
				{
					CatInstance inst = catsOfId[0];
					// Only the first matching inventory instance is used, and it leaves the
					// inventory only if it was actually equipped in the first slot.
					if(CatabasePanel.EquipCatToFirstSlot(inst, true, true))
						CatInventoryManager.Get.RemoveItem(inst);
				}
			}
		}

		private void OnSaveDestinationChanged(EventParamsInfo epi)
		{
			string previousUUID = epi.GetParameter<string>(0);
			string newUUID = epi.GetParameter<string>(1);

			KoLogger.Log("Serialization", string.Format("Save Destination changed. Previous UUID {0}, New {1}", previousUUID, newUUID));

			// The game is paused and saving locked before the coroutine starts, so no save can
			// overwrite either copy while the conflict is being settled.
			PlayerInfo.Get.SetPause(true, GetType().Name);
			CatSerializationManager.Get.SaveLock.Lock(saveLock);
			StartCoroutine(OnCloudConflict(true, true, false));
		}

		private void OnNewCloudSaveAvailable()
		{
			PlayerInfo.Get.SetPause(true, GetType().Name);
			CatSerializationManager.Get.SaveLock.Lock(saveLock);
			// Does no login and no download, but compares save numbers, so a popup appears only
			// when the cloud copy is newer.
			StartCoroutine(OnCloudConflict(false, false, true));
		}

		private IEnumerator OnCloudConflict(bool login, bool downloadSaveData, bool considerSaveNumber)
		{
			Debug.Log("Start cloud conflict");
			// we don't download when OnNewCloudSaveAvailable because we're already downloading the save when that's called
			if(login)
			{
				// On a save-destination change, the code waits one second, logs in again, and then
				// downloads the save data before reading it.
				yield return new WaitForSeconds(1f);
				yield return StartCoroutine(CatPlayFabManager.Get.PlatformSpecificLogin());
			}
			if(downloadSaveData)
			{
				yield return StartCoroutine(CatPlayFabManager.Get.DownloadSaveData());
			}

			Dictionary<string, string> cloudSaveData = new Dictionary<string, string>();
			try {
				// Reads the registered save groups plus the misc group, adding the misc key when
				// it is not registered. Each non-empty group is decrypted, unzipped and parsed as
				// a JSON string map, then merged into one flat dictionary.
				List<string> keys = CatSerializationManager.Get.SaveGroupFactory.GetRegisteredKeys();
				if(!keys.Contains(CatSerializationManager.Get.SaveGroupFactory.miscSaveKey)) {
					keys.Add(CatSerializationManager.Get.SaveGroupFactory.miscSaveKey);
				}
				for(int i = 0; i < keys.Count; i++) {
					string key = keys[i];
					string cloudSave = CatPlayFabManager.Get.GetSaveAtPath(key);
					KoLogger.Debug(string.Format("Extracting save from group \"{0}\"\nData: {1}", key, cloudSave));
					if(!String.IsNullOrEmpty(cloudSave)) {
						cloudSave = KoSingletonManager<CatCryptography>.Get.Decryptor.Decrypt(cloudSave);
						cloudSave = KoTextTools.Unzip(cloudSave);
						Dictionary<string, string> cloudSaveGroup = JsonConvert.DeserializeObject<Dictionary<string, string>>(cloudSave);
						foreach(KeyValuePair<string, string> pair in cloudSaveGroup) {
							// Dictionary.Add throws when an earlier group already used the same
							// key; the catch then ends the loop, keeping whatever was merged up to
							// that point.
							cloudSaveData.Add(pair.Key, pair.Value);
						}
					}
				}
			} catch(Exception e) {
				// Any decrypt, unzip or parse failure is only logged. If nothing was merged, the
				// flow below treats the cloud save as absent and releases the pause and the lock.
				Debug.LogError("Exception when decrypting/unzipping: " + e.Message);
			}

			string previousLocation = "(null)";
			cloudSaveData.TryGetValue("location", out previousLocation);
			KoLogger.Log(string.Format("Local location: {0}, Cloud Location: {1}", LocationManager.Get.LocationNumber, previousLocation));

			if(cloudSaveData.Count > 0) {
				KoLogger.Log("cloud save found");
				KoLoadingContext cloudContext = new KoLoadingContext(cloudSaveData);
				// The cloud save number comes from the saveNumber field (0 if missing). An
				// override stored at a separate cloud path can only raise it: for example, field
				// 12 with override "15" gives 15, while an override that does not parse is
				// ignored.
				int cloudSaveNumber = cloudContext.LoadInt("saveNumber", 0);
				if(!string.IsNullOrEmpty(KoSerializationManager.Get.cloudSaveNumberOverrideKey))
				{
					string saveNumberString = CatPlayFabManager.Get.GetSaveAtPath(KoSerializationManager.Get.cloudSaveNumberOverrideKey);
					int overrideSaveNumber = 0;
					
					if(int.TryParse(saveNumberString, out overrideSaveNumber))
					{
						cloudSaveNumber = Math.Max(cloudSaveNumber, overrideSaveNumber);
					}

				}
				KoLogger.Log(string.Format("Local save number: {0}, Cloud save number: {1}", CatSerializationManager.Get.LastSaveNumber, cloudSaveNumber));
				// if the save was uploaded from the place we're logging in, ask which version to use
				if(!considerSaveNumber || cloudSaveNumber > CatSerializationManager.Get.LastSaveNumber) {

					IUIPrototype prototype = GlobalUI.Get.FullscreenUI.GetPrototype("ui_popup_cloud_conflict");
					UITHandle<UIPopupBase> handle = GlobalUI.Get.FullscreenUI.SpawnEntityType<UIPopupBase>(prototype, cloudSaveData);

					WaitForEndOfFrame endOfFrame = new WaitForEndOfFrame();
					// Polls once per end of frame until the popup closes; its first return value
					// tells whether the player kept local data.
					while (handle.isAlive) {
						yield return endOfFrame;
					}

					bool usedLocalData = handle.Entity.GetReturnValue<bool>(0);

					if(usedLocalData) {
						Debug.Log("Player chose to use local");
						PlayerInfo.Get.SetPause(false, GetType().Name);
						CatSerializationManager.Get.SaveLock.Unlock(saveLock);
						CatSerializationManager.Get.previousUUID = null;

						// Raises the local save number to at least the cloud number before saving
						// again. For example, local 10 and cloud 14 gives 14, so the upload that
						// follows is not numbered below the cloud copy.
						CatSerializationManager.Get.LastSaveNumber = Math.Max(CatSerializationManager.Get.LastSaveNumber, cloudSaveNumber);
						KoSingletonManager<AnalyticsManager>.Get.FacebookSaveContext("player_chose_local", CatSerializationManager.Get.LastSaveNumber.ToString());
						CatSerializationManager.Get.SaveLocalAndCloud();

					} else {
						Debug.Log("Player chose to use cloud");
						// don't allow re-save analytics parameter
						KoSingletonManager<AnalyticsManager>.Get.FacebookSaveContext("player_chose_cloud", null);

						// this completely resets the game data
						CatSerializationManager.Get.Reset(true, false);
						RestartGame(false);
					}
				} else {
					KoLogger.Log("No conflict detected");
					PlayerInfo.Get.SetPause(false, GetType().Name);
					CatSerializationManager.Get.SaveLock.Unlock(saveLock);
					CatSerializationManager.Get.previousUUID = null;
				}

			} else {
				KoLogger.Log("No cloud save found");
				PlayerInfo.Get.SetPause(false, GetType().Name);
				CatSerializationManager.Get.SaveLock.Unlock(saveLock);
				CatSerializationManager.Get.previousUUID = null;
			}
		}

		private IEnumerator DelayConstructBuffsAndAbilities()
		{
			WaitForEndOfFrame endOfFrame = new WaitForEndOfFrame();
			// Buffs and abilities are rebuilt only after MainGame reports at least one cat slot
			// updater, checked once per end of frame.
			while(mMainGame.CatSlotUpdaterCount <= 0)
			{
				yield return endOfFrame;
			}
			CatInventoryManager.Get.ReconstructBuffsAndAbilities();
		}

		public void RestartGame(bool clearSave)
		{
			StartCoroutine(AsyncRestartGame(clearSave));
		}

		protected IEnumerator AsyncRestartGame(bool clearSave)
		{
			// A failed lock is only logged, and the restart continues anyway.
			if(!CatSerializationManager.Get.SaveLock.Lock(new KoNamedLock("RestartingGame")))
			{
				KoLogger.LogError("[MainGameBehaviour] AsyncRestartGame: Unable to lock CatSerializationManager");
			}

			if(clearSave)
			{
				CatSerializationManager.Get.ResetData();
			}

			// Reloads the Cobble scene and polls each end of frame until the async operation
			// reports done.
			AsyncOperation operation = KoSceneTools.LoadSceneAsync("Cobble");

			while(!operation.isDone)
			{
				yield return new WaitForEndOfFrame();
			}
			operation.allowSceneActivation = true;
		}



		protected void OnBossFightStarted(EventParamsInfo epi)
		{
			StartCoroutine(BossFightTutorial());
		}

		protected IEnumerator BossFightTutorial()
		{
			WaitForFixedUpdate wait = new WaitForFixedUpdate();
			// After a half-second pause, the coroutine waits until fewer than 25 seconds of boss
			// time remain and records the crit count. It then waits down to the
			// bossCriticalTutorialSeconds mark and records the count again.
			yield return new WaitForSeconds(0.5f);
			while(mMainGame.BossTimeRemaining >= 25)
			{
				yield return wait;
			}

			int criticalsBefore = (int)KoStatManager.Get.GetStat("game", "CRITS_PERFORMED", 0);
			while(mMainGame.BossTimeRemaining > StaticVariables.Get.GetFloat("bossCriticalTutorialSeconds"))
			{
				yield return wait;
			}
			int criticalsAfter = (int)KoStatManager.Get.GetStat("game", "CRITS_PERFORMED", 0);
			KoLogger.Log(string.Format("Before: {0}, After: {1}", criticalsBefore, criticalsAfter));
			// Shows the crit tutorial dialogue only when no crit happened between the two
			// checkpoints. For example, with a 10-second mark, a count of 3 at 25 seconds that is
			// still 3 at 10 seconds triggers it.
			if(criticalsBefore == criticalsAfter)
			{
				CatDialogueManager.Get.TriggerDialogue("dialogue_boss_crit_001");
			}
		}

		protected void OnApplicationFocus(bool isInFocus)
		{
			mHasFocus = isInFocus;
			mMainGame.OnFocus(mHasFocus);
		}

		public void CheckGameVersion()
		{
			bool invalidSave = false;

			// Any save not written by exactly this fixed game version counts as out of date; a
			// first run never shows the popup.
			invalidSave = CatSerializationManager.Get.LoadedGameVersion != new Quavarel.Version("2.17.0");

			if(invalidSave && !CatSerializationManager.Get.IsFirstRun)
			{
				string highestVersion = null;
				bool isSameVersion = false;
				if(KoSingletonManager<Quavarel.Utils.KoPlayFabManager>.Exists && CatPlayFabManager.Get.userData.TryGetValue("HighestVersion", out highestVersion))
				{
					Quavarel.Version version = new Quavarel.Version(highestVersion);
					// The popup appears only when this build is newer than the highest version
					// whose change log was recorded as seen. With no PlayFab or no record, this
					// counts as the same version.
					isSameVersion = BuildConstants.buildVersion <= version;
				}
				else
				{
					isSameVersion = true;
				}

				if(!isSameVersion)
				{
					// The popup receives the last entry of the Versions list, so that list must
					// hold at least one entry.
					List<VersionData> versions = KoAssetLoader.LoadJSONList<VersionData>("StaticData/Versions");
					IUIPrototype proto = GlobalUI.Get.FullscreenUI.GetPrototype("ui_popup_version");
					GlobalUI.Get.FullscreenUI.Spawn(proto, versions[versions.Count - 1]);
				}
			}
		}

		// OnReset still needs to be called because the game still uses the event to switch modes
		public void OnReset(EventParamsInfo epi)
		{			
			IsInitialized = false;
			// Brings back a short start-up delay: with 5, MainGame.Update is skipped for 4 frames
			// and runs again on the 5th.
			mDoNothingForFirstFewFramesCounter = 5;
		}

		/// <summary>
		/// Static teardown of the live instance, if any: drops its event listeners, marks it
		/// uninitialised, restarts the 5-frame delay, then dumps the PlayerInfo singleton.
		/// </summary>
		public static void Dump()
		{
			if(KoSingletonManager<MainGameBehaviour>.GetAsIs != null)
			{
				KoEvents.RemoveListener(KoSingletonManager<MainGameBehaviour>.GetAsIs);
				KoSingletonManager<MainGameBehaviour>.GetAsIs.IsInitialized = false;
				KoSingletonManager<MainGameBehaviour>.GetAsIs.mDoNothingForFirstFewFramesCounter = 5;
			}
			KoSingletonManager<PlayerInfo>.Dump();
		}

			
		// Update is called once per frame
		private void Update()
		{
			// Tweens and cat clicks are updated every frame, even while the start-up delay holds
			// back MainGame.
			GOTweaker.GlobalUpdate(Time.deltaTime);

			UpdateCatClickDetection();

			// Decrement and check happen in the same frame, so the frame that reaches 0 already
			// runs MainGame.Update.
			if(mDoNothingForFirstFewFramesCounter > 0)
			{
				mDoNothingForFirstFewFramesCounter--;
			}
			if(mDoNothingForFirstFewFramesCounter == 0)
			{
				mMainGame.Update(Time.deltaTime, KoTimeManager.Now, CritInput());
			}
		}//END Update()

		/// <summary>
		/// Maps keys 1 to 9 to 0 to 8 and key 0 to 9, on either the top row or the keypad, and
		/// returns -1 when no digit was pressed this frame. Control adds 20 and Shift adds 10;
		/// Control is checked first, so Ctrl+Shift+3 gives 22 and Shift+3 gives 12. A modifier
		/// alone still returns -1.
		/// </summary>
		private int CritInput()
		{
			int critInput = -1;
			if(Input.GetKeyDown(KeyCode.Alpha1) || Input.GetKeyDown(KeyCode.Keypad1))
				critInput = 0;
			else if(Input.GetKeyDown(KeyCode.Alpha2) || Input.GetKeyDown(KeyCode.Keypad2))
				critInput = 1;
			else if(Input.GetKeyDown(KeyCode.Alpha3) || Input.GetKeyDown(KeyCode.Keypad3))
				critInput = 2;
			else if(Input.GetKeyDown(KeyCode.Alpha4) || Input.GetKeyDown(KeyCode.Keypad4))
				critInput = 3;
			else if(Input.GetKeyDown(KeyCode.Alpha5) || Input.GetKeyDown(KeyCode.Keypad5))
				critInput = 4;
			else if(Input.GetKeyDown(KeyCode.Alpha6) || Input.GetKeyDown(KeyCode.Keypad6))
				critInput = 5;
			else if(Input.GetKeyDown(KeyCode.Alpha7) || Input.GetKeyDown(KeyCode.Keypad7))
				critInput = 6;
			else if(Input.GetKeyDown(KeyCode.Alpha8) || Input.GetKeyDown(KeyCode.Keypad8))
				critInput = 7;
			else if(Input.GetKeyDown(KeyCode.Alpha9) || Input.GetKeyDown(KeyCode.Keypad9))
				critInput = 8;
			else if(Input.GetKeyDown(KeyCode.Alpha0) || Input.GetKeyDown(KeyCode.Keypad0))
				critInput = 9;
			if(Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
			{
				if(critInput >= 0)
				{
					critInput += 20;
					return critInput;
				}
			}
			if(Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
			{
				if(critInput >= 0)
				{
					critInput += 10;
					return critInput;
				}
			}
			return critInput;
		}

		private void OnApplicationQuit ()
		{
			if (mMainGame != null)
			{
				// The seconds until the next slot are read before MainGame.OnApplicationQuit runs,
				// and a notification is posted only if that wait is positive.
				double seconds = mMainGame.CalcSecondsUntilNextSlotAvailable ();
				mMainGame.OnApplicationQuit (KoTimeManager.Now);
				if (seconds > 0)
				{
					PostNotification (seconds);
				}
			}
		}

		private void OnTimeUpdated(EventParamsInfo epi)
		{
			if (KoNotificationAPI.AreNotificationsSupported && KoNotificationAPI.IsReadyForNotifications)
			{
				// Clears every scheduled local notification before posting a fresh one, so at most
				// the one from this call stays pending after a time update.
				KoNotificationAPI.ClearLocalNotifications ();
				double seconds = mMainGame.CalcSecondsUntilNextSlotAvailable ();
				if (seconds > 0)
				{
					PostNotification (seconds);
				}
			}
		}

		private void OnApplicationPause(bool isPaused)
		{
			Debug.Log ("OnApplicationPause("+isPaused+") at time "+DateTime.Now+" v"+BuildConstants.BUILD_VERSION_FULL);
		}

		private void PostNotification (double seconds)
		{
			if (KoNotificationAPI.AreNotificationsSupported && KoNotificationAPI.IsReadyForNotifications)
			{
				// Waits below 300 seconds are raised to 300; for example, 120 becomes a
				// five-minute notification. The cast to int drops any fractional second.
				seconds = Math.Max (seconds, 300);	// Minimum value for timing.
				TimeSpan timeTilExpiry = new System.TimeSpan(0, 0, (int)seconds);
				string message = "Your next cat slot is available for purchase.";

				KoNotificationAPI.ScheduleLocalNotification (message, timeTilExpiry);
			}
		}

		protected override void OnDestroy()
		{
			// Listeners are removed before MainGame is torn down, so no registered event reaches
			// this object after destruction.
			KoEvents.RemoveListener(this);

			if(mMainGame != null)
			{
				mMainGame.OnDestroy();
			}

			mMainGame = null;

			globalUI = null;
			mDebugActorsGO = null;

			base.OnDestroy();
		}//END OnDestroy()

		////////////////
		/// EVENT HANDLERS
		////////////////
		private static GameObject FindGOAtClick (Vector3 screenClickPos)
		{
			GameObject foundObj = null;
			// Returns null when the UI covers the arena. Otherwise it raycasts with a zero
			// direction at the click's world point, which returns every collider under that point.
			if (!GlobalUI.Get.CalcIsArenaObstructed ())
			{
				RaycastHit2D[] raycastResults;

				Vector3 clickPos = Camera.main.ScreenToWorldPoint (screenClickPos);
				raycastResults = Physics2D.RaycastAll (clickPos, Vector2.zero);
				Vector2 clickPosXY = new Vector2 (screenClickPos.x, screenClickPos.y);

				if (raycastResults.Length > 0)
				{
					float closestDist = float.MaxValue;
					for (int i = 0; i < raycastResults.Length; ++i)
					{
						RaycastHit2D result = raycastResults [i];
						// Only BoxCollider2D hits count. Among them, the one whose centre (its
						// offset moved into world space) lies nearest the click in screen pixels
						// wins: for example, overlapping boxes whose centres are 30 px and 12 px
						// away yield the 12 px one.
						if (result.collider is BoxCollider2D)
						{
							BoxCollider2D collider = result.collider as BoxCollider2D;
							Vector3 colliderWorldPos = collider.transform.TransformPoint (new Vector3 (collider.offset.x, collider.offset.y, 0));

							Vector2 clickToScreenPos = Camera.main.WorldToScreenPoint (colliderWorldPos);

							float dist = (clickToScreenPos - clickPosXY).magnitude;

							if (dist < closestDist)
							{
								closestDist = dist;
								foundObj = collider.transform.gameObject;
							}	
								
						}
					}
				}
			}
			return foundObj;
		}

		private static CatController FindCatAtClick (Vector3 screenClickPos)
		{
			CatController foundCat = null;

			// The search uses the current mouse position.
			GameObject foundGo = FindGOAtClick (Input.mousePosition);
			if (foundGo != null)
			{
				foundCat = foundGo.GetComponent<CatController> ();
			}

			return foundCat;
		}

		private void UpdateCatClickDetection()
		{
			// The held-button branch runs before the press branch, so on a press frame the
			// previously tracked cat, if any, gets a drag or down call before the new hit is
			// resolved.
			if(Input.GetMouseButton(0))
			{
				if(mLastClickHitACat != null)
				{
					if(mLastClickHitACat.CatHasBeenClicked)
						mLastClickHitACat.HandleOnMouseDrag();
					else
						mLastClickHitACat.HandleOnMouseDown();	// not sure how this happens but an assumption can be made
				}
			}

			if(Input.GetMouseButtonDown(0))
			{
				CatController foundCat = FindCatAtClick(Input.mousePosition);
				if(foundCat != null)
				{
					foundCat.PerformTapAction();
					foundCat.PerformSelect();
				// we needn't worry about having the last cat still on screen already as
				// the last cat should have unclicked itself by now
					if(foundCat != mLastClickHitACat && mLastClickHitACat != null)
					{
						mLastClickHitACat.HandleOnMouseUp();	// this will most likely call the event anyway...
					}
					mLastClickHitACat = foundCat;
					if(mLastClickHitACat.CatHasBeenClicked)
						mLastClickHitACat.HandleOnMouseDrag();
					else
						mLastClickHitACat.HandleOnMouseDown();
				}
				else
				{
					// A press that lands on no cat drops tracking without sending HandleOnMouseUp
					// to the previously tracked cat.
					mLastClickHitACat = null;
				}
			}
			else if(Input.GetMouseButtonUp(0))
			{
				if(mLastClickHitACat != null)
				{
					mLastClickHitACat.HandleOnMouseUp();
					mLastClickHitACat = null;
				}
			}
		}//END UpdateCatClickDetection()

		private void DeselectAllCats()
		{
			// for some really weird reason HandleOnMouseUp is being called twice
			// on the same cat with CatSelected GAME OBJECTS that had already
			// finished up and were inside the tray. so if they were a second
			// cat that finished before the first cat i got called twice
			CatController[] cats = FindObjectsOfType<CatController>();
			for(int i = 0; i < cats.Length; ++i)
			{
				cats[i].CatSelected = false;
			}
		}
			
		public void OnBackgroundClicked()
		{
			// The active ticker is cleared only when no cat press is being tracked; the
			// BACKGROUND_CLICKED event is sent in both cases.
			if(mLastClickHitACat == null)
				mMainGame.SelectTickerAsActive(null);

			KoEvents.DispatchEvent(BACKGROUND_CLICKED);
		}

		public void OnPanelOpen(EventParamsInfo epi)
		{
			// Parameter 0 is the class name of the panel that opened.
			string panelClassName = epi.GetParameter<string>(0);
			if(panelClassName == "ui_panel_location_hud")
			{
				mMainPanelVisible = true;
			}
			else
			{
				mMainPanelVisible = false;
			}
		}

		/////////////////
		/// DEBUG METHODS
		/////////////////
		private string ToggleCats()
		{
			if(mDebugActorsGO == null)
			{
				// The Actors object is looked up once and cached. If it cannot be found, the
				// method returns null and changes nothing.
				mDebugActorsGO = GameObject.Find("Actors");
				if(mDebugActorsGO == null)
					return null;
			}
			
			bool shouldActivateCats = !mDebugActorsGO.activeSelf;

			mDebugActorsGO.SetActive(shouldActivateCats);
			
			// The returned text is the label for the next press: after the cats are switched on,
			// it reads "CATS OFF!".
			return shouldActivateCats ? "CATS OFF!" : "CATS ON!";
		}

		private void ToggleAllCats(EventParamsInfo epi)
		{
			ToggleCats();
		}

		/////////////////
		/// FOR DEBUG STUFF
		/////////////////
		public void AddError(string errorStr)
		{
			// Each message is kept once; a repeat of an existing message is ignored, so OnGUI
			// shows no duplicates.
			if(mErrorList == null)
			{
				mErrorList = new List<string>();
				mErrorList.Add(errorStr);
			}
			else if(!mErrorList.Contains(errorStr))
			{
				mErrorList.Add(errorStr);
			}
		}

		public void AddButton(string buttonStr, System.Action buttonAction)
		{
			mButtons[buttonStr] = buttonAction;
		}

		
		private void OnGUI()
		{
			float startY = 0;
			// Rows are one twenty-sixth of the screen height, so a 1040 px screen gives 40 px rows
			// and 24 px error text.
			float yInc = Screen.height / 26f;

			Rect rect;

			if(mErrorList != null)
			{
				GUIStyle redErrorStyle = new GUIStyle(GUI.skin.label);
				redErrorStyle.fontSize = (int)(yInc * .6f);
				redErrorStyle.normal.textColor = Color.black;

				// Each error is drawn twice: first in black shifted one pixel down, then in red
				// shifted one pixel right, which gives the red text a dark edge.
				rect = new Rect(0,1,Screen.width,yInc);
				for(int i=0;i<mErrorList.Count;++i)
				{
					GUI.Label(rect, mErrorList[i], redErrorStyle);
					rect.y+=yInc;
				}

				redErrorStyle.normal.textColor = Color.red;
				rect = new Rect(1,0,Screen.width,yInc);
				for(int i=0;i<mErrorList.Count;++i)
				{
					GUI.Label(rect, mErrorList[i], redErrorStyle);
					rect.y+=yInc;
					// Only the second pass advances startY, so the debug buttons start right below
					// the last error row.
					startY+=yInc;
				}
			}

			if(mButtons.Count > 0)
			{
				rect = new Rect(0,startY,Screen.width,yInc);

				foreach(KeyValuePair<string,System.Action> pairs in mButtons)
				{
					string buttonStr = pairs.Key;
					System.Action buttonAction = pairs.Value;

					// Buttons with an empty label are not drawn and take up no row.
					if(!string.IsNullOrEmpty(buttonStr))
					{
						if(GUI.Button (rect, buttonStr))
						{
							buttonAction();
						}

						rect.y+=yInc;
						startY+=yInc;
					}
				}				
			}
		}
	}
}
