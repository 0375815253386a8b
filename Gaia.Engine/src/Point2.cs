using System;

namespace Gaia.Engine
{
	/// <summary>
	/// Integer grid position or direction; y grows downward.
	/// </summary>
	public struct Point2 : IEquatable<Point2>
	{
		public static readonly Point2 Zero = new Point2(0, 0);
		public static readonly Point2 Left = new Point2(-1, 0);
		public static readonly Point2 Right = new Point2(1, 0);
		public static readonly Point2 Up = new Point2(0, -1);
		public static readonly Point2 Down = new Point2(0, 1);

		public int X;
		public int Y;

		public Point2(int x, int y)
		{
			X = x;
			Y = y;
		}

		/// <summary>
		/// A quarter turn anticlockwise on screen: Right becomes Up.
		/// </summary>
		public Point2 LeftPerp => new Point2(Y, -X);

		/// <summary>
		/// A quarter turn clockwise on screen: Right becomes Down.
		/// </summary>
		public Point2 RightPerp => new Point2(-Y, X);

		/// <summary>
		/// Octile distance: a straight step counts 1 and a diagonal step √2.
		/// </summary>
		public static float Distance45(Point2 a, Point2 b)
		{
			int dx = Math.Abs(a.X - b.X);
			int dy = Math.Abs(a.Y - b.Y);
			return Math.Max(dx, dy) + (MathF.Sqrt(2) - 1) * Math.Min(dx, dy);
		}

		/// <summary>
		/// Manhattan distance, |dx| + |dy|.
		/// </summary>
		public static int DistanceXY(Point2 a, Point2 b) => Math.Abs(a.X - b.X) + Math.Abs(a.Y - b.Y);

		public static Point2 operator +(Point2 a, Point2 b) => new Point2(a.X + b.X, a.Y + b.Y);
		public static Point2 operator -(Point2 a, Point2 b) => new Point2(a.X - b.X, a.Y - b.Y);
		public static Point2 operator -(Point2 a) => new Point2(-a.X, -a.Y);
		public static bool operator ==(Point2 a, Point2 b) => a.X == b.X && a.Y == b.Y;
		public static bool operator !=(Point2 a, Point2 b) => !(a == b);

		public static implicit operator Vector2(Point2 p) => new Vector2(p.X, p.Y);

		public bool Equals(Point2 other) => this == other;
		public override bool Equals(object obj) => obj is Point2 p && this == p;
		public override int GetHashCode() => X * 7919 + Y;
	}
}
