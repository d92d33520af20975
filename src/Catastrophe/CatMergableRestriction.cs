using Quavarel;

namespace Catastrophe {
    /// <summary>
    /// Passes a cat when the inventory holds at least two cats with its actorID at the same boosted
    /// star count.
    /// </summary>
    public class CatMergableRestriction : IRestriction<CatInstance>, IRestriction<IItem> {
        #region Constructor Methods
        /// <summary>
        /// ctor of <see cref="CatMergableRestriction"/>
        /// </summary>
        public CatMergableRestriction() { }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Test if a <see cref="CatInstance"/> is allowed to be used
        /// </summary>
        /// <param name="cat">Cat to test</param>
        /// <returns>Returns true of the cat is allowed to be used; otherwise false</returns>
        public bool CanUseItem(CatInstance cat) {
            bool canMerge = false;

            // Only star counts 1 to 4 are checked, and the loop stops at the first count that has
            // a pair. Two 3-star copies pass; one 2-star and one 3-star copy do not.
            for (int i = 1; i <= 4 && canMerge == false; i++) {
                canMerge = CatInventoryManager.Get.GetItemCount(new CatActorIDRestriction(cat.data.actorID), new CatStarRestriction(i)) >= 2;
            }

            return canMerge;
        }
        #endregion

        #region IRestriction Interface Methods
        /// <summary>
        /// Test if an <see cref="IItem"/> is allowed to be used
        /// </summary>
        /// <param name="item">Item to be tested</param>
        /// <returns>True if the item is allowed to be used; otherwise false</returns>
        public bool CanUseItem(IItem item) {
            // Items that are not a CatInstance fail before the inventory is queried.
            return item is CatInstance && CanUseItem(item as CatInstance);
        }
        #endregion
    }
}
