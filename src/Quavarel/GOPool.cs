using System.Collections.Generic;
using Catastrophe;
using UnityEngine;

namespace Quavarel
{
    /// <summary>
    /// Reuses instances of one prefab: Create hands out an idle instance (or a new one), Recycle
    /// deactivates it and keeps it for the next Create.
    /// </summary>
    public class GOPool
    {
        private readonly GameObject mPrefab;
        private readonly Stack<GameObject> mIdle = new Stack<GameObject>();

        public GOPool(GameObject prefab)
        {
            mPrefab = prefab;
        }

        /// <summary>An active instance; addedNew tells whether it had to be made.</summary>
        public GameObject Create(out bool addedNew)
        {
            while (mIdle.Count > 0)
            {
                GameObject go = mIdle.Pop();
                if (go)
                {
                    go.SetActive(true);
                    addedNew = false;
                    return go;
                }
            }
            addedNew = true;
            return Object.Instantiate(mPrefab);
        }

        public void Prefill(int count)
        {
            for (int i = 0; i < count; i++)
            {
                GameObject go = Object.Instantiate(mPrefab);
                go.SetActive(false);
                mIdle.Push(go);
            }
        }

        public void Recycle(GameObject go)
        {
            GOTweaker.ForgetAbout(go);
            go.SetActive(false);
            mIdle.Push(go);
        }

        public void RecycleInSeconds(GameObject go, float seconds, int tweakID)
        {
            GOTweaker.PerformActionInSeconds(go, seconds, tweakID, Recycle);
        }
    }
}
