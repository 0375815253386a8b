using System;

namespace Gaia.Engine
{
	/// <summary>
	/// Small math helpers; angles are in radians.
	/// </summary>
	public static class Calc
	{
		public static float Sin(float radians)
		{
			return MathF.Sin(radians);
		}

		public static float Cos(float radians)
		{
			return MathF.Cos(radians);
		}

		/// <summary>
		/// Smallest power of 2 that is at least value, so 5 gives 8 and 8 gives 8.
		/// </summary>
		public static int NextPowerOf2(int value)
		{
			int p = 1;
			while (p < value)
				p <<= 1;
			return p;
		}

		public static int Clamp(int value, int min, int max)
		{
			return value < min ? min : (value > max ? max : value);
		}

		public static float Clamp(float value, float min, float max)
		{
			return value < min ? min : (value > max ? max : value);
		}

		public static double Lerp(double a, double b, double t)
		{
			return a + (b - a) * t;
		}

		/// <summary>
		/// Maps min..max to 0..1, clamped.
		/// </summary>
		public static float MapClamp(float value, float min, float max)
		{
			return Clamp((value - min) / (max - min), 0f, 1f);
		}

		/// <summary>
		/// Maps min..max to newMin..newMax, clamped; newMin may be above newMax.
		/// </summary>
		public static float MapClamp(float value, float min, float max, float newMin, float newMax)
		{
			return newMin + (newMax - newMin) * MapClamp(value, min, max);
		}

		/// <summary>
		/// Moves value toward target by at most maxStep, without passing it.
		/// </summary>
		public static float Approach(float value, float target, float maxStep)
		{
			return value < target ? Math.Min(value + maxStep, target) : Math.Max(value - maxStep, target);
		}

		/// <summary>
		/// Quadratic curve from a through control point b to c.
		/// </summary>
		public static float Bezier(float a, float b, float c, float t)
		{
			float u = 1 - t;
			return u * u * a + 2 * u * t * b + t * t * c;
		}

		public static void Swap<T>(ref T a, ref T b)
		{
			T temp = a;
			a = b;
			b = temp;
		}

		public static int Sign(int value)
		{
			return Math.Sign(value);
		}

		/// <summary>
		/// -1, 0 or 1.
		/// </summary>
		public static int SignInt(float value)
		{
			return Math.Sign(value);
		}
	}
}
