/*
 * Wraps a single shared System.Random created once, so every caller draws from the same sequence.
 * NextLong returns a non-negative long below long.MaxValue.
 */
using System;

namespace Quavarel
{
    /// <summary>
    /// The framework's shared random source.
    /// </summary>
    public static class KoRandomizer
    {
        private static readonly Random sRandom = new Random();

        public static int Next()
        {
            return sRandom.Next();
        }

        public static double NextDouble()
        {
            return sRandom.NextDouble();
        }

        public static long NextLong()
        {
            return sRandom.NextInt64();
        }
    }
}
