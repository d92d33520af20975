/*
 * Builds a version from a packed uint or a dotted string and prints it back as text. Equality,
 * hashing and the six comparison operators all work on the packed number, and the operators share
 * one null-aware Compare.
 */
using System;

namespace Quavarel
{
    /// <summary>
    /// A version "major.minor.patch" packed in a uint as major &lt;&lt; 24 | minor &lt;&lt; 16 | patch
    /// (e.g. 0x0200000C is 2.0.12). Versions compare by that number; a null version is lower than
    /// any other.
    /// </summary>
    public class Version
    {
        public uint AsUInt { get; private set; }

        public Version(uint version)
        {
            AsUInt = version;
        }

        public Version(string version)
        {
            string[] parts = version.Split('.');
            // Missing minor or patch parts count as 0, so "3" gives 0x03000000 and "2.0.12" gives
            // 0x02000000 | 12 = 0x0200000C; a part that is not a number makes uint.Parse throw.
            AsUInt = (uint.Parse(parts[0]) << 24) | (parts.Length > 1 ? uint.Parse(parts[1]) << 16 : 0) | (parts.Length > 2 ? uint.Parse(parts[2]) : 0);
        }

        public string AsString
        {
            // Reverses the packing, so 0x0200000C prints as 2, 0 and 12.
            get { return string.Format("{0}.{1}.{2}", AsUInt >> 24, (AsUInt >> 16) & 0xFF, AsUInt & 0xFFFF); }
        }

        public override string ToString()
        {
            return AsString;
        }

        public override bool Equals(object obj)
        {
            Version other = obj as Version;
            return other != null && other.AsUInt == AsUInt;
        }

        public override int GetHashCode()
        {
            return AsUInt.GetHashCode();
        }

        private static int Compare(Version a, Version b)
        {
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null))
            {
                // ReferenceEquals is needed here because == on Version would call this method
                // again and recurse. A null version orders below any other, and two nulls count as
                // equal.
                return ReferenceEquals(a, null) ? (ReferenceEquals(b, null) ? 0 : -1) : 1;
            }
            return a.AsUInt.CompareTo(b.AsUInt);
        }

        public static bool operator ==(Version a, Version b) { return Compare(a, b) == 0; }
        public static bool operator !=(Version a, Version b) { return Compare(a, b) != 0; }
        public static bool operator <(Version a, Version b) { return Compare(a, b) < 0; }
        public static bool operator >(Version a, Version b) { return Compare(a, b) > 0; }
        public static bool operator <=(Version a, Version b) { return Compare(a, b) <= 0; }
        public static bool operator >=(Version a, Version b) { return Compare(a, b) >= 0; }
    }
}
