/*
 * Drives the quest tab: it builds one entry per visible quest, groups them by category, shows the
 * selected quest's details, rewards and milestones, and starts a quest, asking first to forfeit
 * any running one. Opening or re-opening the popup runs SlowLoadComponents, which sorts the
 * quests, reuses or creates their entries, then picks a quest to show through SelectCategory and
 * SelectQuest. Refresh redraws the detail panel from CurrentData and is also called on
 * "questEnded". BuildRewards fills the parallel milestones and rewards lists, which RefreshRewards
 * then styles and ClearRewards empties.
 */
using Quavarel;
using Quavarel.Managers;
using Quavarel.UI;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using Quavarel.Extensions;
using Catastrophe;
using Catastrophe.Serialized;
using Catastrophe.Privetor;

public class TabQuests : UIPopupBase, IEventListener
{
	[SerializeField]
	protected Transform eventEntryContainer = null;
	[SerializeField]
	protected GameObject noEventRoot = null;
	[SerializeField]
	protected GameObject catPost = null;
	[SerializeField]
	protected GameObject questInfo = null;
	[SerializeField]
	protected GameObject questScroll = null;
	[SerializeField]
	protected GameObject categoryScroll = null;
	[SerializeField]
	protected Text categoryBackText = null;
	[SerializeField]
	protected Image categoryBackBG = null;
	[SerializeField]
	protected Text startButtonText = null;
	[SerializeField]
	protected Button startButton = null;
	[SerializeField]
	protected Sprite greenButtonSprite = null;
	[SerializeField]
	protected Sprite redButtonSprite = null;

	[Header("Prefabs")]
	[SerializeField]
	protected GameObject eventEntryPrefab = null;
	[SerializeField]
	protected GameObject campaignEntryPrefab = null;
	[SerializeField]
	protected GameObject challengeEntryPrefab = null;

	[Header("Rewards")]
	[SerializeField]
	private GameObject rewardContainer = null;
	[SerializeField]
	private GameObject rewardPanel = null;
	[SerializeField]
	private KoLocalizableText rewardButtonText = null;
	[SerializeField]
	private GameObject infoPanel = null;
	
	[Header("QuestInfo")]
	[SerializeField]
	private Text title = null;
	[SerializeField]
	private GameObject stats = null;
	[SerializeField]
	private Text dpsWarning = null;
	[SerializeField]
	private Image dpsCatHead = null;
	[SerializeField]
	private Image dpsGradient = null;
	[SerializeField]
	private Color dpsLow;
	[SerializeField]
	private Color dpsOK;
	[SerializeField]
	private Color dpsLowSprite;
	[SerializeField]
	private Color dpsOKSprite;
	[SerializeField]
	private QuestRoundInfo[] rounds;
	[SerializeField]
	private Image backgrounds = null;
	[SerializeField]
	private Image catImage = null;
	[SerializeField]
	private Image catImage2 = null;
	[SerializeField]
	private Image bossImage = null;
	[SerializeField]
	private Text description = null;

	[Header("challengeButton")]
	[SerializeField]
	private GameObject lockedObject = null;
	[SerializeField]
	private Button challengeButton = null;
	[SerializeField]
	private Image challengeButtonIcon = null;

	[Header("StateObjects")]
	[SerializeField]
	private GameObject spacer = null;
	[SerializeField]
	private GameObject verticleSpacer = null;
	[SerializeField]
	private GameObject tip = null;
	[SerializeField]
	private GameObject banner = null;
	[SerializeField]
	private GameObject topBar = null;
	[SerializeField]
	private GameObject rewardSpacer = null;
	[SerializeField]
	private GameObject rules = null;
	[SerializeField]
	private GameObject[] rulesEntries;
	[SerializeField]
	private Text[] rulesText;
	[SerializeField]
	private Text rewardTitle = null;
	
	[SerializeField]
	[Space]
	private GameObject nextRoundRewardRoot = null;
	[SerializeField]
	private Text nextRoundRewardLabel = null;
	[SerializeField]
	private GameObject nextRoundRewardContainer = null;

	private GameObject nextRoundRewardObject;

	[SerializeField]
	[Space]
	private GameObject nextRewardRoot = null;
	[SerializeField]
	private Text nextRewardLabel = null;
	[SerializeField]
	private GameObject nextRewardContainer = null;
	
	private GameObject nextRewardObject;

	[SerializeField]
	private GameObject completionReward = null;
	[SerializeField]
	private GameObject completionRewardContainer = null;
	[SerializeField]
	private Text completionRewardText = null;
	[SerializeField]
	private Text completionRewardItemText = null;

	/// <summary>
	/// Category requested by the caller through args[0]; it keeps its old value when a later call
	/// passes no quest type.
	/// </summary>
	protected QuestData.QuestType?  questTypeToShowcase = null;
	private BackgroundSwitcher switcher;
	protected List<QuestRewardEntry> rewards = new List<QuestRewardEntry>();
	protected List<QuestRewardPopup.Milestone> milestones = new List<QuestRewardPopup.Milestone>();
	protected List<EventEntry> eventEntries = new List<EventEntry>();
	/// <summary>
	/// True while the rewards panel replaces the info panel; it hides the start button and picks
	/// the reward button's label.
	/// </summary>
	private bool inRewards;
	/// <summary>
	/// Tracks the start button's current sprite, so Refresh assigns a sprite only when it changes
	/// between green (nothing running) and red (a quest running).
	/// </summary>
	private bool mButtonIsGreen = true;
	/// <summary>
	/// Set by BuildRewards and read by RefreshRewards, so the rewards list must be built before it
	/// is styled.
	/// </summary>
	private QuestInstance instance;

	public QuestData CurrentData
	{
		get;
		protected set;
	}
	
	private QuestData mQuestToShowcase;

	protected override void Awake()
	{
		HideCanvasGroup();
		
		base.Awake();
	}

	public override void OnInitialize( object[] args )
	{
		base.OnInitialize( args );

		// Only a QuestData.QuestType in the first slot counts; other arguments are ignored.
		if( args.Length > 0 && args[0] is QuestData.QuestType )
		{
			questTypeToShowcase = (QuestData.QuestType)args[0];
		}

		// The animations are cleared before OnReInitialize runs, which then does the loading and
		// the first Refresh.
		inAnimation  = null;
		outAnimation = null;

		OnReInitialize( args );
	}

	public override void OnReInitialize( object[] args )
	{
		base.OnReInitialize( args );

		if( args.Length > 0 && args[0] is QuestData.QuestType )
		{
			questTypeToShowcase = (QuestData.QuestType)args[0];
		}
		
		StartCoroutine(SlowLoadComponents());

		// Starting a quest sends the navigation menu to tab 0, and ending one redraws this tab;
		// OnSleep removes both listeners.
		KoEvents.RegisterEventListener( "questStarted", this, ( epi ) => Quavarel.Managers.KoSingletonManager<NavigationMenuManager>.Get.ChangeTabs( 0 ) );
		KoEvents.RegisterEventListener( "questEnded", this, ( epi ) => Refresh() );

		// The tab opens on the category list with the info panel shown, whatever view was left
		// open last time.
		ChangeQuestScrollState(false);
		infoPanel.SetActive( true );
		rewardPanel.SetActive( false );
		Refresh();
	}

	public override void OnSleep()
	{
		base.OnSleep();

		// Drops every listener registered for this object, so no quest event reaches the tab while
		// it sleeps.
		KoEvents.RemoveListener(this);
	}

	private IEnumerator SlowLoadComponents()
	{
		List<QuestData> sortedQuests = new List<QuestData>(Quavarel.Managers.KoSingletonManager<CatQuestManager>.Get.Quests);
		// First pass picks the quest to feature. The first visible quest of the requested type
		// wins; with no type requested, it is the visible quest the player is running, unless that
		// quest is a Tutorial.
		mQuestToShowcase = null;
		for( int i = 0; i < sortedQuests.Count; i++ )
		{
			QuestData eventData = sortedQuests[i];
			if( mQuestToShowcase == null && eventData.IsVisibleInQuestList() )
			{
				if( questTypeToShowcase != null )
				{
					if( eventData.eventType == questTypeToShowcase )
					{
						mQuestToShowcase = eventData;
					}
				}
				else
				{
					if( Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.currentQuestInstance &&
						Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.currentQuestInstance.Data == eventData &&
						eventData.eventType != QuestData.QuestType.Tutorial )
					{
						mQuestToShowcase = eventData;
					}
				}
			}
		}
		
		// Sorted after the feature is chosen, because QuestSort reads mQuestToShowcase to pull
		// that quest to the front.
		sortedQuests.Sort(QuestSort);

		int challengesAvailable = 0;

		// While true, entries are built without yielding. Once the featured quest is selected it
		// turns false, and every later entry then waits one frame.
		bool hurryToTheCurrent = true;
		bool hasAQuestBeenSelected = false;
		int questListIndex = 0;
		for (int i = 0; i < sortedQuests.Count; i++)
		{
			QuestData eventData = sortedQuests[i];
			if( eventData == null || !eventData.IsVisibleInQuestList() )
			{
				continue;
			}
			
			GameObject prefab = null;
			string entryName = "unset";
			switch (eventData.eventType)
			{
			case QuestData.QuestType.Challenge:
				prefab = challengeEntryPrefab;
				// Entry names join the prefab name and the quest id, so a reopened tab finds and
				// reuses the entry built before instead of creating a duplicate.
				entryName = "EventEntry" + challengeEntryPrefab.name + eventData.id;
				break;
			case QuestData.QuestType.Campaign:
			case QuestData.QuestType.Tutorial:
				prefab = campaignEntryPrefab;
				entryName = "EventEntry" + campaignEntryPrefab.name + eventData.id;
				break;
			case QuestData.QuestType.Event:
				prefab = eventEntryPrefab;
				entryName = "EventEntry" + eventEntryPrefab.name + eventData.id;
				break;
			}

			Transform trans = eventEntryContainer.Find(entryName);
			GameObject obj = (trans != null) ? trans.gameObject : null;

			if( obj == null )
			{
				obj = Instantiate( prefab );
				obj.transform.SetParent(eventEntryContainer, false);
				obj.name = entryName;
			}

			int prefabOffset = 1;
			// Placement uses the sorted index i, counting skipped quests, plus one. Sibling slot 0
			// stays ahead of every entry.
			int siblingIndex = i + prefabOffset;
			obj.transform.SetSiblingIndex(siblingIndex);

			EventEntry entry = obj.GetComponent<EventEntry>();
			entry.Initialize( eventData, this );

			// Removing before inserting keeps a reused entry from appearing twice and makes
			// eventEntries follow the sorted order of the visible quests.
			eventEntries.Remove(entry);
			eventEntries.Insert(questListIndex, entry);
			questListIndex++;

			if( eventData.eventType == QuestData.QuestType.Challenge )
			{
				// A challenge counts as available only when it is Open or InProgress, the same
				// test SelectCategory applies.
				bool available =
					eventData.GetState() == QuestData.State.InProgress ||
					eventData.GetState() == QuestData.State.Open;

				if( available )
				{
					challengesAvailable++;
				}
			}

			// This test does not depend on the current entry, so when the feature is valid it is
			// selected right after the first visible entry is built, one frame later.
			if (!hasAQuestBeenSelected && mQuestToShowcase != null && mQuestToShowcase.AreAllRequirementsMet() && mQuestToShowcase.IsVisibleInQuestList())
			{
				yield return null;
				SelectCategory((int)mQuestToShowcase.eventType);
				SelectQuest(mQuestToShowcase);
				hasAQuestBeenSelected = true;
				hurryToTheCurrent = false;
			}
			
			if (!hurryToTheCurrent)
			{
				yield return null;
			}
		}

		// With no open challenge, the challenge button is disabled, its icon is desaturated and
		// the lock overlay is shown.
		challengeButton.interactable = challengesAvailable > 0;
		Quavarel.UI.KoImageTools.SaturateSprite( challengeButtonIcon, challengesAvailable > 0 );

		lockedObject.SetActive( challengesAvailable <= 0 );

		// Fallback selection. It uses the feature when the loop never reached it. Otherwise, once
		// the core tutorial is done and no dialogue is running, it uses the last quest the player
		// played, and after that the feature, or a fixed quest looked up by id.
		if (!hasAQuestBeenSelected)
		{
			if (mQuestToShowcase != null && mQuestToShowcase.AreAllRequirementsMet() && mQuestToShowcase.IsVisibleInQuestList())
			{
				yield return null;
				SelectCategory((int)mQuestToShowcase.eventType);
				SelectQuest( mQuestToShowcase );
			}
			else if (CatDialogueManager.Get.IsCoreTutorialComplete && !CatDialogueManager.Get.IsDialogueRunning)
			{
				if (Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.lastQuestInstance &&
					Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.lastQuestInstance.Data.eventType != QuestData.QuestType.Tutorial &&
					Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.lastQuestInstance.Data.AreAllRequirementsMet() &&
					Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.lastQuestInstance.Data.IsVisibleInQuestList())
				{	
					yield return null;
					SelectCategory((int)Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.lastQuestInstance.Data.eventType);
					SelectQuest(Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.lastQuestInstance.Data);
				}
				else
				{
					yield return null;

					if (mQuestToShowcase != null)
					{
						if (mQuestToShowcase.IsVisibleInQuestList())
						{
							SelectCategory((int)mQuestToShowcase.eventType);
							SelectQuest(mQuestToShowcase);
						}
						else
						{
							// The feature has been chosen but is not visible, so the quest fetched
							// by this fixed id is shown in its place.
							mQuestToShowcase = Quavarel.Managers.KoSingletonManager<CatQuestManager>.Get.GetQuestData("quest_location_1_100");
							SelectCategory((int)mQuestToShowcase.eventType);
							SelectQuest(mQuestToShowcase);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Comparator that orders quests by startLocation with two shifts of 100000. The featured quest
	/// moves down by 100000, and a quest whose instance has reached its completion limit moves up
	/// by 100000. Example: the feature at location 5 sorts at -99995, and a finished quest at
	/// location 3 sorts at 100003.
	/// </summary>
	private int QuestSort( QuestData lhs, QuestData rhs )
	{
		int leftLocation = lhs.startLocation;
		int rightLocation = rhs.startLocation;

		if (lhs == mQuestToShowcase)
		{
			leftLocation -= 100000;
		}

		if (rhs == mQuestToShowcase)
		{
			rightLocation -= 100000;
		}

		if (Quavarel.Managers.KoSingletonManager<PlayerInfo>.Exists)
		{
			QuestInstance leftInstance = Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.GetQuestInstance(lhs);
			if (leftInstance != null)
			{
				// The limit is the first requirement that has a completionLimit. When no
				// requirement sets one the count stays 0, so any quest with an instance takes the
				// shift.
				int completionCount = 0;
				for (int i = 0; i < lhs.requirements.Count; ++i)
				{
					QuestData.Requirement item = lhs.requirements[i];
					if( item.completionLimit != null )
					{
						completionCount = (int)item.completionLimit;
						break;
					}
				}
				
				leftLocation += leftInstance.timesCompleted >= completionCount ? 100000 : 0;
			}

			QuestInstance rightInstance = Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.GetQuestInstance(rhs);
			if (rightInstance != null)
			{
				int completionCount = 0;
				for (int i = 0; i < rhs.requirements.Count; ++i)
				{
					QuestData.Requirement item = rhs.requirements[i];
					if( item.completionLimit != null )
					{
						completionCount = (int)item.completionLimit;
						break;
					}
				}
				
				rightLocation += rightInstance.timesCompleted >= completionCount ? 100000 : 0;
			}
		}

		// A negative result sorts lhs first, as List.Sort expects.
		return leftLocation - rightLocation;
	}

	public void Refresh()
	{
		Dictionary<string, string> stringReplacements = new Dictionary<string, string>();
		Dictionary<string, double> mathReplacements = new Dictionary<string, double>();
		HashSet<string> valueDescriptions = new HashSet<string>();

		// Each entry redraws first. The empty-list notice then shows only when no quest entry was
		// built.
		for (int i = 0; i < eventEntries.Count; ++i)
		{
			eventEntries[i].Refresh();
		}
		if (noEventRoot)
		{
			noEventRoot.SetActive(eventEntries.Count == 0);
		}
		
		// The switcher is looked up once and cached; without one, only the running quest and the
		// tutorial flag gate the button.
		if (switcher == null)
		{
			switcher = FindObjectOfType<BackgroundSwitcher>();
		}

		bool canPreform = false;
		if (switcher)
		{
			// The start button works when no quest is running or the selected quest is the running
			// one, no background switch is under way, and no tutorial quest is active.
			canPreform = (!Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.currentQuestInstance ||
				Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.currentQuestInstance.Data == CurrentData)
				&& !switcher.IsSwitching && !CatDialogueManager.IsInTutorialQuest;
		}
		else
		{
			canPreform = (Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.currentQuestInstance.Data == CurrentData) && !CatDialogueManager.IsInTutorialQuest;
		}

		startButton.gameObject.SetActive(!inRewards);
		startButton.interactable = canPreform;
		Image startButtonImage = startButton.gameObject.GetComponent<Image>();
		// Multiplying white by 0.5 halves every channel, alpha included, so a disabled button is
		// both darker and half transparent.
		startButtonImage.color = canPreform ? Color.white : Color.white * 0.5f;
		
		if (CurrentData != null)
		{
			// ConstructReplacements must fill timesCompleted, maxCompletionCount, neededDPS and
			// currentDPS, because the dictionary indexer below throws on a missing key.
			CurrentData.ConstructReplacements(ref stringReplacements, ref mathReplacements, ref valueDescriptions);

			completionReward.SetActive(false);

			if (Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.currentQuestInstance == null)
			{
				if (!mButtonIsGreen)
				{
					startButtonImage.sprite = greenButtonSprite;
					mButtonIsGreen = true;
				}
				startButtonText.text = Quavarel.Managers.KoSingletonManager<KoLocalizationManager>.Get.Translate("quest_play");
			}
			else
			{
				if (mButtonIsGreen)
				{
					startButtonImage.sprite = redButtonSprite;
					mButtonIsGreen = false;
				}

				if (Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.currentQuestInstance.Data != CurrentData)
				{
					startButtonText.text = CalcEventInProgressText();
				}
				else
				{
					startButtonText.text = Quavarel.Managers.KoSingletonManager<KoLocalizationManager>.Get.Translate("event_this_event_in_progress");
				}
			}

			title.text = Quavarel.Managers.KoSingletonManager<KoLocalizationManager>.Get.Translate(CurrentData.titleLocalizationID) ?? string.Empty;

			// Round labels start at the block of 10 that contains timesCompleted.
			// For example, 25 completions gives offset 20, so the first slot shows round 20. Counts
			// below 10 keep offset 0.
			int offset = 0;
			if (mathReplacements["timesCompleted"] >= 10)
			{
				offset = (int)(mathReplacements["timesCompleted"] / 10) * 10;
			}

			for (int i = 0; i < rounds.Length; ++i)
			{
				// Each slot gets its round number, whether that round is already completed,
				// whether it is the current round, and whether it is within the max completion
				// count.
				rounds[i].Initialize(i + offset, i + offset < mathReplacements["timesCompleted"], i + offset == mathReplacements["timesCompleted"], i + offset < mathReplacements["maxCompletionCount"]);
			}

			// True when current DPS is above the needed DPS. In that case the stats button is
			// hidden, the OK colours are used and the dpsOkLocKey text is shown.
			bool isNeededDamageUnder = mathReplacements["neededDPS"] < mathReplacements["currentDPS"];
			if(stats)
			{
				stats.SetActive( !isNeededDamageUnder );
			}
			dpsGradient.color = (isNeededDamageUnder ? dpsOK : dpsLow);
			dpsCatHead.color = (isNeededDamageUnder ? dpsOKSprite : dpsLowSprite);
			
			string locKey = isNeededDamageUnder ? CurrentData.dpsOkLocKey : CurrentData.dpsLowLocKey;
			dpsWarning.text = Quavarel.Managers.KoSingletonManager<KoLocalizationManager>.Get.Translate(locKey, stringReplacements, mathReplacements, valueDescriptions);

			// Rewards
			QuestInstance instance = Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.GetQuestInstance( CurrentData );
			
			List<QuestData.QuestRewardInfo> nextCompletionRewards = instance.GetRewards();
			LocationData.LocationReward nextReward = new LocationData.LocationReward();
			bool foundEntry = false;
			// Finds the reward for the next round. Only round 0 or round timesCompleted + 1
			// matches. The first matching round block wins, and inside it the last includable
			// reward is the one kept.
			CurrentData.worldOverride.locationOverrides.ForEach((location, roundList) =>
			{
				roundList.ForEach((round, data) =>
				{
					if (round == 0 || round == instance.timesCompleted + 1)
					{
						if (!foundEntry)
						{
							for (int i = 0; i < data.rewards.Count; ++i)
							{
								bool shouldInclude = false;
								switch (data.rewards[i].Repeatability)
								{
								case LocationData.LocationReward.RepeatType.Repeatable:
								case LocationData.LocationReward.RepeatType.OneTimePerPlaythrough:
									shouldInclude = true;
									break;
								case LocationData.LocationReward.RepeatType.OneTimePerQuest:
									// A one-time-per-quest reward is offered if it was never
									// claimed, or if it was claimed during this playthrough.
									shouldInclude = !instance.claimedLocationRewards.Contains(data.rewards[i].ID) || instance.claimedLocationRewardsThisPlaythrough.Contains(data.rewards[i].ID);
									break;
								}

								if (shouldInclude)
								{
									nextReward = data.rewards[i];
									foundEntry = true;
								}
							}
						}
					}
				});
			});

			// The previous previews are destroyed before new ones are built, so each container
			// holds at most one preview.
			if (nextRoundRewardObject != null)
			{
				Destroy(nextRoundRewardObject);
				nextRoundRewardObject = null;
			}
			
			if (description)
			{
				description.text = Quavarel.Managers.KoSingletonManager<KoLocalizationManager>.Get.Translate(CurrentData.fullDescriptionID);
			}

			if ( backgrounds )
			{
				backgrounds.sprite = Resources.Load<Sprite>( CurrentData.fullBackgroundSprite );
			}

			if (nextRewardObject != null)
			{
				Destroy(nextRewardObject);
				nextRewardObject = null;
			}
			
			if (foundEntry)
			{
				nextRewardRoot.SetActive(true);
				// Preview prefabs load from Resources under the reward type's prefab path with
				// "Preview" appended.
				GameObject proto = Resources.Load<GameObject>(QuestRewardPopup.PrefabForRewardType(StringTools.ParseEnum<RewardCategory>(nextReward.Category)) + "Preview");
				GameObject obj = GameObject.Instantiate(proto);
				obj.transform.SetParent(nextRewardContainer.transform, false);
				QuestRewardEntry entry = obj.GetComponent<QuestRewardEntry>();
				entry.InitializeWithIAwardable(nextReward);
				nextRewardLabel.text = entry.labelValue;

				nextRewardObject = obj;
			}
			else
			{
				nextRewardRoot.SetActive(false);
			}

			// The next-round panel shows only the first reward the instance returns; any further
			// rewards are not displayed.
			if (nextCompletionRewards.Count > 0)
			{
				nextRoundRewardRoot.SetActive(true);
				GameObject proto = null;
				QuestData.QuestRewardInfo reward = nextCompletionRewards[0];

				proto = Resources.Load<GameObject>(QuestRewardPopup.PrefabForRewardType(StringTools.ParseEnum<RewardCategory>(reward.reward.Category)) + "Preview");
				GameObject obj = GameObject.Instantiate(proto);
				obj.transform.SetParent(nextRoundRewardContainer.transform, false);
				QuestRewardEntry entry = obj.GetComponent<QuestRewardEntry>();
				entry.InitializeWithIAwardable(nextCompletionRewards[0].reward);
				nextRoundRewardLabel.text = entry.labelValue;

				nextRoundRewardObject = obj;
			}
			else
			{
				nextRoundRewardRoot.SetActive(false);
			}
			
			if (rewardButtonText)
			{
				rewardButtonText.LocalizationID = inRewards ? "ui_rewards_quest" : "ui_rewards_all";
			}

			// Layout is switched last, after all the data fields are filled.
			SetConfigState( CurrentData.eventType );
		}
	}

	public void SetConfigState( QuestData.QuestType type )
	{
		if( catImage )
		{
			// Cat portraits are hidden for challenges and whenever their sprite id is empty. The
			// boss portrait is also hidden for events, and the spacer follows it.
			bool showCat = !string.IsNullOrEmpty( CurrentData.catSpriteId ) && type != QuestData.QuestType.Challenge;
			catImage.gameObject.SetActive( showCat );

			if( showCat )
			{
				catImage.sprite = KoAssetLoader.LoadSpriteFromAtlas( CurrentData.catAtlasId, CurrentData.catSpriteId );
			}
		}

		if( catImage2 )
		{
			bool showCat2 = !string.IsNullOrEmpty( CurrentData.cat2SpriteId ) && type != QuestData.QuestType.Challenge;
			catImage2.gameObject.SetActive( showCat2 );
			
			if( showCat2 )
			{
				catImage2.sprite = KoAssetLoader.LoadSpriteFromAtlas( CurrentData.cat2AtlasId, CurrentData.cat2SpriteId );
			}
		}

		if( bossImage )
		{
			bool showBoss = !string.IsNullOrEmpty( CurrentData.bossSpriteId ) && type != QuestData.QuestType.Challenge && type != QuestData.QuestType.Event;
			bossImage.gameObject.SetActive( showBoss );
			spacer.SetActive( showBoss );

			if( showBoss )
			{
				bossImage.sprite = KoAssetLoader.LoadSpriteFromAtlas( CurrentData.bossAtlasId, CurrentData.bossSpriteId );
			}
		}		
		
		// Campaign and Tutorial share the vertical spacer. Only events show the tip and the reward
		// spacer, and only challenges show the rules and the top bar instead of the banner.
		verticleSpacer.SetActive(type == QuestData.QuestType.Campaign || type == QuestData.QuestType.Tutorial);
		rewardSpacer.SetActive(type == QuestData.QuestType.Event);
		tip.SetActive(type == QuestData.QuestType.Event);
		rules.SetActive(type == QuestData.QuestType.Challenge);
		banner.SetActive(type != QuestData.QuestType.Challenge);
		topBar.SetActive(type == QuestData.QuestType.Challenge);
		if (type == QuestData.QuestType.Challenge)
		{
			Dictionary<string, string> stringReplacements = new Dictionary<string, string>();
			Dictionary<string, double> mathReplacements = new Dictionary<string, double>();
			HashSet<string> valueDescriptions = new HashSet<string>();

			CurrentData.ConstructReplacements(ref stringReplacements, ref mathReplacements, ref valueDescriptions);

			string str = CatLocalizationManager.Get.Translate(CurrentData.rulesID, stringReplacements, mathReplacements, valueDescriptions);
			// Each line of the translated rules fills one slot. Example: two lines and four slots
			// shows slots 0 and 1 and hides 2 and 3. Lines beyond the slot count are not shown.
			string[] parts = str.Split('\n');

			for (int i = 0; i < rulesEntries.Length; ++i)
			{
				bool res = parts.Length > i;
				rulesEntries[i].SetActive(res);
				if (res)
				{
					rulesText[i].text = parts[i];
				}
			}
		}
		title.alignment =  type == QuestData.QuestType.Challenge ? TextAnchor.MiddleLeft : TextAnchor.MiddleCenter;
		
		// The key is built from the lowercase type name, so a Challenge quest reads
		// "challenge_complete_reward".
		rewardTitle.text = Quavarel.Managers.KoSingletonManager<KoLocalizationManager>.Get.Translate(type.ToString().ToLower() + "_complete_reward");
	}
	
	private string CalcEventInProgressText()
	{
		string inProgressText = string.Empty;

		// Tutorial has no key of its own, so it falls to the default branch, which logs an error
		// and uses the generic text.
		switch (Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.currentQuestInstance.Data.eventType)
		{
		case QuestData.QuestType.Campaign:
			inProgressText = Quavarel.Managers.KoSingletonManager<KoLocalizationManager>.Get.Translate("event_campaign_in_progress");
			break;
		case QuestData.QuestType.Event:
			inProgressText = Quavarel.Managers.KoSingletonManager<KoLocalizationManager>.Get.Translate("event_event_in_progress");
			break;
		case QuestData.QuestType.Challenge:
			inProgressText = Quavarel.Managers.KoSingletonManager<KoLocalizationManager>.Get.Translate("event_challenge_in_progress");
			break;
		default:
			Debug.LogError("unhandled case " + Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.currentQuestInstance.Data.eventType );
			inProgressText = Quavarel.Managers.KoSingletonManager<KoLocalizationManager>.Get.Translate("event_other_in_progress");
			break;
		}

		return inProgressText;
	}

	public void SelectQuest( QuestData data )
	{
		// ClearRewards resets inRewards to false before Refresh, so the refresh draws the info
		// view.
		CurrentData = data;
		ChangeQuestScrollState(true);
		ClearRewards();
		Refresh();

		// While a quest runs, only that quest can be started from here; otherwise the button works
		// while timesCompleted is below the completion limit.
		bool result = startButton.interactable;
		if( Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.currentQuestInstance )
		{
			result = Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.currentQuestInstance.Data == CurrentData;
		}
		else
		{
			result = Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.GetQuestInstance( CurrentData ).timesCompleted < CurrentData.FindCompletionLimit();
		}

		if( Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.currentQuestInstance &&
			Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.currentQuestInstance.Data == CurrentData )
		{
			// Because ClearRewards just set inRewards to false, this toggle always opens the
			// rewards panel for the running quest.
			OpenRewards();
		}

		// Event in progress string
		if( Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.currentQuestInstance &&
			Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.currentQuestInstance.Data != CurrentData &&
			CurrentData.GetState() == QuestData.State.Locked )
		{
			result = false;

			startButtonText.text = CalcEventInProgressText();
		}
		else if( !Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.currentQuestInstance &&
			CurrentData.GetState() == QuestData.State.Locked )
		{
			result = false;
			startButtonText.text = Quavarel.Managers.KoSingletonManager<KoLocalizationManager>.Get.Translate("event_status_locked");
		}

		// Repeats Refresh's button setup with the result worked out here, so these rules win over
		// Refresh's.
		startButton.gameObject.SetActive(!inRewards);
		startButton.interactable = result;
		Image startButtonImage = startButton.gameObject.GetComponent<Image>();
		startButtonImage.color = result ? Color.white : Color.white * 0.5f;
	}

	public void OpenStats()
	{
		Quavarel.UI.IUIPrototype proto = Quavarel.Managers.KoSingletonManager<GlobalUI>.Get.FullscreenUI.GetPrototype("ui_stat_popup");
		Quavarel.Managers.KoSingletonManager<GlobalUI>.Get.FullscreenUI.Spawn(proto, new object[0]);
	}

	public void ClickStart()
	{
		StartCoroutine(ForfeitStartQuest());
	}

	/// <summary>
	/// Coroutine behind the start button. When a quest is running it shows a yes/no popup and waits
	/// for an answer before acting.
	/// </summary>
	protected IEnumerator ForfeitStartQuest()
	{
		// Check if we have a quest running
		UITHandle<PopupSimpleYesNo> yesNoPopup = null;
		if( Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.currentQuestInstance != null )
		{
			string title = CatLocalizationManager.Get.Translate("ui_forfeit_title");
			string desc = CatLocalizationManager.Get.Translate("ui_forfeit_desc");

			Quavarel.UI.IUIPrototype popup_proto = Quavarel.Managers.KoSingletonManager<GlobalUI>.Get.FullscreenUI.GetPrototype( "ui_popup_simple_yesno" );
			yesNoPopup = Quavarel.Managers.KoSingletonManager<GlobalUI>.Get.FullscreenUI.SpawnEntityType<PopupSimpleYesNo>( popup_proto, new object[]{ title, desc } );
		}
		
		string endReason = "forfeited";

		if( yesNoPopup != null )
		{
			// Polls once per frame until the popup closes, then reads its first return value as
			// the player's choice.
			while (yesNoPopup.isAlive)
			{
				yield return null;
			}

			UIPopupBase popup = (yesNoPopup.entity as UIPopupBase);
			if (popup.GetReturnValue<bool>( 0 ))
			{
				// Only a yes answer passes "forfeited" with the selected quest and moves to tab 0
				// without animation; a no changes nothing.
				EventEntry.EventClickAction(CurrentData, endReason);
				Quavarel.Managers.KoSingletonManager<NavigationMenuManager>.Get.ChangeTabsWithoutAnim( 0 );
			}
		}
		else
		{
			EventEntry.EventClickAction(CurrentData, endReason);
			Quavarel.Managers.KoSingletonManager<NavigationMenuManager>.Get.ChangeTabsWithoutAnim( 0 );
		}
	}

	public void SelectCategory( int categoryIndex )
	{
		ChangeQuestScrollState(true);
		QuestData.QuestType qType = (QuestData.QuestType)categoryIndex;
		int visibleChallenges = 0;
		int desiredVisibleEntries = Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.debugAllQuestsUnlocked ? -1 : Quavarel.Managers.KoSingletonManager<Quavarel.Managers.StaticVariables>.Get.GetInt( "challengesToShow" );
		for( int i = 0; i < eventEntries.Count; ++i )
		{
			// Campaign also lists Tutorial entries; other categories list only their own type.
			bool visible = eventEntries[i].Event.eventType == qType || ( eventEntries[i].Event.eventType == QuestData.QuestType.Tutorial && qType == QuestData.QuestType.Campaign );

			if( eventEntries[i].Event.eventType == qType && qType == QuestData.QuestType.Challenge )
			{
				bool isChallengeAvailable = eventEntries[i].Event.GetState() == QuestData.State.Open || eventEntries[i].Event.GetState() == QuestData.State.InProgress;
				// Challenges show only while Open or InProgress, capped at the "challengesToShow"
				// static value; the debug unlock flag sets -1, which lifts the cap. Example: a cap
				// of 3 with 5 open challenges shows the first 3 in list order.
				visible = isChallengeAvailable && (desiredVisibleEntries > visibleChallenges || desiredVisibleEntries < 0 );

				if( visible )
				{
					visibleChallenges++;
				}
			}

			eventEntries[i].gameObject.SetActive( visible );
		}
		
		categoryBackText.text = Quavarel.Managers.KoSingletonManager<KoLocalizationManager>.Get.Translate("quest_category_" + qType.ToString().ToLower() );
		// The banner sprite name is the lowercase type followed by "_banner_small".
		categoryBackBG.sprite = KoAssetLoader.LoadSpriteFromAtlas("Art/UI Atlas/newUI/quest_banner_atlas_03", qType.ToString().ToLower() + "_banner_small");
	}

	public void ChangeQuestScrollState( bool state )
	{
		// True shows the quest list and false the category list. The cat post shows unless a quest
		// is selected in list view, and quest info shows only in that case.
		catPost.SetActive(!state || CurrentData == null);
		questInfo.SetActive(state && CurrentData != null);
		questScroll.SetActive(state);
		categoryScroll.SetActive(!state);
	}

	public void ClearCurrentQuest()
	{
		CurrentData = null;
	}
	
	public void OpenRewards()
	{
		// Toggles between the info and rewards panels; the rewards are restyled only when the
		// panel opens.
		inRewards = !inRewards;
		infoPanel.SetActive(!inRewards);
		rewardPanel.SetActive(inRewards);
		startButton.gameObject.SetActive(!inRewards);

		if (inRewards)
		{
			RefreshRewards();
		}
		
		completionReward.SetActive(inRewards);

		if (rewardButtonText)
		{
			rewardButtonText.LocalizationID = inRewards ? "ui_rewards_quest" : "ui_rewards_all";
		}
	}
	
	public void GoToStore()
	{
		Quavarel.Managers.KoSingletonManager<NavigationMenuManager>.Get.ForceChangeTabs( NavMenuDestination.Shop );
	}
	
	public void RefreshRewards()
	{
		// The list is built only when empty, so later calls restyle the existing entries without
		// rebuilding them.
		if (rewards.Count <= 0)
		{
			BuildRewards();
		}
		
		for (int i = 0; i < rewards.Count; ++i)
		{
			QuestRewardEntry entry = rewards[i];
			
			bool prevReached = true;
			if (i > 0)
			{
				// Milestones are in ascending location order, so an entry unlocks only after the
				// one before it has been awarded.
				QuestRewardPopup.Milestone prevMilestone = milestones[i - 1];
				prevReached = prevMilestone.reward.HasBeenAwardedAlready( instance );
			}
			
			bool reached = milestones[i].reward.HasBeenAwardedAlready( instance );
			
			// An unreached milestone counts as locked unless the previous one is reached and this
			// quest is the one the player is running.
			bool locked = (!prevReached || Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.currentQuestInstance == null ||
							Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.currentQuestInstance != instance) && !reached;
			if (entry.completedRoot)
			{
				entry.completedRoot.SetActive(reached);
			}

			if (entry.progress)
			{
				entry.progress.gameObject.SetActive( !reached && !locked && Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.currentQuestInstance != null &&
					Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.currentQuestInstance == instance );

				if (!reached && !locked)
				{
					// Progress is the player's location divided by the milestone location, with a
					// divisor of at least 1. Example: location 30 against milestone 120 gives
					// 0.25.
					entry.progress.value = Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.location / Mathf.Max( 1f, milestones[i].location );
				}
			}
			
			if (entry.roundWithoutSlider)
			{
				entry.roundWithoutSlider.gameObject.SetActive(reached || locked);
				entry.roundWithoutSlider.text = Quavarel.Managers.KoSingletonManager<KoLocalizationManager>.Get.Translate(reached ? "quest_reward_stage_unlocked" : "quest_reward_stage_locked", new Dictionary<string, string>() { { "stage", locked ? milestones[i].location.ToString() : milestones[i].location.ToString() } });
			}

			if (entry.roundOnSlider)
			{
				entry.roundOnSlider.text = Quavarel.Managers.KoSingletonManager<KoLocalizationManager>.Get.Translate(reached ? "quest_reward_stage_unlocked" : "quest_reward_stage_locked", new Dictionary<string, string>() { { "stage", locked ? milestones[i].location.ToString() : milestones[i].location.ToString() } });
			}

			if (entry.lockObject)
			{
				entry.lockObject.SetActive(locked);
			}

			if (entry.bg)
			{
				// Locked entries take the locked sprite, reached ones the unlocked sprite, and the
				// active one the current sprite.
				entry.bg.sprite = locked ? entry.locked : reached ? entry.unlocked : entry.current;
			}
		}

		List<QuestData.QuestRewardInfo> completionRewards = instance.GetRewards(instance.timesCompleted);

		// Only the first child is destroyed before one new preview is added, for the first
		// completion reward at timesCompleted.
		if (completionRewardContainer.transform.childCount > 0)
		{
			Destroy(completionRewardContainer.transform.GetChild(0).gameObject);
		}

		if (completionRewards.Count > 0)
		{
			nextRoundRewardRoot.SetActive(true);
			GameObject proto = null;
			QuestData.QuestRewardInfo reward = completionRewards[0];

			proto = Resources.Load<GameObject>(QuestRewardPopup.PrefabForRewardType(StringTools.ParseEnum<RewardCategory>(reward.reward.Category)) + "Preview");
			GameObject obj = GameObject.Instantiate(proto);
			obj.transform.SetParent(completionRewardContainer.transform, false);
			QuestRewardEntry entry = obj.GetComponent<QuestRewardEntry>();
			entry.InitializeWithIAwardable(completionRewards[0].reward);
			completionRewardItemText.text = entry.labelValue;
		}
	}
	
	/// <summary>
	/// Gathers milestones from round 0 and round timesCompleted + 1, with the same repeat filter as
	/// Refresh. Unlike Refresh, it keeps every includable reward, not one.
	/// </summary>
	public void BuildRewards()
	{
		instance = Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.GetQuestInstance( CurrentData );
		CurrentData.worldOverride.locationOverrides.ForEach((location, roundList) =>
		{
			roundList.ForEach((round, data) =>
			{
				if (round == 0 || round == instance.timesCompleted + 1)
				{
					data.rewards.ForEach(reward =>
					{
						bool shouldInclude = false;
						switch (reward.Repeatability)
						{
						case LocationData.LocationReward.RepeatType.Repeatable:
						case LocationData.LocationReward.RepeatType.OneTimePerPlaythrough:
							shouldInclude = true;
							break;
						case LocationData.LocationReward.RepeatType.OneTimePerQuest:
							shouldInclude = !instance.claimedLocationRewards.Contains(reward.ID) || instance.claimedLocationRewardsThisPlaythrough.Contains(reward.ID);
							break;
						}

						if (shouldInclude)
						{
							milestones.Add(new QuestRewardPopup.Milestone()
							{
								location = location,
								reward = reward
							});
						}
					});
				}
			});
		});

		// Sorted by location before any entry is created, so rewards[i] matches milestones[i],
		// which RefreshRewards relies on.
		milestones.Sort((lhs, rhs) =>
		{
			return lhs.location.CompareTo(rhs.location);
		});

		for (int i = 0; i < milestones.Count; ++i)
		{
			QuestRewardPopup.Milestone milestone = milestones[i];

			// Full entries use the prefab path without the "Preview" suffix that the panel
			// previews add.
			GameObject proto = Resources.Load<GameObject>(QuestRewardPopup.PrefabForRewardType(StringTools.ParseEnum<RewardCategory>(milestone.reward.Category)));
			GameObject obj = GameObject.Instantiate(proto);
			obj.transform.SetParent(rewardContainer.transform, false);
			QuestRewardEntry entry = obj.GetComponent<QuestRewardEntry>();
			entry.InitializeWithIAwardable(milestone.reward);
			rewards.Add(entry);
		}
	}

	public void ClearRewards()
	{
		// The index never advances; each pass removes element 0 until the list is empty.
		for (int i = 0; i < rewards.Count;)
		{
			GameObject obj = rewards[i].gameObject;
			rewards.RemoveAt(i);
			GameObject.Destroy(obj);
		}

		milestones.Clear();

		infoPanel.SetActive( true );
		rewardPanel.SetActive( false );

		// Clears the rewards view flag to match the panels just reset, so the next OpenRewards
		// toggle opens the rewards view.
		inRewards = false;
	}
}
