using System;

namespace Quavarel
{
    /// <summary>
    /// A value that may be absent, as a class so data files can hold it: a number in JSON becomes
    /// a KoNullable holding it (through the implicit conversion), a JSON null stays a null
    /// reference. Compares as a T? (no value compares as null).
    /// </summary>
    public class KoNullable<T> where T : struct
    {
        protected T value;
        protected bool hasValue;

        public KoNullable()
        {
        }

        public KoNullable(T value)
        {
            this.value = value;
            hasValue = true;
        }

        public bool HasValue
        {
            get { return hasValue; }
        }

        /// <summary>Throws when there is no value, as Nullable does.</summary>
        public T Value
        {
            get
            {
                if (!hasValue)
                {
                    throw new InvalidOperationException("KoNullable has no value");
                }
                return value;
            }
        }

        public static implicit operator KoNullable<T>(T value)
        {
            return new KoNullable<T>(value);
        }

        public static implicit operator T?(KoNullable<T> nullable)
        {
            return ReferenceEquals(nullable, null) || !nullable.hasValue ? (T?)null : nullable.value;
        }

        public override string ToString()
        {
            return hasValue ? value.ToString() : string.Empty;
        }
    }
}
