using System.Collections.Generic;
using UnityEngine;

using Catastrophe;
using Catastrophe.UI;
using Catastrophe.UI.Dialogue;

using Quavarel;
using Quavarel.Utils;
using Quavarel.Managers;
using Quavarel.Extensions.RichString;
using Quavarel.Extensions.MeshSlice;
using Catastrophe.Serialization;

/// <summary>
/// Game dialogue manager. It loads tutorial dialogue, announces when the core tutorial is finished,
/// and routes save and load through version-tagged methods.
/// </summary>
public class CatDialogueManager : KoDialogueManager, IEventListener
{
  public const string DIALOGUE_ASSET_PATH = "StaticData/Tutorials";
  public const string DIALOGUE_MAPPING_ASSET_PATH = "StaticData/DialogueMapping";

  public const string DIALOGUE_EVENT_REFILL_CAT_TIMERS = "refillCatCritTimers";
  public const string DIALOGUE_EVENT_EQUIP_CAT = "equipCat";
  public const string DIALOGUE_EVENT_SELECT_ACTIVE_CAT = "selectActiveCat";
  public const string DIALOGUE_EVENT_CATABASE_SCROLL_SHOW_CAT = "catabaseScrollShowCat";

  public CatUIManager uiManager;
  protected System.Action migrationAction; // Used when running migrations to handle some old content
  protected KoSerializationHelper serializationHelper;

  protected Dictionary<uint, Dictionary<uint, List<string>>> dialogueMappingData;

  /// <summary>
  /// Holds the completion state from the last check, so CoreTutorialFinished is sent once on the
  /// change from false to true and not every frame.
  /// </summary>
  private bool mPreviousCoreTutorialCompleted = false;

  /// <summary>
  /// Returns the singleton instance of our derived manager.
  /// KoSingletonManager caches variants so that we do not access them
  /// through GetComponent or Find too frequently.
  /// </summary>
  /// <value>The derived Catastrophe dialogue manager</value>
  public static CatDialogueManager Get
  {
    get
    {
      // The `as` cast yields null if the registered KoDialogueManager is not this derived type.
      return KoSingletonManager<KoDialogueManager>.Get as CatDialogueManager;
    }
  }

  /// <summary>
  /// As with <see cref="Get"/> above, returns the derived Catastrophe dialogue
  /// manager, though the <see cref="GetAsIs"/> property returns the derived
  /// KoDialogueMangaer \ne null, whereas <see cref="Get"/> asserts an instance
  /// exists via the self-populating cache.</summary>
  /// <remarks>
  /// For more info on the singletons used in Quavarel, see: KoSingletonManager:
  /// <seealso cref="Quavarel.Managers.KoSingletonManager{T}"/>
  /// </remarks>
  /// <value>instance of singleton, or null if it doesn't exist.</value>
  public static CatDialogueManager GetAsIs {
    get {
      return KoSingletonManager<KoDialogueManager>.GetAsIs as CatDialogueManager;
    }
  }

  /// <summary>
  /// Gets the Catastrophe UI manager for this dialogue manager.
  /// </summary>
  /// <value>The display manager.</value>
  public override Quavarel.UI.IUIManager Manager
  {
    get { return uiManager; }
  }

  /// <summary>
  /// Gets the Catastrophe ILocalizer for for this dialogue manager.
  /// </summary>
  /// <value>The localization manager.</value>
  public override ILocalizer LocalizationManager
  {
    get { return CatLocalizationManager.Get; }
  }

  /// @brief The cloud source for the Catastrophe game.
  /// @return An `ICloudSource` that we named `CatPlayFabManager`.
  public override ICloudSource CloudSource {
    get {
      // Editor runs always get a null cloud source, whatever the static variable says.
      bool useCloud = KoSingletonManager<StaticVariables>.Get.GetBool("useAggregatedDialogueSave") && !Application.isEditor;
      return useCloud ? CatPlayFabManager.Get : null;
    }
  }

  /// <summary>
  /// This property is the "ignition switch" for dialogue. It'll return true
  /// at any 'state:idle' point in the game, if no other overriding condition
  /// exists.
  /// </summary>
  public override bool CanSpawnEntities {
    get {
      // Every condition must hold. GlobalUI must exist with no running animations and no
      // "Priority" category spawned. The main game must be initialized, and the player must not be
      // receiving initial items. A missing GlobalUI alone forces false.
      bool result = true;
      if (KoSingletonManager<GlobalUI>.Exists) {
        result &= KoSingletonManager<GlobalUI>.Get.AllUI.AnimationCount <= 0;
        result &= !KoSingletonManager<GlobalUI>.Get.AllUI.IsCategorySpawned("Priority");
      }
      else {
        result = false;
      }

      result &= KoSingletonManager<MainGameBehaviour>.Exists && KoSingletonManager<MainGameBehaviour>.Get.IsInitialized;
      result &= KoSingletonManager<PlayerInfo>.Exists && !KoSingletonManager<PlayerInfo>.Get.isTryingToGiveInitialItems;

      return result;
    }
  }

  /// <summary>
  /// Returns true if the player has "graduated" from the core tutorial. In
  /// practice this means the current quest isn't a tutorial quest. This will
  /// continue to pass true after the core tutorial. See
  /// <link cref="IsInTutorialQuest"/>
  /// </summary>
  /// <value></value>
  public bool IsCoreTutorialComplete
  {
    // This is the plain negation of IsInTutorialQuest, so it is also true when there is no current
    // quest.
    get { return !IsInTutorialQuest; }
  }

  /// <summary>
  /// Returns true if the current quest is a Tutorial-type quest. This will be set
  /// to false when the player is completing tutorial quests in successive story
  /// quests.
  /// </summary>
  /// <value></value>
  public static bool IsInTutorialQuest
  {
    get {
      // PlayerInfo must exist. The result is false when there is no current quest instance.
      return KoSingletonManager<PlayerInfo>.Get.currentQuestInstance &&
      KoSingletonManager<PlayerInfo>.Get.currentQuestInstance.Data.eventType == QuestData.QuestType.Tutorial;
    }
  }

  public bool IsReady {
    // Ready once at least one dialogue entry has loaded. Update relies on this before it checks
    // tutorial completion.
    get { return dialogueData != null && dialogueData.Count > 0; }
  }


  /// <summary>
  /// Returns a dictionary of replacement key/values for a specific dialogue.
  /// This is used when populating the dialogue text appearing in some UI display, to
  /// replace any keyword with a replacement value.
  /// </summary>
  /// <returns>The replacement dictionary.</returns>
  /// <param name="dialogueData">Dialogue data.</param>
  public override Dictionary<string, string> GetReplacementDictionary(KoDialogueData dialogueData)
  {
    // No keyword replacement. A new empty dictionary is returned on every call.
    return new Dictionary<string, string>();
  }

  /// @brief Loads the dialogue data from JSON. This will be data sources from
  /// the game's data path.
  protected override void LoadDialogueData()
  {
    // Dialogue entries are keyed by the hash of their string id.
    dialogueData = KoAssetLoader.LoadJSONDictionary<uint, KoDialogueData>(
      CatDialogueManager.DIALOGUE_ASSET_PATH,
      (data) => {
        return HashedString.StringToUInt(data.id);
      },
      true
    );

    // A migration queued by an old-format load runs only once the dialogue data exists. It is
    // cleared so a later reload does not run it again.
    if (migrationAction != null) {
      migrationAction();
      migrationAction = null;
    }

    // Seeded from the current state, so a player already past the tutorial when data loads does
    // not trigger CoreTutorialFinished.
    mPreviousCoreTutorialCompleted = IsCoreTutorialComplete;
  }

  protected override void Start() {
    base.Start();
    KoEvents.RegisterEventListener(
      "ResetGameState",
      this,
      OnReset
    );
  }

  public void OnReset(EventParamsInfo epi) {
    // Fresh instances replace both the saved and the volatile completion history, so nothing from
    // the previous game state carries over.
    completedDialogueHashes = new List<HashedString>();
    lastCompletedDialogueHash = new HashedString();

    volatileCompletedDialogues = new Dictionary<HashedString, KoDialogueData>();
    volatileLastCompletedDialogueHash = new HashedString();
  }

  public override void Update() {
    base.Update();

    // The event fires at most once per data load, because only LoadDialogueData can set the flag
    // back to false.
    if (IsReady && !mPreviousCoreTutorialCompleted && IsCoreTutorialComplete) {
      mPreviousCoreTutorialCompleted = true;
      KoEvents.DispatchEvent("CoreTutorialFinished");
    }
  }

  public override void Save(KoSavingContext context) {
    // The helper is created lazily on the first Save or Load. Its fallback version is the build's
    // current save format.
    if (serializationHelper == null) {
      serializationHelper = new CatSerializationHelper(this);
      serializationHelper.fallbackSaveVersionFormat = BuildConstants.saveFormatVersion;
    }
    serializationHelper.Save(context);
  }

  public override void Load(KoLoadingContext context) {
    if (serializationHelper == null) {
      serializationHelper = new CatSerializationHelper(this);
      serializationHelper.fallbackSaveVersionFormat = BuildConstants.saveFormatVersion;
    }
    serializationHelper.Load(context);
  }

  /// <summary>
  /// Current format. Dialogue state is written by the base manager.
  /// </summary>
  [VersionedSaveMethod(GameVersion.Versions.Version_2_1_3)]
  protected void SaveActiveVersion(KoSavingContext context) {
    base.Save(context);
  }

  /// <summary>
  /// Saves from 2.0.10 through 2.1.3 share the base loader, followed by a pass over completed
  /// dialogues.
  /// </summary>
  [VersionedLoadMethod(GameVersion.Versions.Version_2_1_3)]
  [VersionedLoadMethod(GameVersion.Versions.Version_2_1_3)]
  [VersionedLoadMethod(GameVersion.Versions.Version_2_1_2)]
  [VersionedLoadMethod(GameVersion.Versions.Version_2_1_1)]
  [VersionedLoadMethod(GameVersion.Versions.Version_2_1_0)]
  [VersionedLoadMethod(GameVersion.Versions.Version_2_0_10)]
  protected void LoadActiveVersion(KoLoadingContext context) {
    base.Load(context);

    CheckForCompletedDialogues();
  }

  /// <summary>
  /// Formats from 1.1.1 to 2.0.9 do not call base.Load, so their dialogue history is not read. They
  /// only queue migrationAction, which LoadDialogueData runs after the data loads.
  /// </summary>
  [VersionedLoadMethod(GameVersion.Versions.Version_2_0_9)]
  [VersionedLoadMethod(GameVersion.Versions.Version_2_0_8)]
  [VersionedLoadMethod(GameVersion.Versions.Version_2_0_7)]
  [VersionedLoadMethod(GameVersion.Versions.Version_2_0_6)]
  [VersionedLoadMethod(GameVersion.Versions.Version_2_0_4)]
  [VersionedLoadMethod(GameVersion.Versions.Version_2_0_3)]
  [VersionedLoadMethod("2.0.0")]
  [VersionedLoadMethod("1.2.0")]
  [VersionedLoadMethod("1.1.9")]
  [VersionedLoadMethod("1.1.8")]
  [VersionedLoadMethod("1.1.7")]
  [VersionedLoadMethod("1.1.6")]
  [VersionedLoadMethod("1.1.5")]
  [VersionedLoadMethod("1.1.4")]
  [VersionedLoadMethod("1.1.3")]
  [VersionedLoadMethod("1.1.2")]
  [VersionedLoadMethod("1.1.1")]

  protected void LoadVersion2_1_0(KoLoadingContext context) {
    migrationAction = delegate() {
    };
  }
}
