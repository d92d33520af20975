using Quavarel;

namespace Catastrophe {
    /// <summary>
    /// Matches NumberOfBoostedStars exactly. A 3-star cat fails a 2-star restriction, so to select
    /// "at least N" a caller must test each count.
    /// </summary>
    public class CatStarRestriction : IRestriction<CatInstance>, IRestriction<IItem> {

        #region Member Variables
        protected int stars;    // number of stars to check against
        #endregion

        #region Constructor Methods
        /// <summary>
        /// ctor for CatStarRestriction.
        /// </summary>
        /// <param name="stars">Star count to test against</param>
        public CatStarRestriction(int stars) {
            this.stars = stars;
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Test if a <see cref="CatInstance"/> is allowed to be used
        /// </summary>
        /// <param name="cat">Cat to test</param>
        /// <returns>Returns true of the cat is allowed to be used; otherwise false</returns>
        public bool CanUseItem(CatInstance cat) {
            return cat.NumberOfBoostedStars == stars;
        }

        /// <summary>
        /// Force this restriction to use a certain amount of stars
        /// </summary>
        /// <param name="stars">Number of stars to use</param>
        public void SetStar(int stars) {
            // Changes this instance in place. Every holder of the same restriction object sees the
            // new star count, which lets one object be reused across counts, as in a loop.
            this.stars = stars;
        }
        #endregion

        #region IRestriction Interface Methods
        /// <summary>
        /// Test if an <see cref="IItem"/> is allowed to be used
        /// </summary>
        /// <param name="item">Item to be tested</param>
        /// <returns>True if the item is allowed to be used; otherwise false</returns>
        public bool CanUseItem(IItem item) {
            // Non-cat items fail. The star comparison is duplicated here, not delegated.
            return item is CatInstance && (item as CatInstance).NumberOfBoostedStars == stars;
        }
        #endregion
    }
}
