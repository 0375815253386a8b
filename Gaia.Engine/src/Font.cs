using System.Collections.Generic;
using System.IO;
using System.Linq;
using StbTrueTypeSharp;

namespace Gaia.Engine
{
	/// <summary>
	/// A TrueType font and the characters to build glyphs for; FontSize gives it a pixel size.
	/// </summary>
	public class Font
	{
		internal StbTrueType.stbtt_fontinfo Info;
		internal char[] chars;

		/// <summary>
		/// The characters in glyph index order.
		/// </summary>
		public IEnumerable<char> Chars => chars;

		public Font(string file, IEnumerable<char> chars) : this(File.ReadAllBytes(file), chars)
		{
		}

		public Font(byte[] data, IEnumerable<char> chars)
		{
			Info = StbTrueType.CreateFont(data, 0);
			this.chars = chars.ToArray();
		}
	}
}
