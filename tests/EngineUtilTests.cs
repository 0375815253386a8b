/*
 * Checks engine helpers that need no running game and no fixture. It covers Rand repeating its
 * draws after a reseed, CoroutineRunner when one routine calls StopAll and then starts another,
 * and edge values of Calc and of KeyCode's enum values.
 */
using System.Collections;
using System.Collections.Generic;
using Gaia.Engine;
using Xunit;

namespace Tests
{
	public class EngineUtilTests
	{
		[Fact]
		public void RandRepeatsAfterSetSeed()
		{
			// The same seed must give the same three draws. Bool is mapped to 1 or 0 so that all
			// three fit one float array.
			Rand.SetSeed(42);
			var first = new[] { Rand.Int(1000), Rand.Float(-4, 4), Rand.Bool() ? 1f : 0f };
			Rand.SetSeed(42);
			Assert.Equal(first, new[] { Rand.Int(1000), Rand.Float(-4, 4), Rand.Bool() ? 1f : 0f });
			Assert.InRange(first[1], -4f, 4f);
		}

		[Fact]
		public void StopAllInsideARoutineStopsTheOthersAndKeepsLaterRuns()
		{
			var runner = new CoroutineRunner();
			var steps = new List<string>();
			IEnumerator Loop(string name)
			{
				while (true)
				{
					steps.Add(name);
					yield return null;
				}
			}
			IEnumerator Stopper()
			{
				yield return null;
				runner.StopAll();
				runner.Run(Loop("after"));
				yield return 1f;
				steps.Add("stopper");
			}
			runner.Run(Loop("before"));
			runner.Run(Stopper());
			runner.Update(0.1f);
			runner.Update(0.1f);
			// The expected list has no "before" once StopAll has run, while "after", started right
			// after StopAll in the same step, keeps adding entries.
			Assert.Equal(new[] { "before", "before", "after", "after", "after" }, steps);
		}

		[Fact]
		public void CalcRules()
		{
			// 0 and 1 both give 1, an exact power such as 8 gives itself, and 9 goes up to 16.
			Assert.Equal(new[] { 1, 1, 8, 8, 16 }, new[] { Calc.NextPowerOf2(0), Calc.NextPowerOf2(1), Calc.NextPowerOf2(5), Calc.NextPowerOf2(8), Calc.NextPowerOf2(9) });
			Assert.Equal(0.5f, Calc.MapClamp(9, 8, 10, 1, 0));
			Assert.Equal(1f, Calc.MapClamp(7, 8, 10, 1, 0));
			Assert.Equal(1f, Calc.MapClamp(12, 8, 10));
			// A step of 1 from 1.5 would pass 2, so the result stops at the target. From 2 toward
			// -5 it moves the full step, to 1.
			Assert.Equal(2f, Calc.Approach(1.5f, 2f, 1f));
			Assert.Equal(1f, Calc.Approach(2f, -5f, 1f));
			// Matches a quadratic curve at t = 0.5: 0.25·0 + 2·0.25·1 + 0.25·0 = 0.5.
			Assert.Equal(0.5f, Calc.Bezier(0, 1, 0, 0.5f));
			// The digit keys run 1 to 9 and then 0, so Alpha0 comes nine after Alpha1.
			Assert.Equal(KeyCode.Alpha0, KeyCode.Alpha1 + 9);
			Assert.Equal(KeyCode.Return, KeyCode.Enter);
		}
	}
}
