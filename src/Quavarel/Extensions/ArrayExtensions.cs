using System;
using System.Collections.Generic;

namespace Quavarel.Extensions
{
    public static class ArrayExtensions
    {
        /// <summary>
        /// The items that pass every restriction, in order.
        /// </summary>
        public static T[] FilterInclusively<T>(this T[] items, params IRestriction<T>[] restrictions)
        {
            return Array.FindAll(items, item => Array.TrueForAll(restrictions, r => r.CanUseItem(item)));
        }
    }
}
