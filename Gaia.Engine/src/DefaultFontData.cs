using System.IO;

namespace Gaia.Engine
{
	/// <summary>
	/// The built-in font, DejaVu Sans Mono, embedded in this assembly.
	/// </summary>
	public static class DefaultFontData
	{
		public static byte[] GetBytes()
		{
			using (var stream = typeof(DefaultFontData).Assembly.GetManifestResourceStream("DejaVuSansMono.ttf"))
			using (var memory = new MemoryStream())
			{
				stream.CopyTo(memory);
				return memory.ToArray();
			}
		}
	}
}
