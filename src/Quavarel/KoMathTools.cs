using System;
using Quavarel.Managers;

namespace Quavarel
{
    public static class KoMathTools
    {
        /// <summary>
        /// Calls action for each value of the enum, in declaration order.
        /// </summary>
        public static void EnumForEach<T>(Action<T> action) where T : struct
        {
            foreach (T value in Enum.GetValues(typeof(T)))
            {
                action(value);
            }
        }

        /// <summary>
        /// The comparison (left, right) the operator names, e.g. GreaterThan gives left &gt; right.
        /// </summary>
        public static Func<double, double, bool> GetMathOperator(KoStatManager.Operators op)
        {
            switch (op)
            {
                case KoStatManager.Operators.GreaterThan: return (a, b) => a > b;
                case KoStatManager.Operators.GreaterThanOrEqual: return (a, b) => a >= b;
                case KoStatManager.Operators.LessThan: return (a, b) => a < b;
                case KoStatManager.Operators.LessThanOrEqual: return (a, b) => a <= b;
                case KoStatManager.Operators.Equal: return (a, b) => a == b;
                default: return (a, b) => a != b;
            }
        }
    }
}
