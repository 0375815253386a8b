namespace Gaia.Engine
{
	public struct Rectangle
	{
		public float X;
		public float Y;
		public float W;
		public float H;

		public Rectangle(float x, float y, float w, float h)
		{
			X = x;
			Y = y;
			W = w;
			H = h;
		}

		public Rectangle(float w, float h) : this(0, 0, w, h)
		{
		}

		public float Right => X + W;
		public float Bottom => Y + H;

		public Vector2 TopLeft => new Vector2(X, Y);
		public Vector2 TopRight => new Vector2(X + W, Y);
		public Vector2 BottomRight => new Vector2(X + W, Y + H);
		public Vector2 BottomLeft => new Vector2(X, Y + H);

		/// <summary>
		/// The largest rectangle with inner's aspect ratio that fits in this one, centred (a
		/// letterbox or pillarbox). Inner's position is ignored.
		/// </summary>
		public Rectangle ScaleToFit(Rectangle inner)
		{
			// The side that limits the fit is taken exactly; the other is scaled from it.
			bool widthLimited = W * inner.H < H * inner.W;
			float w = widthLimited ? W : inner.W * H / inner.H;
			float h = widthLimited ? inner.H * W / inner.W : H;
			return new Rectangle(X + (W - w) / 2, Y + (H - h) / 2, w, h);
		}
	}
}
