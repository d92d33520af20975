/*
 * Instances are compared only through StringToUInt, so Equals and GetHashCode always agree and an
 * instance works as a dictionary key. The nested Converter lets a type-converter user build one
 * from a string.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Text;

namespace Quavarel
{
    /// <summary>
    /// A string used as a key through its 32-bit hash (FNV-1a of its UTF-8 bytes): two with the
    /// same hash are equal. In JSON it is the plain string.
    /// </summary>
    [TypeConverter(typeof(HashedString.Converter))]
    public class HashedString
    {
        private string mString;

        /// <summary>
        /// Leaves the string null.
        /// </summary>
        public HashedString()
        {
        }

        public HashedString(string value)
        {
            mString = value;
        }

        public string AsString
        {
            get { return mString; }
        }

        public static implicit operator HashedString(string value)
        {
            return new HashedString(value);
        }

        public static uint StringToUInt(string value)
        {
            // This is the FNV-1a offset basis; a null string skips the loop and hashes to it.
            uint hash = 2166136261;
            if (value != null)
            {
                foreach (byte b in Encoding.UTF8.GetBytes(value))
                {
                    // Each byte is XORed in and then multiplied by the FNV prime, and uint
                    // arithmetic wraps modulo 2^32 when unchecked.
                    hash = (hash ^ b) * 16777619;
                }
            }
            return hash;
        }

        public override bool Equals(object obj)
        {
            HashedString other = obj as HashedString;
            // Different strings with the same hash compare equal, while a null or non-HashedString
            // argument is unequal.
            return other != null && StringToUInt(other.mString) == StringToUInt(mString);
        }

        public override int GetHashCode()
        {
            // Hashes above int.MaxValue become negative ints.
            return (int)StringToUInt(mString);
        }

        public override string ToString()
        {
            return mString;
        }

        private class Converter : TypeConverter
        {
            public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
            {
                return sourceType == typeof(string);
            }

            public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
            {
                // Only string sources reach this method, per CanConvertFrom.
                return new HashedString((string)value);
            }
        }
    }
}
