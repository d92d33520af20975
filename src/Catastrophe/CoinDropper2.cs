/*
 * Spawns animated coin stacks that are steered toward the gold icon, and credits soft currency
 * when each stack is collected. The Get property lazily creates a singleton GameObject and runs
 * Initialize, which loads the coin and sensor prefabs and allocates the five stack slots. Spawn
 * splits the gold evenly over distinct random slots, and SpawnStack builds or reuses each stack
 * with its sensor child, plays the launch animation and tweens it toward the icon. CollectStack,
 * reached from CollectStackAt or when SpawnStack reuses a still-active slot, deactivates the stack
 * and pays out its value. The static Update has to be driven from outside to tick the glow
 * cooldown and hide the collect glow while the arena is obstructed.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;
using Quavarel;
using Quavarel.Managers;

namespace Catastrophe
{

    public class CoinDropper2 : MonoBehaviour
	{

		private static CoinDropper2 _instance;

		/// <summary>
		/// Size of mCoinStacks and of the slot list SpawnCoins draws from; highStackLaunchAnimNames
		/// is indexed by the same slot numbers.
		/// </summary>
		private const int MAX_NUM_EXPLOSIONS = 5;
		/// <summary>
		/// Cooldown that CreateCollectGlow puts on mCollectGlowTimer; another glow is shown only
		/// after Update has counted the timer down to zero or below.
		/// </summary>
		private const float MIN_TIME_BETWEEN_COLLECT_GLOWS = 1.0f;
		/// <summary>
		/// Length in seconds of the tween that moves a stack, which starts 0.4 seconds after the
		/// stack spawns.
		/// </summary>
		private const float GLOW_SPAWN_DELAY = .300f;

		private GameObject mCoinPrefab;
		private GameObject mSensorPrefab;

		/// <summary>
		/// Per-slot record: the stack object, the gold it will pay, and whether it is still waiting
		/// to be collected.
		/// </summary>
		private class CoinsStackData
		{
			public GameObject go;
			public double value;
			public bool active;
		};

		/// <summary>
		/// One entry per slot, null until that slot is first used; entries are reused by later
		/// spawns rather than replaced.
		/// </summary>
		private CoinsStackData[] mCoinStacks;
		private GameObject mCoinExplosionGO;
		private GameObject mCollectGlowGO;

		/// <summary>
		/// Parent for every created or reset object, read from the DogFXArea1 entry of CatPosLookup
		/// during Initialize; it is null if no lookup is enabled at that moment.
		/// </summary>
		private Transform mParent;

		/// <summary>
		/// Scale applied to coin objects; SpawnCoins sets it to 185 before it creates any stack.
		/// </summary>
		private float mScale = 100f;
		private float mCollectGlowTimer;

		private IGlobalUI mGlobalUI;

		private Vector3 hackOffset = new Vector3(0f, 0f, 0f);

		/// <summary>
		/// Sorting layers passed to UITools.SetSpriteLayer: a stack starts in front of the dog and
		/// is moved in front of the cats half a second later.
		/// </summary>
		private string mLayerInFrontOfDog = "Layer05";
		private string mLayerInFrontOfCats = "Layer01";

		private String cAnimBankGlow = "Bank_Glow";
		private String cAnimExplosionGlow = "Coin_Explosion_Glow";

		/// <summary>
		/// Indexed by slot number, so it needs at least MAX_NUM_EXPLOSIONS entries.
		/// </summary>
		private String[] highStackLaunchAnimNames = new String[]{"Coin_Explosion_1", "Coin_Explosion_2", "Coin_Explosion_3", "Coin_Explosion_4", "Coin_Explosion_5"};

		/// <summary>
		/// The first access creates the object, adds this component and runs Initialize, so every
		/// static entry point loads the prefabs exactly once.
		/// </summary>
		public static CoinDropper2 Get
		{
			get
			{
				if (_instance == null)
				{
					var go = new GameObject("CoinDropper2");
					_instance = go.AddComponent<CoinDropper2>();
					_instance.Initialize();
				}
				return _instance;
			}
		}

        /// <summary>
        /// Does nothing until the singleton exists, so calling it before any spawn is harmless.
        /// </summary>
        public static void Update(float timeDelta)
		{
			if (_instance != null)
			{
				_instance.UpdateInternal(timeDelta);
			}
		}

		/// <summary>
		/// Releases both glow objects and each slot's stack object and clears the slots; it depends
		/// on Initialize having allocated mCoinStacks.
		/// </summary>
		public void OnDestroy()
		{
			GOTweaker.DestroyGO(ref mCoinExplosionGO);
			GOTweaker.DestroyGO(ref mCollectGlowGO);

			for (int i = 0; i < mCoinStacks.Length; ++i)
			{
				var stack = mCoinStacks[i];
				if (stack != null)
				{
					GOTweaker.DestroyGO(ref stack.go);
					mCoinStacks[i] = null;
				}
			}
		}

		public void Initialize()
		{
			// Both prefabs are loaded by their PrefabID names; the coin prefab serves the stacks,
			// the start explosion glow and the collect glow alike.
			mCoinPrefab = CatPrefabLoader.Get.LoadPrefabDirect(PrefabID.CoinStacks2.ToString());
			mSensorPrefab = CatPrefabLoader.Get.LoadPrefabDirect(PrefabID.CoinStackSensor.ToString());

			mCoinStacks = new CoinsStackData[MAX_NUM_EXPLOSIONS];
			mParent = CatPosLookup.GetObj(ActorPosition.DogFXArea1);

			// The launch point is the parent's origin, and every stack and glow starts there.
			mCoinLaunchPosition = Vector3.zero;

			// The scene search runs only while cinema is not already assigned.
			if (cinema == null)
			{
				cinema = UnityEngine.Object.FindObjectOfType<CinematicButton>();
			}
		}

		public static void Spawn(int numExplosions, double goldResult, IGlobalUI globalUI)
		{
			Get.SpawnCoins(numExplosions, goldResult, globalUI);
		}

		private void SpawnCoins(int numExplosions, double goldResult, IGlobalUI globalUI)
		{
			// Zero or negative gold produces nothing: no stack, no glow, and mGlobalUI is not
			// updated.
			if (goldResult <= 0)
			{
				return;
			}
			
			mScale = 185f;
			mGlobalUI = globalUI;

			List<int> possibleStackPos = null;

			// Out-of-range counts are logged; counts above MAX_NUM_EXPLOSIONS are clamped to it,
			// and for counts below 1 the loop below spawns no stack.
			if (numExplosions < 1 ||
			    numExplosions > MAX_NUM_EXPLOSIONS)
			{
				Debug.LogErrorFormat("{0} is an invalid number of coin explotions", numExplosions);
				numExplosions = Math.Min(numExplosions, MAX_NUM_EXPLOSIONS);
			}

			// Each spawn starts again from the full list of five slots.
			possibleStackPos = new List<int>() { 0, 1, 2, 3, 4 };

			var gainModifier = ModifierManager.Get.GetGlobalModifiers ("Gold", ModifierSource.Cats);
			if (gainModifier.Equals (Modifier.Identity ())) {
				possibleStackPos = new List<int>() { 0, 1, 2, 3, 4 };
			}


			// Even split: 1000 gold over 4 explosions gives 250 per stack.
			double goldPerExplosion = (goldResult / numExplosions);
			for (int i = 0; i < numExplosions; ++i)
			{
				// Picks a random remaining slot and removes it, so all stacks in one spawn land in
				// different slots; with 5 left and a random value of 12, 12 % 5 = 2 selects the
				// third remaining slot.
				int stackPosListIndex = (Math.Abs(KoRandomizer.Next()) % possibleStackPos.Count);
				int stackPos = possibleStackPos[stackPosListIndex];
				possibleStackPos.RemoveAt(stackPosListIndex);

				SpawnStack(stackPos, goldPerExplosion);
			}
		
			// The start glow is created once and reused; each spawn moves it to the launch point,
			// plays it, and hands it to SetActiveInSeconds with a one-second delay and false.
			if (mCoinExplosionGO == null)
			{
				mCoinExplosionGO = CreatePrefab (mCoinPrefab, mScale, mLayerInFrontOfDog);
				mCoinExplosionGO.name += "_startGlow";
			}
			
			mCoinExplosionGO.transform.localPosition = mCoinLaunchPosition;
			mCoinExplosionGO.SetActive (true);
			GOTweaker.TriggerAnim (mCoinExplosionGO, cAnimExplosionGlow, false);
			GOTweaker.SetActiveInSeconds (mCoinExplosionGO, 1f, false);
		}

		private Vector3 mCoinLaunchPosition;

		public CinematicButton cinema;

		private void SpawnStack(int stackPos, double goldPerStack)
		{
			// Reusing a slot that is still active collects it first, so the earlier payout is
			// credited before data.value is overwritten.
			var data = mCoinStacks[stackPos];
			if (data == null)
			{
				data = new CoinsStackData();
				mCoinStacks[stackPos] = data;
			}
			else if (data.active)
			{
				AutoCollectStack(stackPos);
			}

			GameObject go = null;
			// A new slot gets a new stack and a new sensor; from here on, go holds the sensor
			// object.
			if (data.go == null)
			{
				data.go = CreatePrefab(mCoinPrefab, mScale, mLayerInFrontOfDog);
				data.go.transform.localPosition = mCoinLaunchPosition;

				go = CreatePrefab(mSensorPrefab, 1f);
				go.name = "sensor";
			}
			else
			{
				// A reused stack has its pending tweaks cleared and is reactivated before deciding
				// whether it can be kept.
				GOTweaker.ClearAllTweaks(data.go, true);
				data.go.SetActive(true);

				// Only objects whose name contains "CoinDrop" are reset in place; any other object
				// is destroyed and rebuilt with a new sensor.
				if (!data.go.name.Contains("CoinDrop"))
				{
					// clean up not-quite-valid pool object
					GameObject.Destroy(data.go);
					data.go = CreatePrefab(mCoinPrefab, mScale, mLayerInFrontOfDog);
					data.go.transform.localPosition = mCoinLaunchPosition;

					go = CreatePrefab(mSensorPrefab, 1f);
					go.name = "sensor";
				}
				else 
				{
					ResetGO(data.go, mScale, mLayerInFrontOfDog);
				}

				// Need to re-activate the sensor, if there is one
				var sensorTransform = data.go.transform.Find("sensor");
				if (sensorTransform != null) 
				{
					go = sensorTransform.gameObject;
					
					// If the we orphaned during the apocalypse and couldn't find our way home, fix that sh-t.
					go.transform.SetParent (null);
					ResetGO (go, 1f);

				}
			}

			// The payout and active flag are set here, and CollectStack can credit this stack from
			// then on.
			data.value = goldPerStack;
			data.active = true;

			var layerName = mLayerInFrontOfDog;

			// TRIGGER THE POP!!! 
			var animName = highStackLaunchAnimNames[stackPos];
			GOTweaker.TriggerAnim(data.go, animName, false);

			Vector3 hackOffset = CalcHackOffset ();

			// Per-slot sensor offsets, each shifted by the same hackOffset; SpawnCoins supplies
			// only slots 0 to 4.
			Vector3 sensor0Pos = new Vector3 (-88.7f, -28.1f, 0f) + hackOffset;
			Vector3 sensor1Pos = new Vector3 (80.2f, -146.8f, 0f) + hackOffset;
			Vector3 sensor2Pos = new Vector3 (22.8f, -86.8f, 0f) + hackOffset;
			Vector3 sensor3Pos = new Vector3 (119.7f, -80.4f, 0f) + hackOffset;
			Vector3 sensor4Pos = new Vector3 (171.1f, -34.3f, 0f) + hackOffset;
			Vector3 sensor5Pos = new Vector3 (107.8f, -13f, 0f) + hackOffset;

			switch (stackPos)
			{
				case 0: go.transform.localPosition = sensor0Pos; break;
				case 1: go.transform.localPosition = sensor1Pos; break;
				case 2: go.transform.localPosition = sensor2Pos; break;
				case 3: go.transform.localPosition = sensor3Pos; break;
				case 4: go.transform.localPosition = sensor4Pos; break;
				case 5: go.transform.localPosition = sensor5Pos; break;
			}

			layerName = mLayerInFrontOfCats;
			// SetParent keeps the world position here, so the offset set above stays measured in
			// mParent's space; the local scale is then overwritten to a tenth of the stack's
			// scale.
			go.transform.SetParent (data.go.transform);
			go.transform.localScale = Vector3.one * .1f;

			// GOTweaker changes the stack's sorting layer to the cats' layer after half a second.
			GOTweaker.ChangeLayerInSeconds (data.go, .5f, layerName);

			// The sensor's CollectableStack carries the slot index used by CollectStack and a
			// TimeLeft of 0.8 seconds that delays the payout when the stack is collected early.
			var collectableStack = go.GetComponent<CollectableStack>();
			collectableStack.GlobalUI = mGlobalUI;

			if (collectableStack == null)
			{
				Debug.LogError("Could not find CollectableStack on " + go.name);
			}
			else
			{
				collectableStack.Reset();
				collectableStack.stackIndex = stackPos;
				collectableStack.touch = false;
				collectableStack.TimeLeft = .8f;
			}

			// The move starts 0.4 seconds after launch and lasts GLOW_SPAWN_DELAY.
			float animDelayInSecs = .4f;
			float tweenInSecs = GLOW_SPAWN_DELAY;
			Vector3 pos = data.go.transform.localPosition;
			var animEndPos = CalcAnimEndPos();
			Vector3 endPos = GetCoinPosition(data.go.transform.parent.GetComponent<RectTransform> ());

			// Shifts the tween target so the launch animation's fixed end point lands on the gold
			// icon: with the stack at the origin and the icon at (200, 700) in parent space, the
			// target is (0,0) + ((200,700) - (-180,720)) = (380, -20).
			Vector3 newendPos = data.go.transform.localPosition + (endPos - animEndPos);
			
            GOTweaker.StartLater (data.go, animDelayInSecs, new GOTweaker.GOTweakerMove(pos, newendPos, tweenInSecs, true, GOTweaker.MoveStyle.Linear, "stack"));

			// Low-end devices skip the collect glow; otherwise a glow is requested 0.5 seconds
			// ahead, subject to the obstruction check and the cooldown.
			if (!LowEndDeviceManager.instance.isLowEndDevice ()) 
			{
				float delay = .5f;
				CreateCollectGlow(delay, true);
			}
		}

		/// <summary>
		/// A wrapper on Unity's GameObject.Instantiate to deal with Electron's crazy parent system
		/// </summary>
		/// <returns>The prefab.</returns>
		/// <param name="prefab">Prefab.</param>
		private GameObject CreatePrefab(GameObject prefab, float scale, string sortLayerName = null)
		{
			var go = UnityEngine.Object.Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
			// Passing false keeps the prefab's local values, so the positions set next are
			// relative to mParent.
			go.transform.SetParent(mParent, false);

			// Placement depends on the object: "CoinDrop" prefabs go to the launch point, objects
			// with a coin component get a random sprite position, RectTransform objects are
			// centred at scale 100, and anything else sits at the origin.
			if (prefab.name.Contains("CoinDrop"))
			{
				go.transform.localPosition = mCoinLaunchPosition;
				go.transform.localScale = Vector3.one * scale;
			}
			else if (go.GetComponent<coin>())
			{ // coin sprites
				Vector3 pos = newSpritePosition();
				
				go.transform.localPosition = pos;
				go.GetComponent<coin>().SetInitialPosition();
				go.transform.localScale = Vector3.one * scale;
			}
			else if (go.GetComponent<RectTransform>())
			{ // number sprite
				RectTransform numDisplay = go.GetComponent<RectTransform>();
				numDisplay.localPosition = new Vector2(0, 0);
				go.transform.localScale = Vector3.one * 100f;
			}
			else
			{ // Electron path
				go.transform.localPosition = Vector3.zero;
				go.transform.localScale = Vector3.one * scale;
			}

			// Objects created without a layer name go on "Effects".
			if (sortLayerName == null) {
				sortLayerName = "Effects";
			}

			UITools.SetSpriteLayer(go, sortLayerName, 0);
			
			return go;
		}

		/// <summary>
		/// Re-parents and repositions an already created object so it can be reused
		/// </summary>
		/// <returns>The object.</returns>
		/// <param name="go">Object to reset.</param>
		private GameObject ResetGO(GameObject go, float scale, string sortLayerName = null)
		{
			go.transform.SetParent(mParent, false);

			// Follows the same placement rules as CreatePrefab for reuse, except that a coin
			// already collecting keeps its position; the scale is applied to every object.
			if (go.name.Contains("CoinDrop"))
			{
				go.transform.localPosition = mCoinLaunchPosition;
			}
			else
			{
				Vector3 pos = newSpritePosition();
				
				if (go.GetComponent<coin>())
				{ // coin sprites
					var comp = go.GetComponent<coin>();
					if (!comp.Collecting())
					{
						go.transform.localPosition = pos;
						go.GetComponent<coin>().SetInitialPosition();
					}
				}
				else
				{
					go.transform.localPosition = pos;
				}
			}

			go.transform.localScale = Vector3.one * scale;

			if (sortLayerName == null) {
				sortLayerName = "Effects";
			}
			
			UITools.SetSpriteLayer(go, sortLayerName, 0);
			
			return go;
		}

		private Vector3 newSpritePosition() {

			// Range with integer bounds excludes the upper one, so i runs from 0 to 7 and each
			// value has its own case.
			int i = UnityEngine.Random.Range (0, 8);
			switch (i) {
			case 0: return new Vector3 (417f, -267f, 0f);
			case 1: return new Vector3 (-212f, -256f, 0f);
			case 2: return new Vector3 (-206f, -267f, 0f);
			case 3: return new Vector3 (-233f, -176f, 0f);
			case 4: return new Vector3 (-30f, -248f, 0f);
			case 5: return new Vector3 (-142f, -234f, 0f);
			case 6: return new Vector3 (284f, -207f, 0f);
			case 7: return new Vector3 (401f, -304f, 0f);
			}
			return new Vector3 (417f, -267f, 0f);
		}
		
		private void AutoCollectStack(int stackPos)
		{
			CollectStack(stackPos, true);
		}

		public static void CollectStackAt(int stackPos)
		{
			Get.CollectStack (stackPos, false);
		}

		public void CollectStack(int stackPos, bool autoCollect)
		{
			if (mCoinStacks == null)
			{
				UnityEngine.Debug.LogError("mCoinStacks is null");
				return;
			}
			if (stackPos >= mCoinStacks.Length)
			{
				UnityEngine.Debug.LogErrorFormat("CollectStack index is {0} but there are only {1} entries", stackPos, mCoinStacks.Length);
				return;
			}

			var data = mCoinStacks[stackPos];
			// Only an active slot pays out, so collecting the same slot again does nothing until
			// it is spawned anew.
			if (data != null && data.active)
			{
				mCoinStacks[stackPos].active = false;

                // Takes the first CollectableStack under the stack, which is the sensor attached
                // in SpawnStack.
                var collectableStack = mCoinStacks[stackPos].go.GetComponentsInChildren<CollectableStack>()[0];
				// An early collect, with TimeLeft still 0.3 for example, credits the gold 0.3
				// seconds later through a coroutine; otherwise the gold is added at once and
				// DONT_TRIGGER_COUNT_ANIM is dispatched. The value is passed as an argument, so
				// zeroing data.value below does not change the delayed payout.
				if (collectableStack.TimeLeft > 0)
				{
					StartCoroutine(AddMoneyInSeconds(data.value, collectableStack.TimeLeft));
				}
				else
				{
					// dispatch event to add gold to player and track it
					KoSingletonManager<PlayerInfo>.Get.AddCurrency (CurrencyType.Soft, data.value);
					KoEvents.DispatchEvent("DONT_TRIGGER_COUNT_ANIM", new object[] { CurrencyType.Soft });
				}

				collectableStack.TimeLeft = 0f;

				mCoinStacks[stackPos].go.SetActive(false);

				data.value = 0;
			}
		}

		private Vector3 CalcHackOffset() 
		{
			return hackOffset;
		}

		private Vector3 CalcHackMoveOffset()
		{
			float a = 1.777777778f; // iPad Air aspect
			float b = 1.25f;		// iPad aspect
			float c = ((float)Screen.width)/((float)Screen.height);
			// p_ratio is 0 at aspect b and 1 at aspect a, and x and y blend linearly between their
			// pairs: at aspect 1.25, x is -17.5, and at 1.777..., x is 51.5; y is 40 either way.
			// Aspects outside that range extrapolate.
			float p_ratio = (c-b)/(a-b); //position on the aspect scale  1.0f = the world designers aspect
			
			float e = 51.5f; // x 7:5 iPad	
			float f = -17.5f; // x 16:9 iPad Air

			float g = 40f; // y 7:5 iPad
			float h = 40f; // y 16:9 iPad Air

			// find the range on the x-axis to position on the y-axis	
			float x = f + p_ratio*(e-f);
			float y = h + p_ratio*(g-h);

			Vector3 add = new Vector3 (-1076f, -21f, 0f) + new Vector3 (x, y, 0f);

			return add;
		}

		private Vector3 CalcAnimEndPos()
		{
			return new Vector3(-180, 720, 0); 
		}

		// To be called from within a specific 2 second animation
		public static void SpawnGlowInSeconds(float secondsDelay, bool checkForObstruction)
		{
			Get.CreateCollectGlow (secondsDelay, checkForObstruction);
		}

		private void CreateCollectGlow(float delay, bool checkForObstruction)
		{
			// When the check is requested and the arena is obstructed, the call returns without
			// touching the cooldown.
			if (checkForObstruction && KoSingletonManager<GlobalUI>.Get.CalcIsArenaObstructed())
			{
				return;
			}

			// Requests made during the cooldown are dropped, not queued.
			if (mCollectGlowTimer <= 0)
			{
				mCollectGlowTimer = MIN_TIME_BETWEEN_COLLECT_GLOWS;

				if (mCollectGlowGO == null)
				{
					// Created once on "DialogLayer3" with DisableMeWhen set to
					// whenMainPanelIsActive; later calls reset the same object.
					mCollectGlowGO = CreatePrefab (mCoinPrefab, mScale, "DialogLayer3");
					mCollectGlowGO.name += "_CollectGlow";

					mCollectGlowGO.AddComponent <DisableMeWhen> ().whenMainPanelIsActive = true;
				}
				else
				{
					ResetGO (mCollectGlowGO, mScale, "DialogLayer3");
				}

				// Placed over the gold icon in its parent's local space.
				mCollectGlowGO.transform.localPosition = GetCoinPosition (mCollectGlowGO.transform.parent.GetComponent<RectTransform> ());
                GOTweaker.TriggerAnim(mCollectGlowGO, cAnimBankGlow, false);
                // SetActiveInSeconds receives the delay plus 1.5 seconds and false.
                GOTweaker.SetActiveInSeconds(mCollectGlowGO, delay + 1.5f, false);

				// With a positive delay the glow is hidden now, scheduled to turn back on after
				// the delay, and COIN_COLLECTED is dispatched at that same moment; with no delay,
				// neither the hide nor the event happens here.
				if (delay > 0) {
					GOTweaker.SetActiveInSeconds (mCollectGlowGO, delay, true);
					mCollectGlowGO.SetActive (false);

					StartCoroutine(CoinCollectSFX (delay));
				}
			}
		}

		private IEnumerator CoinCollectSFX(float delay) {
			yield return new WaitForSeconds (delay);
			KoEvents.DispatchEvent("COIN_COLLECTED", new object[] { false });
		}

		private IEnumerator AddMoneyInSeconds(double amount, float delay)
		{
			// Coroutines run on this component, so the credit happens only if the component is
			// still running when the delay ends.
			yield return new WaitForSeconds(delay);
			
			KoSingletonManager<PlayerInfo>.Get.AddCurrency(CurrencyType.Soft, amount);
		}

		/// <summary>
		/// The "GoldIcon" object, found by name on first use by either position helper and cached
		/// after that.
		/// </summary>
		private GameObject Target;

		/// <summary>
		/// Converts the gold icon's centre to screen space through Camera.main and then into
		/// rectReference's local space, so the result can be used as the localPosition of that
		/// rect's children.
		/// </summary>
		private Vector2 GetCoinPosition(RectTransform rectReference){
			if (Target == null) {
				Target = GameObject.Find ("GoldIcon");
			}

			//Find the Target's center point
			RectTransform tempTransform = Target.GetComponent<RectTransform>();
			Vector2 positionInTarget =  new Vector3(tempTransform.rect.center.x,tempTransform.rect.center.y);
			
			//then find that point in space
			Vector3 worldPos = tempTransform.TransformPoint(positionInTarget);
			
			//and on the screen
			Vector2 screenPos = RectTransformUtility.WorldToScreenPoint(Camera.main, worldPos);
			
			//then translate the screen point into our custom rect
			Vector2 newPos;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(rectReference, screenPos, Camera.main, out newPos);
			
			return newPos;
		}

		private Vector2 GetCanvasPosition(RectTransform rectReference){
			if (Target == null) {
				Target = GameObject.Find ("GoldIcon");
			}

			//this is 100% hardcoded and so will need to be updated if anyone moves goldicon
			//Find the Target's center point
			RectTransform tempTransform = Target.GetComponent<RectTransform>();
			// Same conversion as GetCoinPosition, but starting from a fixed offset from the icon's
			// centre.
			Vector2 positionInTarget = new Vector3 (tempTransform.rect.center.x + -344.95f, tempTransform.rect.center.y + 398);
			
			//then find that point in space
			Vector3 worldPos = tempTransform.TransformPoint(positionInTarget);
			
			//and on the screen
			Vector2 screenPos = RectTransformUtility.WorldToScreenPoint(Camera.main, worldPos);
			
			//then translate the screen point into our custom rect
			Vector2 newPos;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(rectReference, screenPos, Camera.main, out newPos);
			
			return newPos;
		}

		private void UpdateInternal(float timeDelta)
        {
			// Each tick updates the timer first and then the glow's visibility.
			UpdateTimers(timeDelta);
			UpdateCoinVisibility(timeDelta);
		}

		private void UpdateTimers(float timeDelta)
		{
			// The countdown has no floor, so after a long idle the timer is far below zero and the
			// next glow shows at once.
			mCollectGlowTimer -= timeDelta;
		}

		private void UpdateCoinVisibility(float timeDelta)
		{
			// While the arena is obstructed, an active collect glow is switched off each tick;
			// nothing here switches it back on.
			if (KoSingletonManager<GlobalUI>.Get.CalcIsArenaObstructed())
			{
				if (mCollectGlowGO &&
					mCollectGlowGO.activeSelf)
				{
					mCollectGlowGO.SetActive(false);
				}
			}
		}
	}
}
