namespace Quavarel
{
    public static class StringExtensions
    {
        /// <summary>
        /// The string's hash, as HashedString.StringToUInt.
        /// </summary>
        public static uint StringToUInt(this string value)
        {
            return HashedString.StringToUInt(value);
        }
    }
}
