using System;

namespace Gaia.Engine
{
	/// <summary>
	/// Shared random source; SetSeed restarts it on a repeatable sequence.
	/// </summary>
	public static class Rand
	{
		private static Random random = new Random();

		public static void SetSeed(int seed)
		{
			random = new Random(seed);
		}

		/// <summary>
		/// 0 to max - 1.
		/// </summary>
		public static int Int(int max)
		{
			return random.Next(max);
		}

		/// <summary>
		/// 0 up to but not including max.
		/// </summary>
		public static float Float(float max)
		{
			return random.NextSingle() * max;
		}

		public static float Float(float min, float max)
		{
			return min + random.NextSingle() * (max - min);
		}

		public static bool Bool()
		{
			return random.Next(2) == 0;
		}
	}
}
