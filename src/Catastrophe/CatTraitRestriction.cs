using System;
using System.Linq;
using Quavarel;

namespace Catastrophe {
    /// <summary>
    /// Passes a cat whose GetTraits() result contains the trait; a cat without traits fails.
    /// </summary>
    public class CatTraitRestriction : IRestriction<CatInstance>, IRestriction<IItem> {
        #region Member Variables
        protected ActorTrait trait;
        #endregion

        #region Constructor Methods
        /// <summary>
        /// ctor for CatTraitRestriction.
        /// </summary>
        /// <param name="trait">Trait to test for</param>
        public CatTraitRestriction(ActorTrait trait) {
            this.trait = trait;
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Test if a <see cref="CatInstance"/> is allowed to be used
        /// </summary>
        /// <param name="cat">Cat to test</param>
        /// <returns>Returns true of the cat is allowed to be used; otherwise false</returns>
        public bool CanUseItem(CatInstance cat) {
            return cat.GetTraits().Contains(trait);
        }
        #endregion

        #region IRestriction Interface Methods
        /// <summary>
        /// Test if an <see cref="IItem"/> is allowed to be used
        /// </summary>
        /// <param name="item">Item to be tested</param>
        /// <returns>True if the item is allowed to be used; otherwise false</returns>
        public bool CanUseItem(IItem item) {
            // Delegates to the CatInstance overload, so that overload is the only place the trait
            // rule lives.
            return item is CatInstance ? CanUseItem(item as CatInstance) : false;
        }
        #endregion
    }
}
