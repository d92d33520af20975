/*
 * Loads tooltip definitions from StaticData/Tooltips into a table keyed by hashed id and reports
 * completion through a LoadResponse for the loading system. On each frame with no screen touches,
 * it dispatches "tooltipHide" for every visible tracked tooltip.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Quavarel;
using Quavarel.Managers;
using Quavarel.Utils;

public class FrontendManager : KoLoadableManager<FrontendManager>, ILoadable
{
  public List<Tooltip> activeTooltips = new List<Tooltip>();

  protected LoadResponse response = new LoadResponse();
  protected Dictionary<uint, TooltipData> toolTips = new Dictionary<uint, TooltipData>();

  public IEnumerator BeginLoad() {
    ParseTooltips();
    SetLoadResponse(true, true);
    yield break;
  }

  /// <summary>
  /// Only the table is cleared; the load response keeps its last values.
  /// </summary>
  public virtual void ResetData() {
    toolTips = new Dictionary<uint, TooltipData>();
  }

  public LoadResponse GetLoadResponse() {
    return response;
  }

  public void SetLoadResponse(bool loadComplete, bool success = true, string message = "") {
    response.loadComplete = loadComplete;
    response.success = success;
    response.message = message;
  }

  protected void ParseTooltips() {
    List<TooltipData> toolTipList = KoAssetLoader.LoadJSONList<TooltipData>("StaticData/Tooltips", true, true);
    for(int i = 0; i < toolTipList.Count; ++i) {
      TooltipData data = toolTipList[i];
      uint hash = HashedString.StringToUInt(data.id);
      // Later entries with the same hashed id replace earlier ones.
      toolTips[hash] = data;
    }
  }


  protected void Update() {

    bool isUITouches = true;
      // True only while at least one touch is on screen, so tooltips are hidden as soon as every
      // finger lifts.
      isUITouches &= Input.touchCount > 0;
    if(!isUITouches) {
      for(int i = 0; i < activeTooltips.Count; ++i) {
        Tooltip tooltip = activeTooltips[i];
        if(tooltip != null && tooltip.IsVisible) {
          KoEvents.DispatchEvent("tooltipHide", tooltip);
        }
      }
    }
  }

  public TooltipData GetTooltipData(string id) {
    TooltipData tooltipData = null;
    // Unknown ids leave tooltipData null, which is returned.
    toolTips.TryGetValue(HashedString.StringToUInt(id), out tooltipData);
    return tooltipData;
  }

  bool ILoadable.IsLoaded {
    get { return IsLoaded; }
    set { IsLoaded = value; }
  }
}
