using System;
using StbTrueTypeSharp;

namespace Gaia.Engine
{
	/// <summary>
	/// A Font at a pixel size (the em square is Size pixels). Metrics are in pixels with y down
	/// from the baseline, so Ascent is positive and Descent negative. Glyph images are indexed over
	/// Font.Chars; their GlyphInfo offsets place the image's top-left corner relative to the pen
	/// on the baseline, padding included.
	/// </summary>
	public unsafe class FontSize
	{
		public Font Font { get; private set; }
		public int Size { get; private set; }
		public int GlyphCount => Font.chars.Length;
		public float Ascent { get; private set; }
		public float Descent { get; private set; }
		public float LineGap { get; private set; }

		private float scale;

		public FontSize(Font font, int size)
		{
			Font = font;
			Size = size;
			scale = StbTrueType.stbtt_ScaleForMappingEmToPixels(font.Info, size);
			int ascent, descent, lineGap;
			StbTrueType.stbtt_GetFontVMetrics(font.Info, &ascent, &descent, &lineGap);
			Ascent = ascent * scale;
			Descent = descent * scale;
			LineGap = lineGap * scale;
		}

		public float GetKerning(char left, char right)
		{
			return StbTrueType.stbtt_GetCodepointKernAdvance(Font.Info, left, right) * scale;
		}

		/// <summary>
		/// White glyph with its coverage in alpha, premultiplied.
		/// </summary>
		public Bitmap CreateBitmap(int index, out GlyphInfo glyph)
		{
			int w = 0, h = 0, x = 0, y = 0;
			var data = StbTrueType.stbtt_GetCodepointBitmap(Font.Info, scale, scale, Font.chars[index], &w, &h, &x, &y);
			return ToBitmap(index, data, w, h, x, y, false, out glyph);
		}

		/// <summary>
		/// Signed distance field in all four channels: 0.5 on the edge, rising inside, changing by
		/// 1 over range pixels. The glyph box grows by padding on every side.
		/// </summary>
		public Bitmap CreateSdf(int index, int padding, int range, out GlyphInfo glyph)
		{
			return Sdf(index, padding, range, false, out glyph);
		}

		/// <summary>
		/// The CreateSdf field in R, G and B with opaque alpha. A true distance field has no
		/// corners to keep apart, so the three channels are equal and the shader's median of them
		/// reads it exactly.
		/// </summary>
		public Bitmap CreateMsdf(int index, int padding, int range, out GlyphInfo glyph)
		{
			return Sdf(index, padding, range, true, out glyph);
		}

		private Bitmap Sdf(int index, int padding, int range, bool opaque, out GlyphInfo glyph)
		{
			int w = 0, h = 0, x = 0, y = 0;
			var data = StbTrueType.stbtt_GetCodepointSDF(Font.Info, scale, Font.chars[index], padding, 128, 255f / range, &w, &h, &x, &y);
			return ToBitmap(index, data, w, h, x, y, opaque, out glyph);
		}

		/// <summary>
		/// Copies one byte a pixel from stb into every channel (alpha 255 if opaque) and frees it.
		/// A glyph with no outline, such as a space, gives a 0×0 bitmap.
		/// </summary>
		private Bitmap ToBitmap(int index, byte* data, int w, int h, int x, int y, bool opaque, out GlyphInfo glyph)
		{
			char chr = Font.chars[index];
			int advance, bearing;
			StbTrueType.stbtt_GetCodepointHMetrics(Font.Info, chr, &advance, &bearing);
			glyph = new GlyphInfo { Char = chr, Advance = (int)MathF.Round(advance * scale), OffsetX = x, OffsetY = y, Width = w, Height = h };

			var bitmap = new Bitmap(w, h);
			for (int i = 0; i < w * h; i++)
				bitmap.Pixels[i] = new Color4(data[i], data[i], data[i], opaque ? (byte)255 : data[i]);
			if (data != null)
				StbTrueType.stbtt_FreeBitmap(data, null);
			return bitmap;
		}
	}
}
