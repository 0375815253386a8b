using System;

namespace Gaia.Engine
{
	/// <summary>
	/// 2D affine transform in System.Numerics order: M0..M5 are M11, M12, M21, M22, M31, M32, which
	/// is also GLSL's column-major mat3x2. Points are row vectors, so a * b applies a, then b.
	/// </summary>
	public struct Matrix3x2
	{
		public static readonly Matrix3x2 Identity = new Matrix3x2 { M0 = 1, M3 = 1 };

		public float M0;
		public float M1;
		public float M2;
		public float M3;
		public float M4;
		public float M5;

		public static Matrix3x2 Translation(Vector2 v) => new Matrix3x2 { M0 = 1, M3 = 1, M4 = v.X, M5 = v.Y };

		public static Matrix3x2 Scale(Vector2 v) => new Matrix3x2 { M0 = v.X, M3 = v.Y };

		/// <summary>
		/// Positive radians turn clockwise on screen, where y grows downward.
		/// </summary>
		public static Matrix3x2 Rotation(float radians)
		{
			float c = MathF.Cos(radians), s = MathF.Sin(radians);
			return new Matrix3x2 { M0 = c, M1 = s, M2 = -s, M3 = c };
		}

		public static Matrix3x2 operator *(Matrix3x2 a, Matrix3x2 b)
		{
			Matrix3x2 m;
			m.M0 = a.M0 * b.M0 + a.M1 * b.M2;
			m.M1 = a.M0 * b.M1 + a.M1 * b.M3;
			m.M2 = a.M2 * b.M0 + a.M3 * b.M2;
			m.M3 = a.M2 * b.M1 + a.M3 * b.M3;
			m.M4 = a.M4 * b.M0 + a.M5 * b.M2 + b.M4;
			m.M5 = a.M4 * b.M1 + a.M5 * b.M3 + b.M5;
			return m;
		}

		public Vector2 TransformPoint(Vector2 p) => TransformPoint(p.X, p.Y);

		public Vector2 TransformPoint(float x, float y) => new Vector2(x * M0 + y * M2 + M4, x * M1 + y * M3 + M5);

		public void CopyTo(out Matrix3x2 other)
		{
			other = this;
		}
	}
}
