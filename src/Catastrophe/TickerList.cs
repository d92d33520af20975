/*
 * Scrolls a vertical ScrollRect so that a ticker row comes into view, on the
 * BRING_TICKER_INTO_VIEW event or a direct call. BringTickerIntoView computes a target normalized
 * position and starts a 0.25 second timer. Update then eases from the start to the target until
 * the timer runs out. If the ticker already lies in the visible range, no scroll starts.
 */
using UnityEngine;
using UnityEngine.UI;
using Quavarel;

namespace Catastrophe
{
    public class TickerList : Quavarel.KoBaseMonoBehaviour, Quavarel.IEventListener
    {
        public const string BRING_TICKER_INTO_VIEW = "BRING_TICKER_INTO_VIEW";

        public GameObject ScrollListGO;

        ScrollRect mScrollRect;

        float mStartExtent;
        float mEndExtent;
        float mAnimTimer;
        float mAnimDuration;

        protected override void Awake()
        {
            base.Awake();
            KoEvents.RegisterEventListener(BRING_TICKER_INTO_VIEW, this, OnBringTickerIntoView);

            mScrollRect = ScrollListGO.GetComponent<ScrollRect>();
            mAnimTimer = 0f;
            mAnimDuration = 0.25f;
        }

        public void OnBringTickerIntoView(Quavarel.EventParamsInfo epi)
        {
            BringTickerIntoView(epi.GetParameter<int>(0, 0));
        }

        public void BringTickerIntoView(int tickerIndex)
        {
            mStartExtent = mScrollRect.verticalNormalizedPosition;

            float visibleTickers = CalcVisibleTickers();
            float height = 1f / (23f - visibleTickers); // share of the scroll range occupied by one ticker
            float offset = height * 0.25f; // keep the ticker this far from the top or bottom
            float min = mStartExtent;
            // Position of the last fully visible row, below the current top.
            float max = mStartExtent - (visibleTickers - 1) * height;
            // Ticker position with 1 at the top; e.g. 5.5 visible gives height 1/17.5 ≈ 0.057, so
            // ticker 4 sits at ≈ 0.771.
            float extent = 1f - tickerIndex * height;
            
            // Ticker above the view: scroll up to it, with three offsets of margin.
            if (extent > min)
            {
                mEndExtent = extent + 3 * offset;
                mAnimTimer = mAnimDuration;
            }
            else if (extent < max)
            {
                // Ticker below the view: aim so that it becomes the last visible row, with the
                // margin tripled for indices below 23.
                if (tickerIndex < 23)
                {
                    offset *= 3;
                }

                mEndExtent = extent + (visibleTickers - 1) * height - offset;
                mAnimTimer = mAnimDuration;
            }

            // Keeps the target within the scroll range 0 to 1; when neither branch ran the timer
            // isn't restarted, so nothing moves.
            mEndExtent = Mathf.Clamp01(mEndExtent);
        }

        float CalcVisibleTickers()
        {
            float visible = 5.5f;
            switch (Quavarel.AspectRatioMover.CalcClosestAspect(0f))
            {
                case AspectRatio.Landscape_16_10:
                case AspectRatio.Landscape_4_3:
                    visible = 6f;
                    break;
                case AspectRatio.Landscape_16_9:
                    visible = 5.5f;
                    break;
            }
            return visible;
        }

        void Update()
        {
            if (mAnimTimer > 0)
            {
                mAnimTimer -= Time.deltaTime;
                // progress rises from 0 to 1 as the timer falls from mAnimDuration to 0, then is
                // reshaped to accelerate and decelerate.
                float progress = Mathf.Clamp01(1f - mAnimTimer / mAnimDuration);
                progress = GOTweaker.AdjustExtent(progress, GOTweaker.MoveStyle.AccAndDec);

                float curr = mStartExtent + (mEndExtent - mStartExtent) * progress;
                mScrollRect.verticalNormalizedPosition = curr;
            }
        }
    }

}
