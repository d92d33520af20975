using UnityEngine;

namespace Quavarel.UI
{
    /// <summary>
    /// A caller's hold on one spawn. Yielding it in a coroutine waits until the entity is gone
    /// (or the spawn failed). The entity stays readable after it is gone, for its return values.
    /// </summary>
    public class UIHandle : CustomYieldInstruction
    {
        public readonly IUIPrototype prototype;
        public int layerZ;

        private bool mEnded;

        public UIHandle(IUIPrototype prototype)
        {
            this.prototype = prototype;
        }

        public UIEntityBase entity { get; private set; }

        /// <summary>True from the spawn until the entity is despawned or destroyed.</summary>
        public bool isAlive { get { return !mEnded && entity; } }

        public override bool keepWaiting { get { return !mEnded && (entity is null || entity); } }

        internal void Attach(UIEntityBase spawned)
        {
            entity = spawned;
        }

        internal void End()
        {
            mEnded = true;
        }
    }
}
