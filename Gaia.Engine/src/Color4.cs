using System;
using System.Globalization;

namespace Gaia.Engine
{
	/// <summary>
	/// RGBA colour, one byte a channel, in that order in memory.
	/// </summary>
	public struct Color4
	{
		public static readonly Color4 White = new Color4(255, 255, 255, 255);
		public static readonly Color4 Black = new Color4(0, 0, 0, 255);
		public static readonly Color4 Transparent = new Color4(0, 0, 0, 0);

		public byte R;
		public byte G;
		public byte B;
		public byte A;

		public Color4(byte r, byte g, byte b, byte a)
		{
			R = r;
			G = g;
			B = b;
			A = a;
		}

		/// <summary>
		/// Packed 0xRRGGBBAA, so 0xff0000ff is opaque red and 0xff is opaque black.
		/// </summary>
		public static implicit operator Color4(uint rgba) => new Color4((byte)(rgba >> 24), (byte)(rgba >> 16), (byte)(rgba >> 8), (byte)rgba);

		/// <summary>
		/// Eight hex digits "rrggbbaa", the form ToString writes.
		/// </summary>
		public static Color4 Parse(string hex) => uint.Parse(hex, NumberStyles.HexNumber);

		/// <summary>
		/// Blends every channel, alpha included; t = 0 gives a and t = 1 gives b.
		/// </summary>
		public static Color4 Lerp(Color4 a, Color4 b, float t)
		{
			return new Color4((byte)(a.R + (b.R - a.R) * t), (byte)(a.G + (b.G - a.G) * t), (byte)(a.B + (b.B - a.B) * t), (byte)(a.A + (b.A - a.A) * t));
		}

		/// <summary>
		/// Scales all four channels, which fades a premultiplied colour.
		/// </summary>
		public static Color4 operator *(Color4 c, float f) => new Color4((byte)(c.R * f), (byte)(c.G * f), (byte)(c.B * f), (byte)(c.A * f));

		public static bool operator ==(Color4 a, Color4 b) => a.R == b.R && a.G == b.G && a.B == b.B && a.A == b.A;
		public static bool operator !=(Color4 a, Color4 b) => !(a == b);

		public override bool Equals(object obj) => obj is Color4 c && this == c;
		public override int GetHashCode() => R << 24 | G << 16 | B << 8 | A;

		/// <summary>
		/// Lowercase hex "rrggbbaa".
		/// </summary>
		public override string ToString() => $"{R:x2}{G:x2}{B:x2}{A:x2}";
	}
}
