/*
 * Adds in-place helpers to any IList<T>: shifting and rotating elements, swapping by value,
 * trimming, stack-style Pop, console dumping, and random picking and shuffling through Rand. The
 * shift and cycle methods leave lists of zero or one element untouched.
 */
using System;

namespace Gaia.Engine
{
	using System.Collections.Generic;
	
	public static class ListExtensions
	{
		/// <summary>
		/// Moves each element up one index, dropping the last and setting slot 0 to default:
		/// [1,2,3] becomes [0,1,2].
		/// </summary>
		public static void ShiftRight<T>(this IList<T> list)
		{
			if (list.Count > 1)
			{
				for (int i = list.Count - 1; i > 0; i--)
				{
					list[i] = list[i - 1];
				}
				list[0] = default(T);
			}
		}

		/// <summary>
		/// [1,2,3] becomes [2,3,0]; the last slot is set to default.
		/// </summary>
		public static void ShiftLeft<T>(this IList<T> list)
		{
			if (list.Count > 1)
			{
				for (int i = 0; i < list.Count - 1; i++)
				{
					list[i] = list[i + 1];
				}
				list[list.Count - 1] = default(T);
			}
		}

		/// <summary>
		/// Rotates without losing anything: [1,2,3] becomes [2,3,1], while CycleRight gives
		/// [3,1,2].
		/// </summary>
		public static void CycleLeft<T>(this IList<T> list)
		{
			if (list.Count > 1)
			{
				var first = list[0];
				for (int i = 0; i < list.Count - 1; i++)
				{
					list[i] = list[i + 1];
				}
				list[list.Count - 1] = first;
			}
		}

		public static void CycleRight<T>(this IList<T> list)
		{
			if (list.Count > 1)
			{
				var last = list[list.Count - 1];
				for (int i = list.Count - 1; i > 0; i--)
				{
					list[i] = list[i - 1];
				}
				list[0] = last;
			}
		}

		/// <summary>
		/// Uses each value's first occurrence; if either value is missing, nothing changes.
		/// </summary>
		public static void Swap<T>(this IList<T> list, T a, T b)
		{
			int ia = list.IndexOf(a);
			int ib = list.IndexOf(b);
			if (ia >= 0 && ib >= 0)
			{
				list[ia] = b;
				list[ib] = a;
			}
		}

		public static void Dump<T>(this IList<T> list, string sep)
		{
			for (int i = 0; i < list.Count; i++)
			{
				if (i > 0)
					Console.Write(sep);
				Console.Write(list[i]);
			}
			Console.WriteLine();
		}

		/// <summary>
		/// Removes from the end until at most maxCount remain, so five items with maxCount 2 keep
		/// the first two; zero or less leaves the list as it is rather than emptying it.
		/// </summary>
		public static void Crop<T>(this IList<T> list, int maxCount)
		{
			if (maxCount <= 0)
				return;
			
			int i = list.Count;
			while (i > maxCount)
				list.RemoveAt(--i);
		}

		public static T First<T>(this IList<T> list)
		{
			return list[0];
		}

		public static T Last<T>(this IList<T> list)
		{
			return list[list.Count - 1];
		}
		
		/// <summary>
		/// Context pops its free slot indices through this.
		/// </summary>
		public static T Pop<T>(this IList<T> list)
		{
			var last = list.Last();
			list.RemoveAt(list.Count - 1);
			return last;
		}

		public static T Choose<T>(this IList<T> values, int firstIndex, int range)
		{
			return values[firstIndex + Rand.Int(range)];
		}

		public static T Choose<T>(this IList<T> values)
		{
			return values[Rand.Int(values.Count)];
		}

		public static T Choose<T>(this IList<T> values, IList<float> probabilities)
		{
			if (values.Count != probabilities.Count)
				throw new Exception("Value and probability lists do not match in length.");
			
			// calc total probability
			float total = 0;
			for (int i = 0; i < probabilities.Count; i++)
			{
				total += probabilities[i];
			}
			
			// random value within [0, total)
			float roll = Rand.Float(total);
			for (int i = 0; i < values.Count; i++)
			{
				// Weights are used up in order: weights [1,3] give total 4, and a roll of 2.5
				// drops to 1.5 after the first and -1.5 after the second, picking the second
				// value.
				roll -= probabilities[i];
				if (roll <= 0)
					return values[i];
			}

			// shouldn't ever get here, but whatever, can't hurt
			return values[values.Count - 1];
		}

		/// <summary>
		/// getProbability runs twice per element, once for the total and once while rolling, so it
		/// must return the same value both times.
		/// </summary>
		public static T Choose<T>(this IList<T> values, Func<T, float> getProbability)
		{
			// calc total probability
			float total = 0;
			for (int i = 0; i < values.Count; i++)
			{
				total += getProbability(values[i]);
			}
			
			// random value within [0, total)
			float roll = Rand.Float(total);
			for (int i = 0; i < values.Count; i++)
			{
				roll -= getProbability(values[i]);
				if (roll <= 0)
					return values[i];
			}

			// shouldn't ever get here, but whatever, can't hurt
			return values[values.Count - 1];
		}

		public static IList<T> Shuffle<T>(this IList<T> values)
		{
			if (values.Count > 1)
			{
				int n = values.Count;
				// Fisher–Yates: walking n down from the end, position n swaps with index
				// Rand.Int(n + 1); the same list is returned for chaining.
				while (n > 1)
				{
					n--;
					int k = Rand.Int(n + 1);
					T value = values[k];
					values[k] = values[n];
					values[n] = value;
				}
			}
			return values;
		}
	}

}
