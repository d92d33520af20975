using System;

namespace Quavarel.Extensions
{
    public static class FloatExtensions
    {
        /// <summary>
        /// Whether value is within epsilon of other.
        /// </summary>
        public static bool EpsilonCompare(this float value, float other, float epsilon)
        {
            return Math.Abs(value - other) <= epsilon;
        }
    }
}
