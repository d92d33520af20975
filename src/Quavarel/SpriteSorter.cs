/*
 * Turns a world y position into a sorting order for all renderers under a GameObject. Init maps
 * the camera's visible world height onto Screen.height / pixels steps. SetPos converts a y into a
 * step and writes a sorting order that grows as y falls, touching the renderers only when the step
 * changes.
 */
namespace Quavarel
{
    using UnityEngine;

    public class SpriteSorter
    {
        private RendererCache mRenderCache;

        private int mYValue;

        private float mWorldMinY;

        private float mWorldMaxY;

        private float mWorldToValueY;

        public SpriteSorter()
        {
            this.mRenderCache = null;
        }

        public SpriteSorter(GameObject go, int pixels)
        {
            this.Init(go, pixels);
        }

        public void Init(GameObject go, int pixels)
        {
            this.mRenderCache = new RendererCache(go);
            // -1 is never a valid step here, so the SetPos call in Init always writes the order.
            this.mYValue = -1;
            // The camera's screen bounds are captured only once here, so later camera moves or
            // screen resizes do not change the mapping.
            this.mWorldMinY = Camera.main.ScreenToWorldPoint(Vector3.zero).y;
            this.mWorldMaxY = Camera.main.ScreenToWorldPoint(new Vector3((float)Screen.width, (float)Screen.height, 0f)).y;
            // Example: a height of 1080 with pixels of 4 gives 270 steps; over a visible world
            // span of 10 units that is 27 steps per unit.
            this.mWorldToValueY = (float)Screen.height / (float)pixels / (this.mWorldMaxY - this.mWorldMinY);
            this.SetPos(go.transform.position);
        }

        public void SetPos(Vector3 pos)
        {
            // Truncates, so with 27 steps per unit a y of minY+2.5 gives step 67.
            int step = (int)((pos.y - this.mWorldMinY) * this.mWorldToValueY);
            if (step != this.mYValue)
            {
                this.mYValue = step;
                // Continuing the example, step 67 gives (1080-67)*10 = 10130; lower objects get a
                // higher order and draw on top.
                KoRenderTools.SetRenderOrder(this.mRenderCache.Renderers, (Screen.height - this.mYValue) * 10);
            }
        }
    }
}
