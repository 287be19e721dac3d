// Stand-in for UnityEngine.Random (Unity engine): a real, deterministic xorshift128 generator, seeded by `seed`.
using System;

namespace UnityEngine
{
	public static class Random
	{
		static uint s0;
		static uint s1;
		static uint s2;
		static uint s3;
		static int currentSeed;

		// Starts from seed 0, so that a run is the same every time unless the game seeds it.
		static Random()
		{
			seed = 0;
		}

		public static int seed
		{
			get { return currentSeed; }
			set
			{
				currentSeed = value;
				s0 = (uint)value;
				s1 = s0 * 1812433253u + 1u;
				s2 = s1 * 1812433253u + 1u;
				s3 = s2 * 1812433253u + 1u;
			}
		}

		static uint Next()
		{
			uint t = s0 ^ (s0 << 11);
			s0 = s1;
			s1 = s2;
			s2 = s3;
			s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
			return s3;
		}

		// A float in 0..1, both ends included.
		public static float value
		{
			get { return (Next() & 0x7FFFFFu) / 8388607f; }
		}

		// An int from min (included) to max (excluded); min itself when they are equal.
		public static int Range(int min, int max)
		{
			if (min == max)
			{
				return min;
			}
			if (min < max)
			{
				return (int)(min + Next() % (uint)((long)max - min));
			}
			return (int)(min - Next() % (uint)((long)min - max));
		}

		// A float from min to max, both ends included.
		public static float Range(float min, float max)
		{
			float t = value;
			return min + (max - min) * t;
		}

		// A point inside the circle of radius 1, evenly spread over its area.
		public static Vector2 insideUnitCircle
		{
			get
			{
				float angle = value * 2f * Mathf.PI;
				float radius = Mathf.Sqrt(value);
				return new Vector2(radius * Mathf.Cos(angle), radius * Mathf.Sin(angle));
			}
		}
	}
}
