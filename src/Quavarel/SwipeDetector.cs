using UnityEngine;

namespace Quavarel
{
    /// <summary>
    /// Turns a horizontal drag of at least minDistance pixels into a SWIPE event (parameter: -1
    /// left, 1 right). CancelNextSwipe drops the swipe of the touch in progress (a tap on a cat).
    /// </summary>
    public class SwipeDetector : MonoBehaviour
    {
        public const string SWIPE = "SWIPE";

        private static bool sCancelled;

        [SerializeField]
        private float minDistance = 100f;

        private Vector3 mStart;

        public static void CancelNextSwipe()
        {
            sCancelled = true;
        }

        private void Update()
        {
            if (Input.GetMouseButtonDown(0))
            {
                mStart = Input.mousePosition;
                sCancelled = false;
            }
            else if (Input.GetMouseButtonUp(0))
            {
                float distance = Input.mousePosition.x - mStart.x;
                if (!sCancelled && Mathf.Abs(distance) >= minDistance)
                {
                    KoEvents.DispatchEvent(SWIPE, distance < 0f ? -1 : 1);
                }
                sCancelled = false;
            }
        }
    }
}
