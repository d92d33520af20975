using System;
using System.Collections;
using System.Collections.Generic;

namespace Quavarel.Store
{
    /// <summary>
    /// Where validated real-money purchases wait until the game hands them out.
    /// </summary>
    public interface IPurchaseInventory
    {
        bool IsInitialized { get; }

        /// <summary>
        /// Coroutine: takes the store ids of the purchases not yet handed out and passes them to
        /// the callback.
        /// </summary>
        IEnumerator GetUnusedPurchaseItems(Action<IList<string>> callback);
    }
}
