using System.Collections.Generic;

namespace Quavarel
{
    /// <summary>
    /// A node of a value dependency graph. Marking a node dirty marks every node computed from it,
    /// so those recompute on their next read.
    /// </summary>
    public abstract class DependencyValue
    {
        protected bool mDirty = true;
        private readonly List<DependencyValue> mDependants = new List<DependencyValue>();

        public uint ID { get; private set; }

        protected DependencyValue(List<DependencyValue> dependencies, uint id)
        {
            ID = id;
            if (dependencies != null)
            {
                for (int i = 0; i < dependencies.Count; i++)
                {
                    dependencies[i].mDependants.Add(this);
                }
            }
        }

        /// <summary>Marks this node and everything computed from it for recomputation.</summary>
        public void Dirty()
        {
            mDirty = true;
            DirtyDependants();
        }

        /// <summary>Dirties this node (a computed one also the nodes it is computed from) and its dependants.</summary>
        internal virtual void MarkForRebuild()
        {
            Dirty();
        }

        protected void DirtyDependants()
        {
            for (int i = 0; i < mDependants.Count; i++)
            {
                mDependants[i].Dirty();
            }
        }
    }
}
