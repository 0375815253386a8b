using System;
using System.IO;
using System.Runtime.InteropServices;
using Gaia.Engine;
using Gaia.OpenGL;
using Gaia.SDL2;

namespace PackAtlas
{
	/// <summary>
	/// The engine's example: packs the game's font, DejaVu Sans Mono with every char the game
	/// draws, into an MSDF atlas, and writes it as atlas.rgba (width and height as little-endian
	/// int32, then the RGBA bytes) and atlas.json into the folder given, by default the game's.
	/// </summary>
	class Program
	{
		static void Main(string[] args)
		{
			string folder = args.Length > 0 ? args[0] : "Terminal/Assets/Atlases";
			App.OnInit += () =>
			{
				// Packing makes a texture, so it runs once the window and GL are up.
				var font = new FontSize(new Font(DefaultFontData.GetBytes(), Terminal.Chars.All), 40);
				var packer = new AtlasPacker();
				packer.AddFontMsdf("font", font, 4, 2, true, true, 1);
				if (!packer.Pack(4096, true))
					throw new Exception("The font does not fit in a 4096 atlas.");
				Atlas atlas = packer.CreateAtlas();

				Bitmap bitmap = atlas.Texture.GetBitmap();
				Directory.CreateDirectory(folder);
				using (var writer = new BinaryWriter(File.Create(Path.Combine(folder, "atlas.rgba"))))
				{
					writer.Write(bitmap.Width);
					writer.Write(bitmap.Height);
					writer.Write(MemoryMarshal.AsBytes(bitmap.Pixels.AsSpan()));
				}
				atlas.SaveJson().SaveToFile(Path.Combine(folder, "atlas.json"));
				Console.WriteLine("Packed {0} glyphs into {1}x{2}", font.GlyphCount, bitmap.Width, bitmap.Height);
				App.Quit();
			};
			App.AddPlugin<PlatformSDL>();
			App.AddPlugin<GraphicsGL>();
			App.Run("Gaia", "PackAtlas", "Pack Atlas", 320, 180);
		}
	}
}
