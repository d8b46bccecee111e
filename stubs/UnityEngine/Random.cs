// Stand-in for the Unity engine (headless): Random, seedable with InitState.
namespace UnityEngine
{
    public static class Random
    {
        private static System.Random s_random = new System.Random();

        public static void InitState(int seed) => s_random = new System.Random(seed);

        // [0, 1], both ends included.
        public static float value => (float)(s_random.Next(0, 16777217) / 16777216.0);

        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;

        /// <summary>
        /// Returns minInclusive when the bounds are reversed; Unity swaps them instead.
        /// </summary>
        public static int Range(int minInclusive, int maxExclusive) =>
            maxExclusive <= minInclusive ? minInclusive : s_random.Next(minInclusive, maxExclusive);

        public static Vector2 insideUnitCircle
        {
            get
            {
                while (true)
                {
                    var v = new Vector2(Range(-1f, 1f), Range(-1f, 1f));
                    if (v.sqrMagnitude <= 1f) return v;
                }
            }
        }
    }
}
