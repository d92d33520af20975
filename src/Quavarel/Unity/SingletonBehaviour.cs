/*
 * Bridges Unity to a plain-class singleton: Awake fetches, or creates, the PureSingleton instance,
 * and every frame Update forwards Time.deltaTime to it.
 */
using Quavarel.Core;
using UnityEngine;

namespace Quavarel.Unity
{
    public abstract class SingletonBehaviour<T> : KoBaseMonoBehaviour where T : class, ISingleton, new()
    {
        private T mInstance;

        protected SingletonBehaviour()
        {
        }

        protected override void Awake()
        {
            base.Awake();
            mInstance = PureSingleton<T>.Get;
        }

        protected override void Start()
        {
            base.Start();
        }

        void Update()
        {
            if (mInstance != null)
            {
                mInstance.Update(Time.deltaTime);
            }
        }
    }
}
