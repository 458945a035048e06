// Stand-in for UnityEngine.Random: Unity's xorshift128 generator, seeded by InitState (seed 0 until then), state get/set.
using System;

namespace UnityEngine
{
	public static class Random
	{
		public struct State
		{
			internal uint s0, s1, s2, s3;
		}

		static State s_state = Seeded(0);

		static State Seeded(int seed)
		{
			State s = new State { s0 = (uint)seed };
			s.s1 = s.s0 * 1812433253u + 1;
			s.s2 = s.s1 * 1812433253u + 1;
			s.s3 = s.s2 * 1812433253u + 1;
			return s;
		}

		public static void InitState(int seed) => s_state = Seeded(seed);

		public static State state { get => s_state; set => s_state = value; }

		static uint Next()
		{
			uint t = s_state.s0 ^ (s_state.s0 << 11);
			s_state.s0 = s_state.s1;
			s_state.s1 = s_state.s2;
			s_state.s2 = s_state.s3;
			return s_state.s3 = s_state.s3 ^ (s_state.s3 >> 19) ^ t ^ (t >> 8);
		}

		public static float value => (Next() & 0x7FFFFF) / 8388607f;

		public static float Range(float min, float max) => min + (max - min) * value;

		public static int Range(int min, int max)
		{
			if (min == max)
			{
				return min;
			}
			long r = (long)(Next() % (ulong)Math.Abs((long)max - min));
			return (int)(min < max ? min + r : min - r);
		}
	}
}
