using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Catastrophe;
using Catastrophe.Extensions;
using Catastrophe.UI;
using UnityEngine;

using Gacha;
using Quavarel;
using Quavarel.Managers;
using Quavarel.Extensions.MeshSlice;
using Quavarel.Extensions.RichString;
using Quavarel.Extensions.ODSwitch;
using Quavarel.Utils;
using Quavarel.Tuning;

/**
* @class GachaponManager
* @brief This singleton is responsible for processing gachapon, or a.k.a "gacha" card lootbox
* mechanics. This packs a link to various sources of cat cards that are in a gachapon
* lootbox. A player can then acquire a random cat card from the gachapon section of the
* in-game store.
*/
public class GachaponManager :
KoLoadableManager<GachaponManager>, ILoadable, IGacha
{
  /// @brief The location to retrieve all gacha boxes.
  public const string GACHA_BOXES_ASSET_PATH = "StaticData/GachaBoxes";

  /// @brief The path to all our gacha sources.
  public const string GACHA_SOURCES_ASSET_PATH = "StaticData/GachaSources";

  private LoadResponse loadResponse;

  /// @brief A map of all our loaded gacha boxes.
  protected Dictionary<uint, GachaBoxData> gachaponBoxes =
  new Dictionary<uint, GachaBoxData>();

  /// @brief A map of all gacha sources within our lootbox.
  protected Dictionary<uint, GachaSourceData> gachaponSources =
  new Dictionary<uint, GachaSourceData>();

  /// @brief Initializes our gachapon singleton with the appropriate data.
  protected void Initialize() {
    // Sources must load first. LoadGachaBoxes drops any box that names a source not already in
    // gachaponSources.
    LoadGachaSources();
    LoadGachaBoxes();
  }

  protected void OnEditorAwake() {
    Initialize();
  }

  /// <summary>
  /// Begins the coroutine load of the Gachapon data; this is a link to all gacha-
  /// compatible sources in the Catastrophe game.
  /// </summary>
  /// <returns></returns>
  public IEnumerator BeginLoad() {
    Initialize();
    SetLoadResponse(true);
    yield break;
  }

  /// <summary>
  /// Resets the GachaponManager's internal data.
  /// </summary>
  public virtual void ResetData() {
    gachaponBoxes = new Dictionary<uint, GachaBoxData>();
    gachaponSources = new Dictionary<uint, GachaSourceData>();
  }

  /// <summary>
  /// Returns the current load response. This is the request we made to play with the
  /// Gachapon boxes and sources.
  /// </summary>
  /// <returns></returns>
  public LoadResponse GetLoadResponse() {
    return loadResponse;
  }

  /// <summary>
  /// Setss the new load response to ear what ever crazy request we just made.
  /// </summary>
  /// <param name="loadComplete"></param>
  /// <param name="success"></param>
  /// <param name="message"></param>
  public void SetLoadResponse(bool loadComplete, bool success = true, string message = "") {
    loadResponse.loadComplete = loadComplete;
    loadResponse.success = success;
    loadResponse.message = message;
  }

  /// <summary>
  /// This method will populate our gachponBoxes class member with the gachbox
  /// data found at the GACHA_BOXES_ASSET_PATH. Any sources that are not loaded when
  /// we load the gacha boxes will be logged as an error.
  /// </summary>
  protected void LoadGachaBoxes() {
    List<GachaBoxData> boxes = KoAssetLoader.LoadJSONList<GachaBoxData>(GACHA_BOXES_ASSET_PATH, true, true);
    for (int i = 0; i < boxes.Count; ++i) {
      GachaBoxData entry = boxes[i];
      if(entry != null) {
        bool encounteredError = false;
        // A box that references any unknown source is dropped as a whole, and every missing source
        // is logged.
        entry.sources.ForEach(sourceEntry => {
          if(!gachaponSources.ContainsKey(HashedString.StringToUInt(sourceEntry.sourceID))) {
            encounteredError = true;
            Debug.LogErrorFormat("[GachaponManager] LoadGachaBoxes: The source \"{0}\" does not exist, available sources are {1}", sourceEntry.sourceID, ConstructSourceNameList());
          }
        });
        if(!encounteredError) {
          uint hash = HashedString.StringToUInt(entry.id);
          // On a duplicate hash the first box is kept and later ones are only logged.
          if(!gachaponBoxes.ContainsKey(hash)) {
            gachaponBoxes[hash] = entry;
          } else {
            Debug.LogError ("hash collision in gachaponBoxes");
          }
        }
      }
    }
  }

  /// <summary>
  /// We populate our gachaponSources member field here, this is a map of all the sources
  /// that our sources will be loaded from. If a source doesn't load correctly then the user
  /// will be unable to acquire that card from the gachaponBox of which the source is a part of.
  /// </summary>
  protected void LoadGachaSources() {
    List<GachaSourceData> sources = KoAssetLoader.LoadJSONList<GachaSourceData>(GACHA_SOURCES_ASSET_PATH, true, true);

    for (int i = 0; i < sources.Count; ++i) {
      GachaSourceData entry = sources[i];

      if(entry != null) {
        uint hash = HashedString.StringToUInt(entry.id);
        // On a duplicate hash the first source is kept and later ones are only logged.
        if(!gachaponSources.ContainsKey(hash)) {
          gachaponSources[hash] = entry;
        } else {
          Debug.LogError ("hash collision in gachaponSources");
        }
      }
    }
  }

  /// <summary>
  /// Returns a list of all the boxes we can import into the gachapon scene.
  /// </summary>
  /// <value></value>
  public List<GachaBoxData> Boxes
  {
    // Returns a new list, so changes to it do not affect the loaded boxes.
    get { return new List<GachaBoxData>(gachaponBoxes.Values) ; }
  }

  /**
  * @brief Method to reload the database of Gacha
  * This method was added for pushing the update without reseting the app.
  * Might be pretty useful for further updates.
  */
  public void Reload() {
    // The loaders skip hashes already present, so without clearing first the stale entries would
    // survive the reload.
    gachaponBoxes.Clear();
    gachaponSources.Clear();
    Initialize();
  }

  /**
* Method to retreive GachaponBox Data, used by the in-game store to populate the
* list of gacha boxes that should be rendered into the store.
*/
/// <summary>
/// Returns the gacha box with the given ID, or null if there is none.
/// </summary>
/// <returns></returns>
/// <param name="gachaBoxID"></param>
  public GachaBoxData GetGachaBoxData(string gachaBoxID) {
    GachaBoxData returnValue = null;
    gachaponBoxes.TryGetValue(HashedString.StringToUInt(gachaBoxID), out returnValue);
    return returnValue;
  }

  public int? GetAmountAvailable(string boxID) {
    // Null means no cat entry in the active sources has a count cap. Otherwise it is the sum of
    // cap minus owned units per capped entry. Example: caps 5 and 3 with 2 and 3 owned give 3 + 0
    // = 3. The result can go below zero when owned exceeds cap.
    int? count = null;
    var boxData = GetGachaBoxData(boxID);
    if (boxData != null) {
      List<GachaSourceData> sources;
      List<int> weights;
      List<GachaBoxData.SourceEntry> srcModifiers;
      boxData.GetActiveGachaSources(out sources, out weights, out srcModifiers);

      for(int si = 0; si < sources.Count; ++si) {
        for(int i = 0; i < sources[si].entries.Count; ++i) {
					switch (sources[si].entries[i].rewardType) {
						case RewardCategory.CatTier1:
						case RewardCategory.CatTier2:
						case RewardCategory.CatTier3:
						case RewardCategory.CatTier4:
						case RewardCategory.CatTier5:
							var catData = KoSingletonManager<CharacterManager>.Get.GetCatData(((KoReward)sources[si].entries[i]).Item.ParseEnum<ActorID>(null));
              if (catData.countCap.HasValue) {
                if (!count.HasValue)
                  count = 0;
                count += catData.countCap - KoSingletonManager<PlayerInfo>.Get.GetTotalCatUnits(catData.actorID);
              }
							break;
					}
        }
      }
    }
    return count;
  }

  /// @brief Picks a random GachaponBox, given the frequency/weights of GachaponSources
  /// found in the `GachaponBox`.
  /// @param gachaBoxID The name of the box that we're trying to acquire a randomly
  /// weighted reward from.
  /// @param restrictions Any arbritrary 'restrictions' that we provided for this random reward.
  /// For example, in the below scenario, we want to only get cat tier one cards from the
  /// gachaponbox for the random
  /// @return A random yoink, awwww yeah. Who doesn't love over-engineered structs?
  public KoReward? GetRandomReward(string boxID, params IGachaRestriction[] restrictions) {
    KoReward? reward = null;
    GachaBoxData boxData = GetGachaBoxData(boxID);
    if(boxData != null) {
      int totalWeight = 0;
      var entries = new List<GachaEntryData>();

      // Allocate lists
      List<GachaSourceData> sources;
      List<int> weights;
      List<GachaBoxData.SourceEntry> srcModifiers;
      boxData.GetActiveGachaSources(out sources, out weights, out srcModifiers);

      // Sources are drawn by weight and their entries pooled until the restrictions leave some
      // weight or no sources remain. The three lists are trimmed at the same index so they stay
      // aligned.
      do {
        GachaSourceData source = MathTools.GetRandom(sources, weights);
        if (source != null) {
          entries.AddRange(source.entries);
        } else {
          Debug.LogErrorFormat("[GachaponManager] GetRandomReward: Could not find source for box \"{0}\"", boxID);
        }

        int index = sources.IndexOf(source);
        if (index < 0) {
          break;
        }
        sources.RemoveAt(index);
        weights.RemoveAt(index);
        srcModifiers.RemoveAt(index);

        totalWeight = GetTotalWeight(entries, restrictions);
      } while(totalWeight <= 0 && sources.Count > 0);

      // The roll falls in 1..totalWeight. Usable entries subtract their weight in order, and the
      // one that brings the value to zero or below wins. Example: weights 3 and 5 with a roll of 4
      // leave 1, then -4, so the second entry wins. A total of 0 skips the loop and returns null.
      int randomValue = UnityEngine.Random.Range (0, totalWeight) + 1;
      for (int i = 0; randomValue > 0 && totalWeight > 0;) {
        GachaEntryData data = entries[i++];
        // Weights here must match GetTotalWeight's, or the walk could run past the pooled entries.
        if(CanUseEntry(data, restrictions)) {
          randomValue -= GetEntryWeight(data);
          if (randomValue <= 0) {
            reward = data;
          }
        }
      }
    }else{
      Debug.LogErrorFormat("[GachaponManager] GetRandomReward: Could not find box with ID \"{0}\". Available boxes are {1}", boxID, ConstructBoxNameList());
    }
    return reward;
  }

  public string ConstructBoxNameList()
  {
    var asStr = "";
    foreach (var box in gachaponBoxes.Values)
    {
      asStr += box.id + ", ";
    }
    return asStr;
  }

  public string ConstructSourceNameList()
  {
    var asStr = "";
    foreach (var source in gachaponSources.Values)
    {
      asStr += source.id + ", ";
    }
    return asStr;
  }

  protected bool CanUseEntry(GachaEntryData entryData, IGachaRestriction[] restrictions)
  {
    bool canUse = true;
    // The unlock check applies only in play mode, so in the editor locked entries always pass.
    // Restrictions stop at the first one that rejects.
    if (entryData.isLocked && Application.isPlaying) {
      canUse = KoSingletonManager<PlayerInfo>.Get.unlockedGachaCatHashes.Contains(
        HashedString.StringToUInt(entryData.value));
    }
    for (int i = 0; i < restrictions.Length && canUse; ++i) {
      canUse = restrictions[i].CanUseEntry(entryData);
    }

    return canUse;
  }

  protected int GetTotalWeight(List<GachaEntryData> entries, IGachaRestriction[] restrictions) {
    int weight = 0;
    for(int i = 0; i < entries.Count; ++ i) {
      if(CanUseEntry(entries[i], restrictions)) {
        weight += GetEntryWeight(entries[i]);
      }
    }
    return weight;
  }

  protected int GetEntryWeight(GachaEntryData data) {
    float weight = data.weight;

    float multiplier = 1f;
    switch (data.rewardType) {
      case RewardCategory.CatTier1:
      case RewardCategory.CatTier2:
      case RewardCategory.CatTier3:
      case RewardCategory.CatTier4:
      case RewardCategory.CatTier5:
        ActorID id = data.value.ParseEnum<ActorID>(null);
        int count = 0;
        CatData cd = null;
        if (Application.isPlaying) {
          if (KoSingletonManager<PlayerInfo>.Get != null)
            KoSingletonManager<PlayerInfo>.Get.catCountFromGachas.TryGetValue(id, out count);
          if (KoSingletonManager<CharacterManager>.Exists)
            cd = KoSingletonManager<CharacterManager>.Get.GetCatData(id);
        }
        // A cat's weight drops to 0 once the player's gacha count for it reaches its cap. This
        // count comes from catCountFromGachas, not from total units owned.
        if (cd != null && cd.countCap.HasValue && count >= cd.countCap.Value) {
          multiplier = 0;
        }
        break;
    }
    // Rounds to the nearest integer and clamps at 0. Example: 2.6 becomes 3 and -1 becomes 0.
    return Mathf.Max((int)(multiplier * weight + 0.5f), 0);
  }

  /// <summary>
  /// Looks up a source, not a box, by its id. Returns null if there is none.
  /// </summary>
  public GachaSourceData GetGachaSourceData(string gachaBoxID) {
    GachaSourceData returnValue = null;
    gachaponSources.TryGetValue(HashedString.StringToUInt(gachaBoxID), out returnValue);
    return returnValue;
  }

  bool ILoadable.IsLoaded {
    get { return IsLoaded; }
    set { IsLoaded = value; }
  }
}
