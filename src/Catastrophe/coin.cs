/*
 * Once clicked, the coin moves each frame toward the GoldIcon object. On arrival it goes back to
 * the local position stored by SetInitialPosition and deactivates itself, so the same object can
 * be shown again.
 */
using UnityEngine;

namespace Catastrophe
{
    /// <summary>
    /// A dropped coin sprite. Touching it sends it flying to the gold counter ("GoldIcon"), where
    /// it disappears.
    /// </summary>
    public class coin : MonoBehaviour
    {
        private const float SPEED = 10f;

        private Vector3 mInitialPosition;
        private bool mCollecting;

        public bool Collecting()
        {
            return mCollecting;
        }

        public void SetInitialPosition()
        {
            mInitialPosition = transform.localPosition;
            mCollecting = false;
        }

        private void OnMouseDown()
        {
            mCollecting = true;
        }

        private void Update()
        {
            if (!mCollecting)
            {
                return;
            }
            // The counter is searched for by name every frame; if it is absent, the target is the
            // coin's own position, so the coin counts as arrived and hides at once.
            GameObject counter = GameObject.Find("GoldIcon");
            Vector3 target = counter != null ? counter.transform.position : transform.position;
            transform.position = Vector3.MoveTowards(transform.position, target, SPEED * Time.deltaTime);
            if (transform.position == target)
            {
                mCollecting = false;
                transform.localPosition = mInitialPosition;
                gameObject.SetActive(false);
            }
        }
    }
}
