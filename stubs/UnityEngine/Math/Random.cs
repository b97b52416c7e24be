// Stand-in for UnityEngine.Random (seedable xorshift128 generator).
using System;

namespace UnityEngine
{
	public static class Random
	{
		private static uint s_X;
		private static uint s_Y;
		private static uint s_Z;
		private static uint s_W;
		private static int s_Seed;

		static Random()
		{
			Init(Environment.TickCount);
		}

		public static int seed
		{
			get { return s_Seed; }
			set { Init(value); }
		}

		private static void Init(int value)
		{
			s_Seed = value;
			s_X = (uint)value;
			s_Y = s_X * 1812433253u + 1u;
			s_Z = s_Y * 1812433253u + 1u;
			s_W = s_Z * 1812433253u + 1u;
		}

		private static uint NextUInt()
		{
			uint t = s_X ^ (s_X << 11);
			s_X = s_Y;
			s_Y = s_Z;
			s_Z = s_W;
			s_W = s_W ^ (s_W >> 19) ^ t ^ (t >> 8);
			return s_W;
		}

		// 0..1, both inclusive.
		public static float value
		{
			get { return (NextUInt() & 0x7FFFFF) / 8388607f; }
		}

		// min..max, both inclusive.
		public static float Range(float min, float max)
		{
			return min + value * (max - min);
		}

		// min inclusive, max exclusive; min when they are equal.
		public static int Range(int min, int max)
		{
			if (min == max)
			{
				return min;
			}
			if (min < max)
			{
				return min + (int)(NextUInt() % (uint)(max - min));
			}
			return min - (int)(NextUInt() % (uint)(min - max));
		}

		public static Vector3 insideUnitSphere
		{
			get
			{
				Vector3 v;
				do
				{
					v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
				}
				while (v.sqrMagnitude > 1f);
				return v;
			}
		}

		public static Vector3 onUnitSphere
		{
			get
			{
				Vector3 v;
				do
				{
					v = insideUnitSphere;
				}
				while (v.sqrMagnitude < 1E-06f);
				return v.normalized;
			}
		}
	}
}
