// Stand-in for Unity.Mathematics.Random: a seeded xorshift32 generator (a zero seed stays at zero, as in a release build).
namespace Unity.Mathematics
{
    public struct Random
    {
        private uint state;

        public Random(uint seed) { state = seed; }

        /// <summary>Marsaglia's xorshift32 step; returns the state before the step.</summary>
        private uint Next()
        {
            var value = state;
            state ^= state << 13;
            state ^= state >> 17;
            state ^= state << 5;
            return value;
        }

        /// <summary>A number in [0, range) from the high bits of the next state.</summary>
        private uint Below(uint range) => (uint)((Next() * (ulong)range) >> 32);

        public uint NextUInt() => Next() - 1u;
        public uint NextUInt(uint max) => Below(max);
        public int NextInt() => (int)Next() ^ int.MinValue;
        public int NextInt(int max) => max <= 0 ? 0 : (int)Below((uint)max);
        public int NextInt(int min, int max) => max <= min ? min : (int)(min + (long)Below((uint)((long)max - min)));
        public bool NextBool() => (Next() & 1u) == 1u;
        public float NextFloat() => (Next() >> 8) * (1f / 16777216f);
        public float NextFloat(float min, float max) => min + NextFloat() * (max - min);
    }
}
