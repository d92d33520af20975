/*
 * Builds one reward frame per PIR entry loaded from static data, and lets a double toggle switch
 * every frame between its normal and doubled states.
 */
using System.Collections.Generic;
using Quavarel;
using Quavarel.Core;
using Quavarel.Managers;
using Quavarel.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Catastrophe {
    public class PopupFairyYesNo1 : UIPopupBase {
		[SerializeField] protected GameObject framePrefab;
		[SerializeField] protected GameObject container;
		[SerializeField] protected GameObject doubleToggle;

		protected bool isDoubled = false;

		/// <summary>
		/// Filled by OnInitialize in load order; Refresh walks it to pass the doubled flag to each
		/// frame.
		/// </summary>
		protected List<FairyRewardFrame> frames = new List<FairyRewardFrame>();

		public override void OnInitialize(object[] args) {
			base.OnInitialize(args);
			List<PIRData> PIRs = KoAssetLoader.LoadJSONList<PIRData>("StaticData/PIR", true, true);
			for (int i = 0; i < PIRs.Count; i++) {
				GameObject frameInstance = GameObject.Instantiate(framePrefab);
				frameInstance.transform.SetParent(container.transform, false);
				FairyRewardFrame frame = frameInstance.GetComponent<FairyRewardFrame>();
				frame.Init(PIRs[i]);
				frames.Add(frame);
			}
		}
		
		public void PayForDouble() {
			// Flips rather than sets, so a second call returns the frames to the undoubled state.
			isDoubled = !isDoubled;
			Refresh();
		}

		public void Refresh() {
			for(int i = 0 ; i < frames.Count; i++) {
				frames[i].StateChange(isDoubled);
			}
		}
	
		#region Phase Stuff
		private void OnEnable() {
			GamePhases.Get.Push(GamePhase.Popup, true);
		}
		private void OnDisable() {
			GamePhases.Get.Pop(true);
		}
		#endregion
	}
}
