using System;

namespace Gaia.Engine
{
	/// <summary>
	/// 4x4 matrix in System.Numerics layout: row-major, translation in M41..M43, points as row
	/// vectors, so a * b applies a, then b. Uploaded as is, GLSL reads it transposed, which makes
	/// Matrix * vec4 apply it the same way.
	/// </summary>
	public struct Matrix4x4
	{
		public static readonly Matrix4x4 Identity = new Matrix4x4 { M11 = 1, M22 = 1, M33 = 1, M44 = 1 };

		public float M11, M12, M13, M14;
		public float M21, M22, M23, M24;
		public float M31, M32, M33, M34;
		public float M41, M42, M43, M44;

		/// <summary>
		/// Maps left..right and bottom..top to -1..1 and zNear..zFar to -1..1, as glOrtho does.
		/// (0, w, h, 0, -1, 1) gives pixel units with the origin at the top left and y down.
		/// </summary>
		public static Matrix4x4 CreateOrthographic(float left, float right, float bottom, float top, float zNear, float zFar)
		{
			var m = Identity;
			m.M11 = 2 / (right - left);
			m.M22 = 2 / (top - bottom);
			m.M33 = 2 / (zNear - zFar);
			m.M41 = (left + right) / (left - right);
			m.M42 = (top + bottom) / (bottom - top);
			m.M43 = (zNear + zFar) / (zNear - zFar);
			return m;
		}

		public static unsafe Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
		{
			var m = new Matrix4x4();
			float* pa = &a.M11, pb = &b.M11, pm = &m.M11;
			for (int r = 0; r < 4; r++)
				for (int c = 0; c < 4; c++)
					pm[r * 4 + c] = pa[r * 4] * pb[c] + pa[r * 4 + 1] * pb[4 + c] + pa[r * 4 + 2] * pb[8 + c] + pa[r * 4 + 3] * pb[12 + c];
			return m;
		}

		public unsafe bool Equals(ref Matrix4x4 other)
		{
			fixed (float* p = &M11, q = &other.M11)
			{
				for (int i = 0; i < 16; i++)
					if (p[i] != q[i])
						return false;
			}
			return true;
		}

		public static bool operator ==(Matrix4x4 a, Matrix4x4 b) => a.Equals(ref b);
		public static bool operator !=(Matrix4x4 a, Matrix4x4 b) => !a.Equals(ref b);

		public override bool Equals(object obj) => obj is Matrix4x4 m && Equals(ref m);
		public override int GetHashCode() => HashCode.Combine(M11, M22, M33, M41, M42, M43);
	}
}
