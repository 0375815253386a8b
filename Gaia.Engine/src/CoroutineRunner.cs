/*
 * Runs IEnumerator-based routines by stepping each one during Update, keeping parallel lists of
 * routines and remaining delays that share indices. A yielded float sets a delay, a yielded
 * IEnumerator runs as a nested routine, and a yielded CoroutineHandle pauses until that routine
 * finishes. Stop only nulls a slot; the slot is removed on that routine's next Update, so indices
 * stay stable while the loop runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Gaia.Engine
{
	/// <summary>
	/// A basic Coroutine runner.
	/// </summary>
	public class CoroutineRunner
	{
		public int Count { get { return running.Count; } }

		private List<IEnumerator> running = new List<IEnumerator>();
		private List<float> delays = new List<float>();

		public CoroutineHandle Run(float delay, IEnumerator routine)
		{
			running.Add(routine);
			delays.Add(delay);
			// Steps the routine once with zero delta, so with no delay its first part runs before
			// Run returns, and a routine that ends at once is already removed.
			Update(running.Count - 1, 0);
			return new CoroutineHandle(this, routine);
		}

		public CoroutineHandle Run(IEnumerator routine)
		{
			return Run(0f, routine);
		}

		public bool Stop(IEnumerator routine)
		{
			int index = running.IndexOf(routine);
			if (index < 0)
				return false;

			running[index] = null;
			delays[index] = 0f;
			return true;
		}

		public bool Stop(CoroutineHandle routine)
		{
			return routine.Stop();
		}

		/// <summary>
		/// Nulls every slot as Stop does, so a routine calling this inside Update leaves its
		/// indices valid.
		/// </summary>
		public void StopAll()
		{
			for (int i = 0; i < running.Count; i++)
			{
				running[i] = null;
				delays[i] = 0f;
			}
		}

		public bool IsRunning(IEnumerator routine)
		{
			return running.Contains(routine);
		}

		public bool IsRunning(CoroutineHandle routine)
		{
			return routine.IsRunning;
		}

		private int Update(int i, float deltaTime)
		{
			// While the delay is positive this frame only counts it down; delay 0.5 with steps of
			// 0.3 goes to 0.2, then -0.1, and the routine steps on the third Update.
			if (delays[i] > 0f)
				delays[i] -= deltaTime;
			else if (running[i] == null || !MoveNext(running[i], i))
			{
				running.RemoveAt(i);
				// Returning i - 1 makes the caller's i++ revisit this index, which now holds the
				// next routine.
				delays.RemoveAt(i--);
			}

			return i;
		}
  
		public bool Update(float deltaTime)
		{
			if (running.Count > 0)
			{
				for (int i = 0; i < running.Count; i = Update(i, deltaTime), i++) ;
				return true;
			}
			return false;
		}

		private bool MoveNext(IEnumerator routine, int index)
		{
			// The parent waits while its nested routine still yields; when the nested one ends,
			// the delay is cleared and the parent steps in the same call.
			if (routine.Current is IEnumerator)
			{
				if (MoveNext((IEnumerator)routine.Current, index))
					return true;
				else
					delays[index] = 0f;
			}
			else if (routine.Current is CoroutineHandle)
			{
				if (((CoroutineHandle)routine.Current).IsRunning)
					return true;
			}

			bool ret = routine.MoveNext();
			// Only a boxed float counts, so yielding an int such as 1 sets no delay.
			if (routine.Current is float)
				delays[index] = (float)routine.Current;

			return ret;
		}
	}

	public struct CoroutineHandle
	{
		public CoroutineRunner Runner;
		public IEnumerator Enumerator;

		public CoroutineHandle(CoroutineRunner runner, IEnumerator enumerator)
		{
			Runner = runner;
			Enumerator = enumerator;
		}

		public bool Stop()
		{
			return IsRunning && Runner.Stop(Enumerator);
		}

		public IEnumerator Wait()
		{
			if (Enumerator != null)
			{
				while (Runner.IsRunning(Enumerator))
					yield return null;
			}
		}

		public bool IsRunning { get { return Enumerator != null && Runner.IsRunning(Enumerator); } }
	}
}
