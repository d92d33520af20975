using System;
using System.Collections.Generic;

namespace Quavarel
{
    /// <summary>
    /// A value in the dependency graph. A leaf holds what SetValue gave it; a computed node runs its
    /// function over its dependencies when read while dirty, and caches the result.
    /// </summary>
    public class DependencyStruct<T> : DependencyValue
    {
        private readonly List<DependencyValue> mDependencies;
        private readonly Func<List<DependencyValue>, T> mCompute;
        private T mValue;

        public DependencyStruct(List<DependencyValue> dependencies, Func<List<DependencyValue>, T> compute, uint id)
            : base(dependencies, id)
        {
            mDependencies = dependencies ?? new List<DependencyValue>();
            mCompute = compute;
        }

        public T GetValue()
        {
            if (mDirty && mCompute != null)
            {
                mValue = mCompute(mDependencies);
                mDirty = false;
            }
            return mValue;
        }

        /// <summary>Stores a value; dependants are dirtied only when it changed.</summary>
        public void SetValue(T value)
        {
            bool changed = !EqualityComparer<T>.Default.Equals(mValue, value) || mDirty;
            mValue = value;
            mDirty = false;
            if (changed)
            {
                DirtyDependants();
            }
        }

        /// <summary>Makes this value and every value it is computed from recompute on their next read.</summary>
        public void ForceRebuild()
        {
            MarkForRebuild();
        }

        internal override void MarkForRebuild()
        {
            foreach (DependencyValue dependency in mDependencies)
            {
                dependency.MarkForRebuild();
            }
            Dirty();
        }
    }
}
