using System.Collections.Generic;

namespace Quavarel
{
    /// <summary>
    /// A lock that several holders can take at once; it is locked while any holder has it.
    /// </summary>
    public class MultiLock
    {
        private HashSet<object> mHolders = new HashSet<object>();

        public bool IsLocked
        {
            get { return mHolders.Count > 0; }
        }

        /// <summary>
        /// False if this holder already has it.
        /// </summary>
        public bool Lock(object holder)
        {
            return mHolders.Add(holder);
        }

        public void Unlock(object holder)
        {
            mHolders.Remove(holder);
        }
    }
}
