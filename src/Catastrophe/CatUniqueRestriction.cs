using Quavarel;

namespace Catastrophe {
    /// <summary>
    /// Matches isUnique against the flag in both directions. With false it selects only non-unique
    /// cats; it does not pass everything.
    /// </summary>
    public class CatUniqueRestriction : IRestriction<CatInstance>, IRestriction<IItem> {

        #region Member Variables
        protected bool unique = false;
        #endregion

        #region Constructor Methods
        /// <summary>
        /// ctor for CatUniqueRestriction.
        /// </summary>
        /// <param name="unique">unique flag to test against</param>
        public CatUniqueRestriction(bool unique) {
            this.unique = unique;
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Test if a <see cref="CatInstance"/> is allowed to be used
        /// </summary>
        /// <param name="cat">Cat to test</param>
        /// <returns>Returns true of the cat is allowed to be used; otherwise false</returns>
        public bool CanUseItem(CatInstance cat) {
            return cat.data.isUnique == unique;
        }
        #endregion

        #region IRestriction Interface Methods
        /// <summary>
        /// Test if an <see cref="IItem"/> is allowed to be used
        /// </summary>
        /// <param name="item">Item to be tested</param>
        /// <returns>True if the item is allowed to be used; otherwise false</returns>
        public bool CanUseItem(IItem item) {
            // Non-cat items fail. The flag comparison is duplicated from the overload above.
            return item is CatInstance && (item as CatInstance).data.isUnique == unique;
        }
        #endregion
    }
}
