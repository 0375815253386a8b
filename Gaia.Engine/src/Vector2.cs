using System;

namespace Gaia.Engine
{
	public struct Vector2
	{
		public static readonly Vector2 Zero = new Vector2(0, 0);

		public float X;
		public float Y;

		public Vector2(float x, float y)
		{
			X = x;
			Y = y;
		}

		public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.X + b.X, a.Y + b.Y);
		public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.X - b.X, a.Y - b.Y);
		public static Vector2 operator /(Vector2 a, Vector2 b) => new Vector2(a.X / b.X, a.Y / b.Y);

		/// <summary>
		/// Quadratic curve from a to c with control point b.
		/// </summary>
		public static Vector2 Bezier(Vector2 a, Vector2 b, Vector2 c, float t)
		{
			float u = 1 - t;
			return new Vector2(u * u * a.X + 2 * u * t * b.X + t * t * c.X, u * u * a.Y + 2 * u * t * b.Y + t * t * c.Y);
		}

		/// <summary>
		/// Cubic curve from a to d with control points b and c.
		/// </summary>
		public static Vector2 Bezier(Vector2 a, Vector2 b, Vector2 c, Vector2 d, float t)
		{
			float u = 1 - t;
			float ka = u * u * u, kb = 3 * u * u * t, kc = 3 * u * t * t, kd = t * t * t;
			return new Vector2(ka * a.X + kb * b.X + kc * c.X + kd * d.X, ka * a.Y + kb * b.Y + kc * c.Y + kd * d.Y);
		}

		public static Vector2 Normalize(Vector2 v) => Normalize(v, 1);

		/// <summary>
		/// The direction of v with the given length.
		/// </summary>
		public static Vector2 Normalize(Vector2 v, float length)
		{
			float s = length / MathF.Sqrt(v.X * v.X + v.Y * v.Y);
			return new Vector2(v.X * s, v.Y * s);
		}

		/// <summary>
		/// A quarter turn anticlockwise on screen (y down): (1, 0) becomes (0, -1).
		/// </summary>
		public static Vector2 TurnLeft(Vector2 v) => new Vector2(v.Y, -v.X);

		public static Vector2 Abs(Vector2 v) => new Vector2(MathF.Abs(v.X), MathF.Abs(v.Y));

		/// <summary>
		/// Unsigned angle between a and b in radians, from 0 to π.
		/// </summary>
		public static float AngleBetween(Vector2 a, Vector2 b)
		{
			float cos = (a.X * b.X + a.Y * b.Y) / MathF.Sqrt((a.X * a.X + a.Y * a.Y) * (b.X * b.X + b.Y * b.Y));
			return MathF.Acos(Math.Clamp(cos, -1f, 1f));
		}

		public static float DistanceSquared(Vector2 a, Vector2 b)
		{
			float dx = a.X - b.X, dy = a.Y - b.Y;
			return dx * dx + dy * dy;
		}
	}
}
