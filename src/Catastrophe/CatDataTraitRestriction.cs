using System;
using System.Linq;
using Quavarel;

namespace Catastrophe {
    /// <summary>
    /// Data-side counterpart that reads the static traits list of CatData.
    /// </summary>
    public class CatDataTraitRestriction : IRestriction<CatData> {
        #region Member Variables
        protected ActorTrait trait;
        #endregion

        #region Constructor Methods
        /// <summary>
        /// ctor for CatDataTraitRestriction.
        /// </summary>
        /// <param name="trait">Trait to test for</param>
        public CatDataTraitRestriction(ActorTrait trait) {
            this.trait = trait;
        }
        #endregion

        #region IRestriction Interface Methods
        /// <summary>
        /// Does the cat pass the trait restriction.
        /// </summary>
        /// <param name="cat">cat to test</param>
        /// <returns>yes if passes, otherwise false.</returns>
        public bool CanUseItem(CatData cat) {
            // The traits list must be non-null for Contains to run.
            return cat.traits.Contains(trait);
        }
        #endregion
    }
}
