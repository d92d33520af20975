using UnityEngine;

namespace Quavarel
{
    /// <summary>
    /// Watches the screen shape and sends ASPECT_RATIO_CHANGED when the closest AspectRatio changes.
    /// </summary>
    public class AspectRatioMover : MonoBehaviour
    {
        public const string ASPECT_RATIO_CHANGED = "ASPECT_RATIO_CHANGED";

        private static readonly float[] cRatios = { 5f / 4f, 4f / 3f, 3f / 2f, 16f / 10f, 16f / 9f, 2f, 37f / 18f };

        private AspectRatio mLastAspect;

        /// <summary>
        /// The AspectRatio nearest to aspect (long side over short side); 0 or less means the
        /// current screen.
        /// </summary>
        public static AspectRatio CalcClosestAspect(float aspect = 0f)
        {
            if (aspect <= 0f)
            {
                aspect = (float)Mathf.Max(Screen.width, Screen.height) / Mathf.Max(1, Mathf.Min(Screen.width, Screen.height));
            }

            int best = 0;
            for (int i = 1; i < cRatios.Length; i++)
            {
                if (Mathf.Abs(cRatios[i] - aspect) < Mathf.Abs(cRatios[best] - aspect))
                {
                    best = i;
                }
            }
            return (AspectRatio)best;
        }

        private void Awake()
        {
            mLastAspect = CalcClosestAspect();
        }

        private void Update()
        {
            AspectRatio aspect = CalcClosestAspect();
            if (aspect != mLastAspect)
            {
                mLastAspect = aspect;
                KoEvents.DispatchEvent(ASPECT_RATIO_CHANGED, aspect);
            }
        }
    }
}
