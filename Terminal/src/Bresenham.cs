/*
 * Walks a straight grid line between two points using Bresenham's integer error term. It calls the
 * plot callback for each cell and returns false as soon as the callback does.
 */
using System;
using Gaia.Engine;

namespace Terminal {
	public static class Bresenham {
		public static bool Plot(Point2 p0, Point2 p1, PlotFuncP plot) {
			return Bresenham.Plot(p0.X, p0.Y, p1.X, p1.Y, (x, y) => plot(new Point2(x, y)));
		}

		public static bool Plot(int x0, int y0, int x1, int y1, PlotFunc plot) {
			// Steep lines swap axes so the loop always advances one unit along the longer axis and
			// no cell is skipped.
			bool steep = Math.Abs(y1 - y0) > Math.Abs(x1 - x0);
			if(steep) {
				Calc.Swap(ref x0, ref y0);
				Calc.Swap(ref x1, ref y1);
			}

			// Endpoints may be swapped here, so cells can be plotted from p1 back to p0.
			if(x0 > x1) {
				Calc.Swap(ref x0, ref x1);
				Calc.Swap(ref y0, ref y1);
			}

			int dx = x1 - x0;
			int dy = Math.Abs(y1 - y0);
			// Starting the error at half of dx makes y step near each midpoint.
			int error = dx / 2;
			int ystep = (y0 < y1) ? 1 : -1;
			for(int x = x0, y = y0; x <= x1; ++x) {
				if(steep) {
					if(!plot(y, x)) return false;
				} else {
					if(!plot(x, y)) return false;
				}
				error -= dy;
				if(error < 0) {
					y += ystep;
					error += dx;
				}
			}
			return true;
		}
	}
}
