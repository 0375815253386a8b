namespace Gaia.Engine
{
	/// <summary>
	/// Character sets to build fonts from.
	/// </summary>
	public static class CharSet
	{
		/// <summary>
		/// Printable ASCII (0x20-0x7E) followed by the Latin-1 Supplement (U+00A0-U+00FF).
		/// </summary>
		public static readonly string LatinSupplement = Range(0x20, 0x7E) + Range(0xA0, 0xFF);

		private static string Range(int first, int last)
		{
			var chars = new char[last - first + 1];
			for (int i = 0; i < chars.Length; i++)
				chars[i] = (char)(first + i);
			return new string(chars);
		}
	}
}
