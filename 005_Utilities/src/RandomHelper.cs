using System;

namespace Utilities
{
    public static class RandomHelper
    {
        /// <summary>
        /// Get random value.
        /// </summary>
        public static int Get(int min, int max)
        {
            // max is exclusive, so Get(1, 10) returns 1 to 9. A min above max throws
            // ArgumentOutOfRangeException.
            return RandomGenerator.Next(min, max);
        }

        /// <summary>
        /// Random generator.
        /// </summary>
        public static Random RandomGenerator { get; private set; } = new Random(DateTime.Now.Millisecond ^ Environment.TickCount);
    }
}
