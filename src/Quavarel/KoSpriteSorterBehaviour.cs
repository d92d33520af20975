/*
 * Keeps a GameObject's renderers sorted by height on screen. Init creates a SpriteSorter once, and
 * each frame Update feeds it the position of this object, or of the followed object, plus a
 * vertical offset. LockAt pins the sort position to a fixed y and stops those updates; nothing
 * here unlocks it again.
 */
namespace Quavarel
{
    using UnityEngine;

    public class KoSpriteSorterBehaviour : KoBaseMonoBehaviour
    {
        private SpriteSorter spriteSorter;

        private bool locked;

        private GameObject followThisGO;

        private Vector3 yOffset;

        public KoSpriteSorterBehaviour()
        {
        }

        protected override void Start()
        {
            base.Start();
            this.Init();
        }

        protected void Init()
        {
            if (this.spriteSorter == null)
            {
                this.locked = false;
                // One sort step per Screen.height/256 pixels, using integer division; for example,
                // 1080/256 gives 4.
                int pixels = Screen.height / 0x100;
                this.spriteSorter = new SpriteSorter(base.gameObject, pixels);
            }
        }

        protected void Update()
        {
            if (!this.locked)
            {
                // Uses this object's own position when no object to follow is set.
                GameObject gameObject = (!(this.followThisGO == null)) ? this.followThisGO : base.gameObject;
                this.spriteSorter.SetPos(gameObject.transform.position + this.yOffset);
            }
        }

        public void LockAt(float yPos)
        {
            // Calling Init here lets LockAt work even before Start has run.
            this.Init();
            GameObject gameObject = (!(this.followThisGO == null)) ? this.followThisGO : base.gameObject;
            Vector3 position = gameObject.transform.position;
            position.y = yPos;
            this.spriteSorter.SetPos(position + this.yOffset);
            this.locked = true;
        }

        public void FollowThisGO(GameObject go)
        {
            this.followThisGO = go;
        }

        public void SetOffset(float yOffset)
        {
            this.yOffset = new Vector3(0f, yOffset, 0f);
        }
    }
}
