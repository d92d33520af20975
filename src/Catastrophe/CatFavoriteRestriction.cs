using System;
using System.Linq;
using Quavarel;
using Quavarel.Managers;

namespace Catastrophe {
    /// <summary>
    /// Passes only cats whose actorID is in the player's favoriteCats list, so favouriting or
    /// unfavouriting a cat changes the result between calls.
    /// </summary>
    public class CatFavoriteRestriction : IRestriction<CatInstance>, IRestriction<IItem> {
        #region Constructor Methods
        /// <summary>
        /// ctor for CatFavoriteRestriction
        /// </summary>
        public CatFavoriteRestriction() { }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Test if a <see cref="CatInstance"/> is allowed to be used
        /// </summary>
        /// <param name="cat">Cat to test</param>
        /// <returns>Returns true of the cat is allowed to be used; otherwise false</returns>
        public bool CanUseItem(CatInstance cat) {
            return KoSingletonManager<PlayerInfo>.Get.favoriteCats.Contains(cat.data.actorID);
        }
        #endregion

        #region IRestriction Interface Methods
        /// <summary>
        /// Test if an <see cref="IItem"/> is allowed to be used
        /// </summary>
        /// <param name="item">Item to be tested</param>
        /// <returns>True if the item is allowed to be used; otherwise false</returns>
        public bool CanUseItem(IItem item) {
            // Anything that is not a CatInstance fails, including null. This repeats the favourite
            // check instead of calling the overload above, so the two must be changed together.
            return item is CatInstance && KoSingletonManager<PlayerInfo>.Get.favoriteCats.Contains((item as CatInstance).data.actorID);
        }
        #endregion
    }
}
