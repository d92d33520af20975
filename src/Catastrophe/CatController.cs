/*
 * The mouse handlers tell a tap from a drag by how far the pointer moved. Releasing after a drag
 * reports the nearest place and the leftover offset to the Ticker. After that, LateUpdate reads
 * the cat's TickerSave each frame and keeps the figure at that place plus the offset, so a drop
 * stays where it was let go.
 */
using System.Collections.Generic;
using Quavarel;
using Quavarel.Managers;
using UnityEngine;

namespace Catastrophe
{
    /// <summary>
    /// The clickable cat figure in the arena. A tap selects the cat and triggers its tap action;
    /// dragging moves it, and letting go settles it at the nearest free cat position (or its own).
    /// </summary>
    public class CatController : KoBaseMonoBehaviour
    {
        /// <summary>
        /// Screen pixels the pointer must travel from the press before it counts as a drag; a
        /// smaller move is released as a tap and leaves the cat where it is.
        /// </summary>
        private const float DRAG_START_PIXELS = 10f;

        private Vector3 mDownPosition;
        private bool mDragging;

        public bool CatHasBeenClicked { get; private set; }
        public bool CatSelected { get; set; }

        /// <summary>
        /// Found anew on each read from the parent CatUI; without one it is null, and selecting,
        /// tapping and dropping then do nothing.
        /// </summary>
        private ITickerButtonHandler Handler
        {
            get
            {
                CatUI catUI = GetComponentInParent<CatUI>();
                return catUI != null ? catUI.ButtonHandler : null;
            }
        }

        /// <summary>Shows the crit marker on every cat (debug), as the crit tutorial does.</summary>
        public static void AddAllCritIcons()
        {
            KoEvents.DispatchEvent(Ticker.DIALOGUE_SHOW_CRIT_ICON);
        }

        /// <summary>Between drags the figure stands at its cat's place, plus the offset it was let go at.</summary>
        private void LateUpdate()
        {
            // Skipped while dragging, so the figure follows the pointer instead of snapping back.
            if (mDragging || Handler == null)
            {
                return;
            }
            TickerSave save = KoSingletonManager<PlayerInfo>.Get.tickerSaves.Find(Handler.GetTicker().IsThisYourSave);
            Transform place = save != null ? CatPosLookup.GetObj(save.actorPos) : null;
            if (place != null)
            {
                transform.position = place.position + new Vector3(save.userOffsetX, save.userOffsetY, 0f);
            }
        }

        public void PerformSelect()
        {
            if (Handler != null)
            {
                CatSelected = true;
                Handler.ClickToSelect();
            }
        }

        public void PerformTapAction()
        {
            if (Handler != null)
            {
                Handler.ClickForTapAction();
            }
        }

        public void HandleOnMouseDown()
        {
            CatHasBeenClicked = true;
            mDragging = false;
            mDownPosition = Input.mousePosition;
        }

        public void HandleOnMouseDrag()
        {
            // Once past the threshold the drag stays on until release, even if the pointer comes
            // back.
            if (!mDragging && (Input.mousePosition - mDownPosition).magnitude > DRAG_START_PIXELS)
            {
                mDragging = true;
            }
            if (mDragging && Camera.main != null)
            {
                Vector3 world = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                // Only x and y follow the pointer; the figure keeps its own z.
                transform.position = new Vector3(world.x, world.y, transform.position.z);
            }
        }

        public void HandleOnMouseUp()
        {
            CatHasBeenClicked = false;
            if (!mDragging || Handler == null)
            {
                return;
            }
            mDragging = false;

            Ticker ticker = Handler.GetTicker();
            // The free places, and the cat's own.
            List<ActorPosition> places = new List<ActorPosition>(KoSingletonManager<MainGameBehaviour>.Get.mMainGame.GetAvailableCatPositions());
            // The cat's own place is added so that a short drop can return it there.
            places.Add(KoSingletonManager<PlayerInfo>.Get.tickerSaves.Find(ticker.IsThisYourSave).actorPos);
            ActorPosition nearest = ActorPosition.NotSet;
            float nearestDistance = float.MaxValue;
            Vector3 nearestPosition = Vector3.zero;
            foreach (ActorPosition pos in places)
            {
                Transform place = CatPosLookup.GetObj(pos);
                if (place != null)
                {
                    // Squared distance gives the same order as distance.
                    float distance = (place.position - transform.position).sqrMagnitude;
                    if (distance < nearestDistance)
                    {
                        nearest = pos;
                        nearestDistance = distance;
                        nearestPosition = place.position;
                    }
                }
            }
            // If no place has a transform nothing is reported, and the next LateUpdate puts the
            // figure back at its saved place.
            if (nearest != ActorPosition.NotSet)
            {
                // The offset is the drop point minus the chosen place: dropping at (2.3, 0.6)
                // nearest a place at (2, 1) gives (0.3, −0.4), which LateUpdate adds back.
                ticker.Moved(nearest, transform.position.x - nearestPosition.x, transform.position.y - nearestPosition.y);
                ticker.DragCompleted();
                KoEvents.DispatchEvent("stoppedDraggingCat");
            }
        }
    }
}
