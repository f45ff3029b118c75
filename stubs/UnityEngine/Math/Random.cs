// Stand-in for UnityEngine's Random (Unity itself is absent): Unity's random helpers backed by System.Random, only the members the game calls.
using System;

namespace UnityEngine
{
    public static class Random
    {
        private static readonly object gate = new object();
        private static int currentSeed = Environment.TickCount;
        private static System.Random generator = new System.Random(currentSeed);

        // Setting the seed restarts the sequence, so the same seed gives the same numbers again.
        public static int seed
        {
            get
            {
                lock (gate)
                {
                    return currentSeed;
                }
            }
            set
            {
                lock (gate)
                {
                    currentSeed = value;
                    generator = new System.Random(value);
                }
            }
        }

        // A float in [0, 1], both ends included.
        public static float value
        {
            get
            {
                lock (gate)
                {
                    return (float)(generator.Next(int.MaxValue) / (double)(int.MaxValue - 1));
                }
            }
        }

        // A float in [min, max], both ends included.
        public static float Range(float min, float max)
        {
            return min + (max - min) * value;
        }

        // An int in [min, max): max is excluded; min is returned when min == max; when min > max the result is in (max, min].
        public static int Range(int min, int max)
        {
            if (min == max)
            {
                return min;
            }
            lock (gate)
            {
                if (min < max)
                {
                    return (int)(min + generator.NextInt64((long)max - min));
                }
                return (int)(min - generator.NextInt64((long)min - max));
            }
        }
    }
}
