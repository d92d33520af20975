/*
 * Shows a tap-ability character and collects tap damage while it is on screen. The
 * "buffsReconstructed" event starts ShowAnimation, which runs only when the TapDamage modifier
 * gives positive damage. It plays the jump-in, marks the panel active, and idles while damage
 * stays positive, resetting the tap count every second. It then jumps out and deactivates. Tapped
 * adds damage only while active and under the per-window tap limit, and GetDamage hands over the
 * total and clears it. The Spine prefab is loaded lazily on first access.
 */
using System.Collections;
using UnityEngine;
using Quavarel.Managers;
using Spine.Unity;

namespace Catastrophe
{
    public class TapPanel : Quavarel.KoBaseMonoBehaviour, Quavarel.IEventListener
    {
        [SerializeField]
        protected Transform tapRoot;
        public const string TAP = "Ability_Tap";
        /// <summary>
        /// Taps in the current one-second window; ShowAnimation resets it and Tapped compares it
        /// with the maxTaps static variable.
        /// </summary>
        int taps = 0;

        protected double dealtDamage = 0d;
        protected bool isActive = false;

        protected SkeletonAnimation _tapAnimation;
        /// <summary>
        /// Keeps a second load from starting while the prefab coroutine is still pending.
        /// </summary>
        private bool _tapAnimationLoading = false;
        /// <summary>
        /// The first get starts an asynchronous load, and the property returns null until the load
        /// callback has run.
        /// </summary>
        protected SkeletonAnimation TapAnimation
        {
            get
            {
                if (_tapAnimation == null && !_tapAnimationLoading)
                {
                    _tapAnimationLoading = true;
                    CatPrefabLoader.Get.StartCoroutine(CatPrefabLoader.Get.LoadPrefab("FuryCatBack", (prefab) =>
                        {
                            _tapAnimationLoading = false;
                            var GO = Instantiate(prefab, Vector3.zero, Quaternion.identity);
                            GO.transform.SetParent(tapRoot, false);
                            _tapAnimation = GO.GetComponentInChildren<SkeletonAnimation>();
                            _tapAnimation.transform.localScale = Vector3.one * 25f;
                            GO.SetSpriteLayer("UI");
                        }));
                }
                return _tapAnimation;
            }
        }

        protected override void Start()
        {
            base.Start();
            Quavarel.KoEvents.RegisterEventListener("buffsReconstructed"
                , this
                , (epi) => { StartCoroutine(ShowAnimation()); });
        }

        public void Tapped()
        {
            if (isActive)
            {
                // Starts the attack only if it isn't already playing, so rapid taps don't restart
                // it.
                if(TapAnimation.AnimationName != "Attack")
                    TapAnimation.state.SetAnimation(0, "Attack", false);

                // Taps past maxTaps in the window are still counted but add no damage.
                if (taps < Quavarel.Managers.KoSingletonManager<Quavarel.Managers.StaticVariables>.Get.GetInt("maxTaps"))
                {
                    dealtDamage += CalculateDamage();
                    // dealtDamage is cumulative, so once it is nonzero every counted tap
                    // dispatches the event until GetDamage clears it.
                    if (dealtDamage != 0)
                    {
                        Quavarel.KoEvents.DispatchEvent("ENEMY_TAPPED");
                    }
                }
                taps++;
            }
        }

        protected double CalculateDamage()
        {
            Quavarel.Modifier damageModifier = Quavarel.Managers.KoSingletonManager<ModifierManager>.Get.GetGlobalModifiers("TapDamage");
            // Scales the compounding percent by the enemy group's total health, so damage is a
            // share of that health; with no player info or no group the modifier is used unscaled.
            if (Quavarel.Managers.KoSingletonManager<PlayerInfo>.Exists)
                if (Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.currentEnemyGroup != null)
                    damageModifier.PercentCompounding *= Quavarel.Managers.KoSingletonManager<PlayerInfo>.Get.currentEnemyGroup.TotalHealth;

            return damageModifier.Result;
        }

        public double GetDamage()
        {
            // Returns the pending damage and clears it, so each amount is collected once.
            double collectedDmg = dealtDamage;
            dealtDamage = 0d;
            return collectedDmg;
        }

        protected IEnumerator ShowAnimation()
        {
            WaitForEndOfFrame eof = new WaitForEndOfFrame();
            float phaseTimer = 0f;
            // Reading TapAnimation here may only start the prefab load; while it is still null the
            // whole sequence is skipped for this event.
            if (CalculateDamage() > 0 && isActive == false && TapAnimation != null)
            {
                TapAnimation.gameObject.SetActive(true);
                isActive = true;
                TapAnimation.state.SetAnimation(0, "Jump in", false);
                // Waits until the track reports no animation name, then goes on to the idle phase.
                while (!string.IsNullOrEmpty(TapAnimation.AnimationName))
                {
                    yield return new WaitForEndOfFrame();
                }

                while (CalculateDamage() > 0)
                {
                    if (string.IsNullOrEmpty(TapAnimation.AnimationName))
                    {
                        TapAnimation.state.SetAnimation(0, "Idle", true);
                    }
                    phaseTimer += Time.deltaTime;
                    // Each second of idling opens a new tap window of up to maxTaps damaging taps.
                    if (phaseTimer >= 1f)
                    {
                        taps = 0;
                        phaseTimer = 0f;
                    }
                    yield return eof;
                }

                TapAnimation.state.SetAnimation(0, "Jump out", false);
                while (!string.IsNullOrEmpty(TapAnimation.AnimationName))
                {
                    yield return eof;
                }

                isActive = false;
                TapAnimation.gameObject.SetActive(false);
            }
            yield break;
        }
    }
}
