// Stand-in for UnityEngine.Random: a seedable xorshift128 generator with Unity's rules (value in [0, 1] inclusive, Range's int max exclusive).
// It starts from a fixed seed, so a run is reproducible unless the code seeds it otherwise. As in Unity, the class
// can be instantiated (the game uses instances as extension-method targets), but all its members are static.
namespace UnityEngine
{
    public sealed class Random
    {
        private static uint s0, s1, s2, s3;

        static Random() => InitState(0);

        public static void InitState(int seed)
        {
            s0 = (uint)seed;
            s1 = s0 * 1812433253u + 1u;
            s2 = s1 * 1812433253u + 1u;
            s3 = s2 * 1812433253u + 1u;
        }

        private static uint Next()
        {
            uint t = s0 ^ (s0 << 11);
            s0 = s1;
            s1 = s2;
            s2 = s3;
            s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
            return s3;
        }

        // In [0, 1], both ends included.
        public static float value => (Next() & 0x7FFFFFu) / 8388607f;

        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive) return (int)(minInclusive + Next() % (uint)((long)maxExclusive - minInclusive));
            if (minInclusive > maxExclusive) return (int)(minInclusive - Next() % (uint)((long)minInclusive - maxExclusive));
            return minInclusive;
        }
    }
}
