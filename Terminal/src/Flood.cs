using System;
using System.Collections.Generic;
using System.Linq;
using Gaia.Engine;

namespace Terminal {
	/// <summary>
	/// The shared static buffers make this non-reentrant: plot and canPlot must not call
	/// BreadthFirst.
	/// </summary>
	public static class Flood {
		private static HashSet<Point2> used = new HashSet<Point2>();
		private static Queue<Point2> queue = new Queue<Point2>();

		private static Point2[] dirs = new[] {
			Point2.Right,
			Point2.Left,
			Point2.Down,
			Point2.Up,
		};

		/// <summary>
		/// Walks breadth-first from a FIFO queue with shuffled neighbour
		/// order. count caps plotted cells; orig is always plotted and is never checked against
		/// canPlot.
		/// </summary>
		public static void BreadthFirst(Point2 orig, int count, Predicate<Point2> canPlot, Action<Point2> plot) {
			used.Clear();
			queue.Clear();

			queue.Enqueue(orig);
			used.Add(orig);

			for(int i = 0; i < count && queue.Count > 0; ++i) {
				var p = queue.Dequeue();
				plot(p);
				// Shuffling the neighbours gives irregular fill shapes that differ from call to
				// call.
				dirs.Shuffle();
				foreach(var d in dirs) {
					Plot(p + d);
				}
			}

			void Plot(Point2 p) {
				if(used.Contains(p)) return;
				if(!canPlot(p)) return;
				// Marked used when enqueued, so each cell is queued at most once.
				used.Add(p);
				queue.Enqueue(p);
			}
		}
	}
}
