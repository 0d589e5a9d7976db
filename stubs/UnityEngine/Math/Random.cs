// Stand-in for UnityEngine.Random (the engine is not available here): the members the game calls.
using System;

namespace UnityEngine
{
    public static class Random
    {
        static System.Random generator = new System.Random();

        /// <summary>A new run of the engine stand-in starts from the same numbers (EngineStandIn.Reset).</summary>
        internal static void Reset() => generator = new System.Random(0);

        // In [0, 1], both ends included, as in Unity.
        public static float value => generator.Next(0, 16777217) / 16777216f;

        // In [minInclusive, maxInclusive].
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        // In [minInclusive, maxExclusive); min when both are equal; the bounds swap roles when max < min.
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive == maxExclusive)
            {
                return minInclusive;
            }
            if (minInclusive < maxExclusive)
            {
                return (int)(minInclusive + (long)(generator.NextDouble() * ((long)maxExclusive - minInclusive)));
            }
            return (int)(minInclusive - (long)(generator.NextDouble() * ((long)minInclusive - maxExclusive)));
        }

        // A point uniformly distributed in the disc of radius 1.
        public static Vector2 insideUnitCircle
        {
            get
            {
                double angle = generator.NextDouble() * 2.0 * Math.PI;
                double radius = Math.Sqrt(generator.NextDouble());
                return new Vector2((float)(radius * Math.Cos(angle)), (float)(radius * Math.Sin(angle)));
            }
        }
    }
}
