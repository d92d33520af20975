/*
 * Drives a popup that shows a closed box and then brings out a cat with a star rating.
 * ChangeCompAndApperate resets the buttons and places a still box under the panel. The launch
 * helpers run coroutines that wait, dispatch GACHA_OPEN through KoEvents, and then spawn an
 * animated box or the cat. CreateCat needs the IGame stored by ChangeCompAndApperate to look up
 * the cat. The reveal helpers queue delayed tweens that lay the star objects out in a row around a
 * point. OkayPressed resets for another box while the player still holds gacha boxes, and
 * otherwise closes the popup, which destroys the box and cat and hides the stars.
 */
using UnityEngine;
using System;
using System.Collections;
using UnityEngine.UI;
using Quavarel;
using Quavarel.UI;
using Quavarel.Managers;
using System.Collections.Generic;

// killduration — for the box — destroy after x seconds.

namespace Catastrophe {

    public class GachaPopup : UIPopupBase {

        const float cLifeDurationOfGeneralBox = 3.0f;

        const string GET = "inventory_get";

        public Text title;
        public GameObject sprite;
        public GameObject panel;
        public Button gachaButton;
		public Button okayButton;
		public Text instructions;
        public Transform boxTransform;
		public Transform starSpawnPoint;

		/// <summary>
		/// Star objects laid out by the reveal helpers; index N-1 holds the Nth star, so a helper
		/// for N stars needs at least N entries.
		/// </summary>
		public GameObject[] stars;

		/// <summary>
		/// Cat spawned by CreateCat; it is destroyed when a new box is set up or the popup closes.
		/// </summary>
		GameObject cat;
        /// <summary>
        /// The box currently shown. Each set-up or launch overwrites this reference, and only the
        /// last one is destroyed on close; launched boxes also destroy themselves after
        /// killDuration.
        /// </summary>
        GameObject mBoxGO;
        /// <summary>
        /// Source of cat data for CreateCat; set by ChangeCompAndApperate and cleared in OnDestroy.
        /// </summary>
        IGame mGame;
		/// <summary>
		/// Filled by SetReturnValue together with mCatStars.
		/// </summary>
		ActorID mSelectCatID;
		int mCatStars;

        protected override void OnDestroy() {
            base.OnDestroy();
            mGame = null;
        }

        public void ChangeCompAndApperate(IGame game) {

            mGame = game;
            // Removes the cat left from the previous round, since OkayPressed calls this method
            // again to offer the next box.
            Destroy(cat);
            // Only the gacha button and instructions show until a cat arrives; CreateCat turns the
            // okay button back on.
            gachaButton.gameObject.SetActive(true);
            instructions.gameObject.SetActive(true);
            okayButton.gameObject.SetActive(false);

            const int cNumberOfStars = 0;
            Vector3 pos = boxTransform.position;
            string root = CatPosLookup.GetString(ActorPosition.BoxPos);

            mBoxGO = (GameObject)Instantiate(CatPrefabLoader.Get.LoadPrefabDirect(PrefabID.CatBox01.ToString()), pos, Quaternion.identity);
            // Passing true keeps the world position taken from boxTransform while parenting under
            // the panel.
            mBoxGO.transform.SetParent(panel.transform, true);
            // Multiplies the prefab's own scale by boxTransform's local scale, e.g. a prefab scale
            // of (2,2,1) with a box scale of (50,50,1) gives (100,100,1).
            mBoxGO.transform.localScale = Vector3.Scale(mBoxGO.transform.localScale, boxTransform.localScale);
            // Sorting order is cNumberOfStars + 1 = 1 within the box's layer.
            UITools.SetSpriteLayer(mBoxGO, root, cNumberOfStars + 1);
            // Animators are turned off so this box stays still; boxes spawned by LaunchBox keep
            // theirs.
            UITools.EnableAnimators(mBoxGO, false);

            panel.SetActive(true);
        }

        /// <summary>
        /// First step of the staged reveal: after a delay of time, star 0 snaps to starPos with a
        /// near-instant move and grows from 1% to full size over 0.7 s.
        /// </summary>
        private void RevealStar1(float time, Vector3 starPos, Vector3 starOffset) {
			GOTweaker.StartLater(stars[0], time, new GOTweaker.GOTweakerMove(starPos, starPos, .01f, false, GOTweaker.MoveStyle.Linear, "star1", 42));
			GOTweaker.StartLater(stars[0], time, new GOTweaker.GOTweakerGrowScale(stars[0], Vector3.one * .01f, Vector3.one, .7f, 42));
		}

		/// <summary>
		/// Second step: star 0 slides from starPos to half an offset left while star 1 grows in at
		/// half an offset right, so the two stars sit at -0.5 and +0.5 offsets around starPos.
		/// </summary>
		private void RevealStar2(float time, Vector3 starPos, Vector3 starOffset) {
			GOTweaker.StartLater(stars[0], time, new GOTweaker.GOTweakerMove(starPos, starPos - .5f * starOffset, .7f, false, GOTweaker.MoveStyle.Linear, "star2", 43));
			GOTweaker.StartLater(stars[1], time, new GOTweaker.GOTweakerMove(starPos + .5f * starOffset, starPos + .5f * starOffset, .7f, false, GOTweaker.MoveStyle.Linear, "star2", 43));
			GOTweaker.StartLater(stars[1], time, new GOTweaker.GOTweakerGrowScale(stars[1], Vector3.one * .01f, Vector3.one, .7f, 43));
		}

        /// <summary>
        /// Each later step shifts the stars already shown half an offset left and grows the new
        /// star at the right end, giving -1, 0, +1 offsets here and -2 to +2 after RevealStar5.
        /// Each start point is where the previous step left that star, so the steps must run in
        /// order.
        /// </summary>
        private void RevealStar3(float time, Vector3 starPos, Vector3 starOffset) {
            GOTweaker.StartLater(stars[0], time, new GOTweaker.GOTweakerMove(starPos - .5f * starOffset, starPos - 1f * starOffset, .7f, false, GOTweaker.MoveStyle.Linear, "star3", 44));
            GOTweaker.StartLater(stars[1], time, new GOTweaker.GOTweakerMove(starPos + .5f * starOffset, starPos + .0f * starOffset, .7f, false, GOTweaker.MoveStyle.Linear, "star3", 44));
            GOTweaker.StartLater(stars[2], time, new GOTweaker.GOTweakerMove(starPos + 1f * starOffset, starPos + 1f * starOffset, .7f, false, GOTweaker.MoveStyle.Linear, "star3", 44));
            GOTweaker.StartLater(stars[2], time, new GOTweaker.GOTweakerGrowScale(stars[2], Vector3.one * .01f, Vector3.one, .7f, 44));
        }

		/// <summary>
		/// Four stars end at -1.5, -0.5, +0.5 and +1.5 offsets, with star 3 growing in at the
		/// right.
		/// </summary>
		private void RevealStar4(float time, Vector3 starPos, Vector3 starOffset) {
            GOTweaker.StartLater(stars[0], time, new GOTweaker.GOTweakerMove(starPos - 1f * starOffset, starPos - 1.5f * starOffset, .7f, false, GOTweaker.MoveStyle.Linear, "star4", 45));
            GOTweaker.StartLater(stars[1], time, new GOTweaker.GOTweakerMove(starPos + 0f * starOffset, starPos - .5f * starOffset,  .7f, false, GOTweaker.MoveStyle.Linear, "star4", 45));
            GOTweaker.StartLater(stars[2], time, new GOTweaker.GOTweakerMove(starPos + 1f * starOffset, starPos + .5f * starOffset,  .7f, false, GOTweaker.MoveStyle.Linear, "star4", 45));
            GOTweaker.StartLater(stars[3], time, new GOTweaker.GOTweakerMove(starPos + 1.5f * starOffset, starPos + 1.5f * starOffset, .7f, false, GOTweaker.MoveStyle.Linear, "star4", 45));
            GOTweaker.StartLater(stars[3], time, new GOTweaker.GOTweakerGrowScale(stars[3], Vector3.one * .01f, Vector3.one, .7f, 45));
        }

		/// <summary>
		/// Five stars end at -2, -1, 0, +1 and +2 offsets, with star 4 growing in at the right.
		/// </summary>
		private void RevealStar5(float time, Vector3 starPos, Vector3 starOffset) {
            GOTweaker.StartLater(stars[0], time, new GOTweaker.GOTweakerMove(starPos - 1.5f * starOffset, starPos - 2f * starOffset, .7f, false, GOTweaker.MoveStyle.Linear, "star5", 46));
            GOTweaker.StartLater(stars[1], time, new GOTweaker.GOTweakerMove(starPos - .5f * starOffset, starPos - 1f * starOffset, .7f, false, GOTweaker.MoveStyle.Linear, "star5", 46));
            GOTweaker.StartLater(stars[2], time, new GOTweaker.GOTweakerMove(starPos + .5f * starOffset, starPos + 0f * starOffset, .7f, false, GOTweaker.MoveStyle.Linear, "star5", 46));
            GOTweaker.StartLater(stars[3], time, new GOTweaker.GOTweakerMove(starPos + 1.5f * starOffset, starPos + 1f * starOffset, .7f, false, GOTweaker.MoveStyle.Linear, "star5", 46));
            GOTweaker.StartLater(stars[4], time, new GOTweaker.GOTweakerMove(starPos + 2f * starOffset, starPos + 2f * starOffset, .7f, false, GOTweaker.MoveStyle.Linear, "star5", 46));
            GOTweaker.StartLater(stars[4], time, new GOTweaker.GOTweakerGrowScale(stars[4], Vector3.one * .01f, Vector3.one, .7f, 46));
		}

        /// <summary>
        /// One-shot variants: all stars begin at starPos and spread to their final places together
        /// over 0.3 s while growing, instead of arriving one step at a time.
        /// </summary>
        private void Reveal1Star(float time, Vector3 starPos, Vector3 starOffset) {
            GOTweaker.StartLater(stars[0], time, new GOTweaker.GOTweakerMove(starPos, starPos, .01f, false, GOTweaker.MoveStyle.Linear, "star1", 47));
            GOTweaker.StartLater(stars[0], time, new GOTweaker.GOTweakerGrowScale(stars[0], Vector3.one * .01f, Vector3.one, .3f, 47));
        }

        private void Reveal2Stars(float time, Vector3 starPos, Vector3 starOffset) {
            GOTweaker.StartLater(stars[0], time, new GOTweaker.GOTweakerMove(starPos, starPos - .5f * starOffset, .3f, false, GOTweaker.MoveStyle.Linear, "star2", 48));
            GOTweaker.StartLater(stars[1], time, new GOTweaker.GOTweakerMove(starPos, starPos + .5f * starOffset, .3f, false, GOTweaker.MoveStyle.Linear, "star2", 48));
            GOTweaker.StartLater(stars[0], time, new GOTweaker.GOTweakerGrowScale(stars[0], Vector3.one * .01f, Vector3.one, .3f, 48));
            GOTweaker.StartLater(stars[1], time, new GOTweaker.GOTweakerGrowScale(stars[1], Vector3.one * .01f, Vector3.one, .3f, 48));
        }

        /// <summary>
        /// Three stars end at -1, 0 and +1 offsets; star 1 only grows in place.
        /// </summary>
        private void Reveal3Stars(float time, Vector3 starPos, Vector3 starOffset) {
            GOTweaker.StartLater(stars[0], time, new GOTweaker.GOTweakerMove(starPos, starPos - 1f * starOffset, .3f, false, GOTweaker.MoveStyle.Linear, "star3", 49));
            GOTweaker.StartLater(stars[1], time, new GOTweaker.GOTweakerMove(starPos, starPos + 0f * starOffset, .3f, false, GOTweaker.MoveStyle.Linear, "star3", 49));
            GOTweaker.StartLater(stars[2], time, new GOTweaker.GOTweakerMove(starPos, starPos + 1f * starOffset, .3f, false, GOTweaker.MoveStyle.Linear, "star3", 49));
            GOTweaker.StartLater(stars[0], time, new GOTweaker.GOTweakerGrowScale(stars[0], Vector3.one * .01f, Vector3.one, .3f, 49));
            GOTweaker.StartLater(stars[1], time, new GOTweaker.GOTweakerGrowScale(stars[1], Vector3.one * .01f, Vector3.one, .3f, 49));
            GOTweaker.StartLater(stars[2], time, new GOTweaker.GOTweakerGrowScale(stars[2], Vector3.one * .01f, Vector3.one, .3f, 49));
        }

        private void Reveal4Stars(float time, Vector3 starPos, Vector3 starOffset) {
            GOTweaker.StartLater(stars[0], time, new GOTweaker.GOTweakerMove(starPos, starPos - 1.5f * starOffset, .3f, false, GOTweaker.MoveStyle.Linear, "star4", 50));
            GOTweaker.StartLater(stars[1], time, new GOTweaker.GOTweakerMove(starPos, starPos - .5f * starOffset, .3f, false, GOTweaker.MoveStyle.Linear, "star4", 50));
            GOTweaker.StartLater(stars[2], time, new GOTweaker.GOTweakerMove(starPos, starPos + .5f * starOffset, .3f, false, GOTweaker.MoveStyle.Linear, "star4", 50));
            GOTweaker.StartLater(stars[3], time, new GOTweaker.GOTweakerMove(starPos, starPos + 1.5f * starOffset, .3f, false, GOTweaker.MoveStyle.Linear, "star4", 50));
            GOTweaker.StartLater(stars[0], time, new GOTweaker.GOTweakerGrowScale(stars[0], Vector3.one * .01f, Vector3.one, .3f, 50));
            GOTweaker.StartLater(stars[1], time, new GOTweaker.GOTweakerGrowScale(stars[1], Vector3.one * .01f, Vector3.one, .3f, 50));
            GOTweaker.StartLater(stars[2], time, new GOTweaker.GOTweakerGrowScale(stars[2], Vector3.one * .01f, Vector3.one, .3f, 50));
            GOTweaker.StartLater(stars[3], time, new GOTweaker.GOTweakerGrowScale(stars[3], Vector3.one * .01f, Vector3.one, .3f, 50));
        }

		/// <summary>
		/// Five stars spread to -2, -1, 0, +1 and +2 offsets from starPos.
		/// </summary>
		private void Reveal5Stars(float time, Vector3 starPos, Vector3 starOffset) {
            GOTweaker.StartLater(stars[0], time, new GOTweaker.GOTweakerMove(starPos, starPos - 2f * starOffset, .3f, false, GOTweaker.MoveStyle.Linear, "star5", 51));
            GOTweaker.StartLater(stars[1], time, new GOTweaker.GOTweakerMove(starPos, starPos - 1f * starOffset, .3f, false, GOTweaker.MoveStyle.Linear, "star5", 51));
            GOTweaker.StartLater(stars[2], time, new GOTweaker.GOTweakerMove(starPos, starPos + .0f * starOffset, .3f, false, GOTweaker.MoveStyle.Linear, "star5", 51));
            GOTweaker.StartLater(stars[3], time, new GOTweaker.GOTweakerMove(starPos, starPos + 1f * starOffset, .3f, false, GOTweaker.MoveStyle.Linear, "star5", 51));
            GOTweaker.StartLater(stars[4], time, new GOTweaker.GOTweakerMove(starPos, starPos + 2f * starOffset, .3f, false, GOTweaker.MoveStyle.Linear, "star5", 51));
            GOTweaker.StartLater(stars[0], time, new GOTweaker.GOTweakerGrowScale(stars[0], Vector3.one * .01f, Vector3.one, .3f, 51));
            GOTweaker.StartLater(stars[1], time, new GOTweaker.GOTweakerGrowScale(stars[1], Vector3.one * .01f, Vector3.one, .3f, 51));
            GOTweaker.StartLater(stars[2], time, new GOTweaker.GOTweakerGrowScale(stars[2], Vector3.one * .01f, Vector3.one, .3f, 51));
            GOTweaker.StartLater(stars[3], time, new GOTweaker.GOTweakerGrowScale(stars[3], Vector3.one * .01f, Vector3.one, .3f, 51));
            GOTweaker.StartLater(stars[4], time, new GOTweaker.GOTweakerGrowScale(stars[4], Vector3.one * .01f, Vector3.one, .3f, 51));
        }

        /// <summary>
        /// Maps a reward name to a star count, e.g. "CatTier3" gives 3. A string that names no
        /// RewardCategory member makes Enum.Parse throw, and a valid member other than the five
        /// tiers throws NotImplementedException, so -1 is never returned.
        /// </summary>
        private int CatTierToStars(string rewardStr){
            int stars = -1;
            RewardCategory rewardCategory = (RewardCategory) System.Enum.Parse (typeof(RewardCategory), rewardStr);
            switch (rewardCategory) {
                case RewardCategory.CatTier1: stars = 1; break;
                case RewardCategory.CatTier2: stars = 2; break;
                case RewardCategory.CatTier3: stars = 3; break;
                case RewardCategory.CatTier4: stars = 4; break;
                case RewardCategory.CatTier5: stars = 5; break;
                default: throw new NotImplementedException ("unknown case " + rewardCategory);
            }
            return stars;
        }

        void LaunchBoxInSeconds(float secondsUntilLaunch, PrefabID boxID, float killDuration, float soundDelay)
        {
            StartCoroutine(LaunchBox(secondsUntilLaunch, boxID, killDuration, soundDelay));
        }

        /// <summary>
        /// Dispatches GACHA_OPEN soundDelay seconds before the box appears, keeping the total wait
        /// at secondsUntilLaunch; e.g. 2.0 and 0.5 send the event at 1.5 s and spawn the box at 2.0
        /// s.
        /// </summary>
        IEnumerator LaunchBox(float secondsUntilLaunch, PrefabID boxID, float killDuration, float soundDelay)
        {
            yield return new WaitForSeconds(secondsUntilLaunch - soundDelay);

            KoEvents.DispatchEvent("GACHA_OPEN", boxID, 0f);
            yield return new WaitForSeconds(soundDelay);

            LaunchBox(boxID, killDuration);
        }

        /// <summary>
        /// Spawns a box the same way as ChangeCompAndApperate, but leaves its animators running and
        /// gives it a limited lifetime.
        /// </summary>
        void LaunchBox(PrefabID boxID, float killDuration)
        {
            Vector3 pos = boxTransform.position;
            string root = CatPosLookup.GetString(ActorPosition.BoxPos);
            GameObject instance = CatPrefabLoader.Get.LoadPrefabDirect(boxID.ToString());
            // A missing prefab is logged rather than thrown, and mBoxGO then keeps its previous
            // value.
            if (instance != null)
            {
                mBoxGO = (GameObject)Instantiate(instance, pos, Quaternion.identity);
                mBoxGO.transform.SetParent(panel.transform, true);
                mBoxGO.transform.localScale = Vector3.Scale(mBoxGO.transform.localScale, boxTransform.localScale);
                UITools.SetSpriteLayer(mBoxGO, root, 1);
                // Starts at sorting order 1, moves to DialogLayer3 at order 0 after 0.2 s, and
                // destroys itself after killDuration seconds.
                GOTweaker.ChangeLayerInSeconds(mBoxGO, 0.2f, "DialogLayer3", 0, 52);
                GOTweaker.DestroyInSeconds(mBoxGO, killDuration);
            }
            else
            {
                Debug.LogError(string.Format("PrefabLookup return NULL for {0}", boxID));
            }
        }

        void LaunchCatInSeconds(float secondsUntilLaunch, ActorID catID, int starLevel) {
            StartCoroutine(LaunchCat(secondsUntilLaunch, catID, starLevel));
        }

        IEnumerator LaunchCat(float secondsUntilLaunch, ActorID catID, int starLevel){
            yield return new WaitForSeconds(secondsUntilLaunch);
            LaunchCat(catID, starLevel);
        }

        void LaunchCat(ActorID catID, int starLevel) {
            CreateCat(catID, 0, starLevel);
        }

        /// <summary>
        /// Shows the won cat: sends GACHA_OPEN with the star level, sets the title, spawns the cat
        /// at the box and tweens it, then shows the okay button.
        /// </summary>
        void CreateCat(ActorID catID, int sortingWithinLayer, int starLevel){
            KoEvents.DispatchEvent ("GACHA_OPEN", starLevel);

            // Needs mGame set by ChangeCompAndApperate. The entry's name is translated and
            // inserted as the cat parameter of the inventory_get text.
            TickerInit entry = mGame.FindTickerInit (catID);
            title.text = CatLocalizationManager.Get.Translate(GET, new Dictionary<string, string> {
                {"cat", CatLocalizationManager.Get.Translate(entry.name)}
            } );

            Vector3 boxPos = boxTransform.position;
            Vector3 pos = sprite.transform.position;
            // The cat starts at the box's world position and is parented under sprite with that
            // world position kept.
            cat = (GameObject)Instantiate(CatPrefabLoader.Get.LoadPrefabDirect(catID.ToString()), boxPos, Quaternion.identity);
            cat.transform.SetParent(sprite.transform, true);

            // From here boxPos and pos are reused as the local start (300 units below) and end
            // (zero) passed to Oscillate. The vector passed is (0,300,0) divided by sin(pi/4) ≈
            // 0.7071, about (0,424.3,0).
            boxPos = new Vector3(0, -300f, 0);
            pos = Vector3.zero;

            UITools.SetSpriteLayer(cat, "DialogLayer1", sortingWithinLayer);
            // The cat is drawn in DialogLayer1 at first and moved to DialogLayer3 after 0.3 s,
            // keeping the same order within the layer.
            GOTweaker.ChangeLayerInSeconds (cat, .3f, "DialogLayer3", sortingWithinLayer, 53)
                .Oscillate(0.333f, 0.125f, 0.25f, boxPos, (pos-boxPos)/Mathf.Sin(Mathf.PI/4), true, 53);

            // Per-cat scale: Cat0001 gets 100, Cat0002 to Cat0006 get 35, and every other ID gets
            // 30; z stays 1.
            switch(catID)
            {
                case ActorID.Cat0001:
                    cat.transform.localScale = new Vector3(100f, 100f, 1f); break;
                case ActorID.Cat0002:
                case ActorID.Cat0003:
                case ActorID.Cat0004:
                case ActorID.Cat0005:
                case ActorID.Cat0006:
                    cat.transform.localScale = new Vector3(35f, 35f, 1f); break;
                default:
                    cat.transform.localScale = new Vector3(30f, 30f, 1f); break;
            }

			okayButton.gameObject.SetActive(true);

		}

        /// <summary>
        /// Reactivates this popup's GameObject.
        /// </summary>
        public void RecoverClose(){
			gameObject.SetActive (true);
		}


		/// <summary>
		/// If the player holds zero or fewer gacha boxes, the popup closes; otherwise it resets
		/// with the stored IGame for the next box.
		/// </summary>
		public void OkayPressed()
        {
			if (KoSingletonManager<PlayerInfo>.Get.gachaboxes.Count <= 0) {
                AnimateAndClose ();
			} else {
				ChangeCompAndApperate (mGame);
			}
		}
        /// <summary>
        /// Destroys the box and cat, then clears the tweaks on every star and hides it before the
        /// base close, so the next opening starts with no stars shown.
        /// </summary>
        public override void AnimateAndClose() {

            Destroy(mBoxGO);
            Destroy(cat);

            for (int i = 0; i < stars.Length; i++) {
                GOTweaker.ClearAllTweaks (stars [i], true); 
                stars [i].SetActive (false);
            }

            base.AnimateAndClose();
        }

		public void SetReturnValue (object returnValue)
        {
            // The cast throws InvalidCastException if returnValue is not an ICatEntry; the actor
            // ID and boosted star count are stored in fields and logged.
            ICatEntry entry = (ICatEntry)returnValue;
            mSelectCatID = entry.Instance.data.actorID;
            mCatStars = entry.NumberOfBoostedStars;
            Debug.Log(string.Format("The user chose {0} with {1} stars", mSelectCatID, mCatStars));
		}
    }
}
