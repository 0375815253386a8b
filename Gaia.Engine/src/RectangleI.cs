namespace Gaia.Engine
{
	public struct RectangleI
	{
		public static readonly RectangleI Empty = new RectangleI();

		public int X;
		public int Y;
		public int W;
		public int H;

		public RectangleI(int x, int y, int w, int h)
		{
			X = x;
			Y = y;
			W = w;
			H = h;
		}

		public RectangleI(int w, int h) : this(0, 0, w, h)
		{
		}

		/// <summary>
		/// True when the rectangle has no area; a clip rect like that means no clipping.
		/// </summary>
		public bool IsEmpty => W <= 0 || H <= 0;

		public int Right => X + W;
		public int Bottom => Y + H;
		/// <summary>
		/// The same as Bottom: Y 10 and H 20 give MaxY 30.
		/// </summary>
		public int MaxY => Y + H;
		public int Area => W * H;

		public Point2 TopLeft => new Point2(X, Y);
		public Point2 TopRight => new Point2(X + W, Y);
		public Point2 BottomRight => new Point2(X + W, Y + H);
		public Point2 BottomLeft => new Point2(X, Y + H);

		public bool Equals(ref RectangleI other) => X == other.X && Y == other.Y && W == other.W && H == other.H;

		public static bool operator ==(RectangleI a, RectangleI b) => a.Equals(ref b);
		public static bool operator !=(RectangleI a, RectangleI b) => !a.Equals(ref b);

		/// <summary>
		/// Scales position and size, e.g. from window points to drawable pixels.
		/// </summary>
		public static RectangleI operator *(RectangleI r, int s) => new RectangleI(r.X * s, r.Y * s, r.W * s, r.H * s);

		public override bool Equals(object obj) => obj is RectangleI r && Equals(ref r);
		public override int GetHashCode() => System.HashCode.Combine(X, Y, W, H);
	}
}
