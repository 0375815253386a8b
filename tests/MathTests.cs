using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Gaia.Engine;
using Xunit;

namespace Tests
{
	public class MathTests
	{
		[Fact]
		public void Color4PacksRgbaAndRoundTripsHex()
		{
			Color4 c = 0x186c8bffu;
			Assert.Equal(new Color4(0x18, 0x6c, 0x8b, 0xff), c);
			// A six-digit int literal is 0x00RRGGBB read as RRGGBBAA, as Colors.Background relies on.
			Color4 background = 0xff;
			Assert.True(background == Color4.Black);
			Assert.Equal("186c8bff", c.ToString());
			Assert.Equal(c, Color4.Parse(c.ToString().Substring(0, 6) + "ff"));
			Assert.Equal(new Color4(100, 50, 0, 25), Color4.Lerp(Color4.Transparent, new Color4(200, 100, 0, 50), 0.5f));
			Assert.Equal(new Color4(0x7f, 0x7f, 0x7f, 0x7f), Color4.White * 0.5f);
			// Vertex is uploaded with a 24-byte stride and the colour at offset 16.
			Assert.Equal(24, Marshal.SizeOf<Vertex>());
			Assert.Equal(16, (int)Marshal.OffsetOf<Vertex>("Col"));
		}

		[Fact]
		public void Point2DistancesTurnsAndEquality()
		{
			var a = new Point2(3, 3);
			Assert.Equal(1f, Point2.Distance45(a, a + Point2.Up));
			// A diagonal neighbour is under 1.5, which Guard treats as adjacent.
			Assert.Equal(MathF.Sqrt(2), Point2.Distance45(a, new Point2(4, 4)), 4);
			Assert.Equal(2 + MathF.Sqrt(2), Point2.Distance45(a, new Point2(6, 2)), 4);
			Assert.Equal(4, Point2.DistanceXY(a, new Point2(6, 2)));

			// Y grows down: a right turn from Right faces Down, a left turn faces Up.
			Assert.Equal(Point2.Down, Point2.Right.RightPerp);
			Assert.Equal(Point2.Left, Point2.Down.RightPerp);
			Assert.Equal(Point2.Up, Point2.Right.LeftPerp);
			Assert.Equal(-Point2.Up, Point2.Up.RightPerp.RightPerp);

			var set = new HashSet<Point2> { new Point2(1, 2), new Point2(1, 2), new Point2(2, 1) };
			Assert.Equal(2, set.Count);
			Assert.Contains(new Point2(2, 1), set);

			// Actor's vision cone: 45° off the facing is inside the 46° limit, 90° is not.
			Vector2 face = Point2.Right;
			Assert.True(Vector2.AngleBetween(face, new Point2(2, 2)) <= 0.8028514f);
			Assert.False(Vector2.AngleBetween(face, new Point2(0, 2)) <= 0.8028514f);
		}

		[Fact]
		public void ScaleToFitLetterboxes()
		{
			var wide = new Rectangle(1280, 720).ScaleToFit(new Rectangle(800, 600));
			Assert.Equal((160f, 0f, 960f, 720f), (wide.X, wide.Y, wide.W, wide.H));
			var tall = new Rectangle(10, 20, 800, 800).ScaleToFit(new Rectangle(160, 90));
			Assert.Equal((10f, 195f, 800f, 450f), (tall.X, tall.Y, tall.W, tall.H));
			Assert.Equal(645f, tall.Bottom);
		}

		[Fact]
		public void Matrix3x2AppliesLeftOperandFirst()
		{
			var m = Matrix3x2.Translation(new Vector2(5, 0)) * Matrix3x2.Scale(new Vector2(2, 3)) * Matrix3x2.Rotation(MathF.PI / 2);
			// (1,1) moves to (6,1), scales to (12,3), then turns clockwise on screen to (-3,12).
			var p = m.TransformPoint(1, 1);
			Assert.Equal(-3f, p.X, 4);
			Assert.Equal(12f, p.Y, 4);
			Assert.Equal(new Vector2(7, 9), (Matrix3x2.Identity * Matrix3x2.Translation(new Vector2(7, 9))).TransformPoint(Vector2.Zero));
		}

		[Fact]
		public void OrthographicMapsPixelCornersToClipSpace()
		{
			var ortho = Matrix4x4.CreateOrthographic(0, 320, 180, 0, -1, 1);
			Assert.Equal((-1f, 1f), Clip(ortho, 0, 0));
			Assert.Equal((1f, -1f), Clip(ortho, 320, 180));
			// Graphics draws with camera * ortho: the camera moves pixels before projection.
			var camera = Matrix4x4.Identity;
			camera.M41 = 160;
			Assert.Equal((0f, 1f), Clip(camera * ortho, 0, 0));
			Assert.True(camera != Matrix4x4.Identity);
			Assert.True(ortho.Equals(ref ortho));
		}

		/// <summary>
		/// What the vertex shader computes: Matrix * vec4(x, y, 0, 1) with Matrix uploaded untransposed.
		/// </summary>
		private static (float, float) Clip(Matrix4x4 m, float x, float y) => (x * m.M11 + y * m.M21 + m.M41, x * m.M12 + y * m.M22 + m.M42);
	}
}
