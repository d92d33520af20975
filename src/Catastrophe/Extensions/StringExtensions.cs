using System;

namespace Catastrophe.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// StringTools.ParseEnum as an extension: a failed parse logs and gives the fallback.
        /// </summary>
        public static TEnum ParseEnum<TEnum>(this string value, TEnum? fallback) where TEnum : struct, IComparable, IConvertible, IFormattable
        {
            return StringTools.ParseEnum(value, fallback);
        }
    }
}
