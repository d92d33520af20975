/*
 * Turns pointer events and per-frame time into short, long and repeating presses. OnPointerDown
 * arms the state, Update adds unscaled time and fires the long press and then the repeats, and
 * OnPointerUp fires the short press only when no long press came first. Reset clears the shared
 * timing flags, and SetActiveSibling runs it on every sibling so that switching state mid-hold
 * leaves none of them armed.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace Quavarel.UI
{
    /// <summary>
    /// Press-and-hold handling for a button. A release before longPressSeconds is a short press;
    /// holding that long fires the long press, then the auto-repeat every repeatSeconds until the
    /// release or CancelAutoRepeat. One object may carry several of these, one per named state;
    /// SetActiveSibling enables only the one with that SiblingName.
    /// </summary>
    public class OnButtonHeld : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        [SerializeField]
        private string siblingName;
        [SerializeField]
        private float longPressSeconds = 0.5f;
        [SerializeField]
        private float repeatSeconds = 0.1f;

        public UnityEvent ShortPressEvent = new UnityEvent();
        public UnityEvent LongPressEvent = new UnityEvent();
        public UnityEvent AutoRepeatPressEvent = new UnityEvent();

        /// <summary>
        /// mPressed gates Update; mLongPressed moves Update from timing the long press to
        /// repeating, and stops the release from also counting as a short press.
        /// </summary>
        private bool mPressed;
        private bool mLongPressed;
        private bool mRepeatCancelled;
        private float mHeldTime;
        private float mRepeatTime;

        public string SiblingName { get { return siblingName; } }

        public void SetActiveSibling(string name)
        {
            foreach (OnButtonHeld sibling in GetComponents<OnButtonHeld>())
            {
                sibling.enabled = sibling.siblingName == name;
                sibling.Reset();
            }
        }

        public void Reset()
        {
            mPressed = false;
            mLongPressed = false;
            mRepeatCancelled = false;
            mHeldTime = 0f;
            mRepeatTime = 0f;
        }

        public void CancelAutoRepeat()
        {
            mRepeatCancelled = true;
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (isActiveAndEnabled)
            {
                Reset();
                mPressed = true;
            }
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (mPressed && !mLongPressed && isActiveAndEnabled)
            {
                ShortPressEvent.Invoke();
            }
            // Runs on every release, so the press is always disarmed, even when no short press
            // fired.
            Reset();
        }

        private void Update()
        {
            if (!mPressed)
            {
                return;
            }

            // Unscaled time, so holds are timed the same when Time.timeScale is slowed or zero.
            mHeldTime += Time.unscaledDeltaTime;
            if (!mLongPressed)
            {
                if (mHeldTime >= longPressSeconds)
                {
                    mLongPressed = true;
                    LongPressEvent.Invoke();
                }
            }
            else if (!mRepeatCancelled)
            {
                mRepeatTime += Time.unscaledDeltaTime;
                if (mRepeatTime >= repeatSeconds)
                {
                    // Zeroing drops the overshoot: with repeatSeconds 0.1 and 0.06 s frames, the
                    // count reaches 0.12 on every second frame, so a repeat fires every 0.12 s.
                    // The first repeat also waits a full interval after the long press, because
                    // the frame that fires the long press adds no repeat time.
                    mRepeatTime = 0f;
                    AutoRepeatPressEvent.Invoke();
                }
            }
        }
    }
}
