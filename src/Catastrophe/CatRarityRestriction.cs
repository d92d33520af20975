using Quavarel;

namespace Catastrophe {
    /// <summary>
    /// Matches the instance's Rarity exactly; it is not an at-least test, so a higher rarity fails
    /// a lower-rarity restriction.
    /// </summary>
    public class CatRarityRestriction : IRestriction<CatInstance>, IRestriction<IItem> {
        #region Member Variables
        /// <summary>
        /// <see cref="CatRarity"/> managed by this restriction.
        /// </summary>
        protected CatRarity rarity;
        #endregion

        #region Constructor Methods
        /// <summary>
        /// ctor of <see cref="CatRarityRestriction"/>
        /// </summary>
        /// <param name="rarity">Rarity to test against</param>
        public CatRarityRestriction(CatRarity rarity) {
            this.rarity = rarity;
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Test if a <see cref="CatInstance"/> is allowed to be used
        /// </summary>
        /// <param name="cat">Cat to test</param>
        /// <returns>Returns true of the cat is allowed to be used; otherwise false</returns>
        public bool CanUseItem(CatInstance cat) {
            // Reads the instance's Rarity property, not the data's defaultRarity;
            // CatDataRarityRestriction is the one for data.
            return cat.Rarity == rarity;
        }
        #endregion

        #region IRestriction Interface Methods
        /// <summary>
        /// Test if an <see cref="IItem"/> is allowed to be used
        /// </summary>
        /// <param name="item">Item to be tested</param>
        /// <returns>True if the item is allowed to be used; otherwise false</returns>
        public bool CanUseItem(IItem item) {
            // Non-cat items fail. The comparison is repeated here, so keep it in step with the
            // overload above.
            return item is CatInstance && (item as CatInstance).Rarity == rarity;
        }
        #endregion
    }
}
