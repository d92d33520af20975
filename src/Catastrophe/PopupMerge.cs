/*
 * Fills a merge confirmation popup. OnInitialize takes the CatabasePanel and a star count, turns
 * on that many star objects, and gives each merge entry its count from the panel's CalcMerge list
 * along with the current cat's portrait. Entry 0 gets its border, background and type icon from
 * the CatabasePanel helpers, and later entries copy those sprites and colours from it. It then
 * spawns the cat's actor prefab under the anchor, on the Popups layer, playing Idle. Merge
 * forwards to the panel's MergeClicked and closes the popup.
 */
using UnityEngine;
using UnityEngine.UI;

using Spine.Unity;
using Quavarel;
using Quavarel.Utils;
using Quavarel.UI;

namespace Catastrophe
{
	public class PopupMerge : UIPopupBase 
	{
		[SerializeField]
		private mergeCatEntry[] mergeEntries;

		[SerializeField]
		private GameObject catAnchor;

		[SerializeField]
		private GameObject[] stars;

		[SerializeField]
		private Color textColor;

		private CatabasePanel catabase;

		private GameObject gObject;

		public override void OnInitialize (object[] args)
		{		
			catabase = (CatabasePanel)args [0];

			var starAmount = (int)args [1];

			for (int i = 0; i < stars.Length; ++i)
			{
				stars [i].SetActive (i < starAmount);
			}

			var numberNeeded = catabase.CalcMerge ();
			Sprite portrait = KoAssetLoader.LoadSpriteFromAtlas (catabase.CurrentData.catPortraitAtlas, catabase.CurrentData.portraitSpriteID);

			for (int i = 0; i < mergeEntries.Length; ++i)
			{
				// Entries past the end of the CalcMerge list are hidden and show 0. For example, a
				// list of 2 with 3 entries hides entry 2.
				if (numberNeeded.Count <= i)
				{
					mergeEntries [i].cat.SetActive (false);
					mergeEntries [i].useCount.text = "0";
				}
				else
				{
					mergeEntries [i].useCount.text = numberNeeded [i].ToString ();

					// Only a positive count recolours the text. A count of 0 keeps its current
					// colour and hides both the cat and its outline.
					if (numberNeeded [i] > 0) {
						mergeEntries [i].useCount.color = textColor;
					}

					mergeEntries [i].cat.SetActive (numberNeeded [i] > 0);
					mergeEntries [i].outline.enabled = numberNeeded [i] > 0;
					mergeEntries [i].face.sprite = portrait;

					if (i == 0) {
						CatabasePanel.ChangeBorder (catabase.CurrentData.defaultRarity, mergeEntries [i].border, catCardBorders: true);
						CatabasePanel.ChangeBorder (catabase.CurrentData.defaultRarity, mergeEntries [i].bg);
						CatabasePanel.ChangeIcon (catabase.CurrentData.FindTypeTrait (), catabase.CurrentData.defaultRarity, mergeEntries [i].typeIcon);
					} else {
						// Entry 0 was always filled on an earlier pass whenever this branch runs,
						// because any index that reaches here lies inside the list.
						mergeEntries [i].border.sprite = mergeEntries [0].border.sprite;
						mergeEntries [i].bg.sprite = mergeEntries [0].bg.sprite;
						mergeEntries [i].typeIcon.sprite = mergeEntries [0].typeIcon.sprite;

						mergeEntries [i].typeIcon.color = mergeEntries [0].typeIcon.color;
						mergeEntries [i].border.color = mergeEntries [0].border.color;
					}
				}
			}

			CreateCat ();
		}

		/// <summary>
		/// Tweak ID shared by the layer change and the Idle animation of the spawned cat.
		/// </summary>
		private const int tweakID_Card = 35;
		private void CreateCat ()
		{
			// Removes any cat from an earlier call, so only one instance stays under the anchor.
			DestroyCat ();

			string actorID = catabase.CurrentData.actorID.ToString ();
			gObject = Object.Instantiate (CatPrefabLoader.Get.LoadPrefabDirect (actorID), catAnchor.transform.position, Quaternion.identity);
			gObject.transform.localScale = new Vector3 (catabase.CurrentData.catCardScale, catabase.CurrentData.catCardScale);
			// Parenting with worldPositionStays true keeps the world position and the scale set
			// just above, so the local values are adjusted for the anchor's own transform.
			gObject.transform.SetParent (catAnchor.transform, true);
			GOTweaker objTweaker = GOTweaker.ChangeLayerInSeconds (gObject, 0, "Popups", 1, tweakID_Card);
			objTweaker.TriggerAnimInSeconds (0, "Idle", loop: true, tweakID: tweakID_Card);
		}

		private void DestroyCat ()
		{
			if (gObject){
				// The tweaker forgets the object before it is destroyed. Unused assets are
				// unloaded afterwards.
				GOTweaker.ForgetAbout (gObject, false);
				Object.Destroy (gObject);
				gObject = null;
				Resources.UnloadUnusedAssets ();
			}
		}

		protected override void OnDestroy ()
		{
			DestroyCat ();

			base.OnDestroy ();
		}

		public void Merge () 
		{
			catabase.MergeClicked ();
			Close ();
		}

		void OnEnable ()
		{
			GamePhases.Get.Push (GamePhase.MergePopup, true);
		}

		void OnDisable ()
		{
			// Pops without checking the top phase, matching the unconditional push in OnEnable.
			GamePhases.Get.Pop (true);
		}
	}
}
