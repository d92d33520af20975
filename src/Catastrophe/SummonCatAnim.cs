using System;
using System.Collections;
using Quavarel;
using UnityEngine;

namespace Catastrophe
{
    /// <summary>
    /// The reveal of a summoned cat: the box glows from its guaranteed rarity up to the cat's
    /// rarity, one step at a time, then the cat appears and the callback runs. Only one plays at a
    /// time; the game is in the SummoningCat phase while it does.
    /// </summary>
    public class SummonCatAnim : KoBaseMonoBehaviour
    {
        public const string SUMMON_ANIM_STEP = "summonAnimStep";
        const float STEP_SECONDS = 0.5f;
        const float REVEAL_SECONDS = 1f;
        const float QUICK_SECONDS = 0.25f;

        private static SummonCatAnim sCurrent;
        private bool mPhasePushed;

        public static SummonCatAnim Create()
        {
            Shutdown();
            sCurrent = new GameObject("SummonCatAnim").AddComponent<SummonCatAnim>();
            return sCurrent;
        }

        public static void Shutdown()
        {
            if (sCurrent)
            {
                Destroy(sCurrent.gameObject);
            }
            sCurrent = null;
        }

        public void StartAnim(ActorID actorID, CatRarity minimumRarity, CatRarity rarity, bool quick, Action onFinished)
        {
            StartCoroutine(Play(actorID, minimumRarity, rarity, quick, onFinished));
        }

        IEnumerator Play(ActorID actorID, CatRarity minimumRarity, CatRarity rarity, bool quick, Action onFinished)
        {
            GamePhases.Get.Push(GamePhase.SummoningCat, true);
            mPhasePushed = true;

            for (CatRarity step = minimumRarity; step <= rarity; step++)
            {
                KoEvents.DispatchEvent(SUMMON_ANIM_STEP, actorID, step);
                yield return new WaitForSeconds(quick ? QUICK_SECONDS : STEP_SECONDS);
            }
            yield return new WaitForSeconds(quick ? QUICK_SECONDS : REVEAL_SECONDS);

            PopPhase();
            if (onFinished != null)
            {
                onFinished();
            }
        }

        void PopPhase()
        {
            if (mPhasePushed)
            {
                mPhasePushed = false;
                GamePhases.Get.Pop(true);
            }
        }

        protected override void OnDestroy()
        {
            PopPhase();
            base.OnDestroy();
        }
    }
}
