using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Gaia.Engine;
using Xunit;
using static Tests.EngineLibraryTests;

namespace Tests
{
	/// <summary>
	/// The engine's image tools: Bitmap, the rect packer, Aseprite and PNG loading.
	/// </summary>
	public class EngineLibraryTests
	{
		internal const uint O = 0, R = 0xff0000ff, G = 0x00ff00ff, B = 0x0000ffff;

		internal static Bitmap Bmp(int w, int h, params uint[] px)
		{
			var bitmap = new Bitmap(w, h);
			for (int i = 0; i < px.Length; i++)
				bitmap.Pixels[i] = px[i];
			return bitmap;
		}

		static byte[] Bytes(Action<BinaryWriter> write)
		{
			var m = new MemoryStream();
			using (var w = new BinaryWriter(m))
				write(w);
			return m.ToArray();
		}

		static byte[] Zlib(byte[] data)
		{
			var m = new MemoryStream();
			using (var z = new ZLibStream(m, CompressionLevel.Optimal))
				z.Write(data);
			return m.ToArray();
		}

		[Fact]
		public void BitmapTrimExtrudeRotateAndCopy()
		{
			var sparse = new Bitmap(4, 3);
			sparse.Pixels[1] = sparse.Pixels[2 * 4 + 2] = R;
			Assert.Equal(new RectangleI(1, 0, 2, 3), sparse.GetPixelBounds());
			Assert.Equal(RectangleI.Empty, new Bitmap(2, 2).GetPixelBounds());

			var edge = Bmp(2, 1, 1, 2);
			edge.ExtrudeEdges(1);
			Assert.Equal(Bmp(4, 3, 1, 1, 2, 2, 1, 1, 2, 2, 1, 1, 2, 2).Pixels, edge.Pixels);

			// Turned clockwise, the bottom-left pixel comes to the top left.
			var six = Bmp(3, 2, 1, 2, 3, 4, 5, 6);
			var turned = new Bitmap(1, 1);
			six.RotateRight(turned);
			Assert.Equal((2, 3), (turned.Width, turned.Height));
			Assert.Equal(Bmp(2, 3, 4, 1, 5, 2, 6, 3).Pixels, turned.Pixels);

			// Copies clip at every side of both bitmaps; a blend gets the source, then the destination.
			var dst = new Bitmap(3, 2);
			dst.CopyPixels(six, new RectangleI(1, 0, 2, 2), new Point2(2, 1));
			dst.CopyPixels(six, 0, 0, 3, 2, -2, -1, null);
			dst.CopyPixels(six, 0, 0, 1, 1, 1, 0, (s, d) => new Color4(s.A, d.A, 0, 9));
			Assert.Equal(Bmp(3, 2, 6, 0x01000009, 0, 0, 0, 2).Pixels, dst.Pixels);
		}

		[Fact]
		public void RectPackerPlacesWithoutOverlapOrFails()
		{
			using var packer = new RectPacker();
			var sizes = new[] { (3, 2), (2, 2), (1, 4) };
			for (int i = 0; i < sizes.Length; i++)
				packer.Add(i, sizes[i].Item1, sizes[i].Item2, false);
			var placed = new Dictionary<int, RectangleI>();
			Assert.True(packer.Pack(4, 4, placed));
			Assert.Equal(3, placed.Count);
			foreach (var (id, r) in placed)
			{
				Assert.Equal(sizes[id], (r.W, r.H));
				Assert.True(r.X >= 0 && r.Y >= 0 && r.Right <= 4 && r.Bottom <= 4);
				foreach (var o in placed.Where(p => p.Key != id).Select(p => p.Value))
					Assert.True(o.X >= r.Right || o.Right <= r.X || o.Y >= r.Bottom || o.Bottom <= r.Y);
			}
			Assert.Equal(new RectangleI(0, 0, 4, 4), packer.GetBounds());

			// 14 of 16 cells are taken, but not as a 3x1 row.
			packer.Add(3, 3, 1, false);
			Assert.False(packer.Pack(4, 4, placed));
			Assert.Empty(placed);
			// The using block disposes it a second time.
			packer.Dispose();
		}

		[Fact]
		public void AseLoadsFramesTagsAndCels()
		{
			byte[] Chunk(ushort type, byte[] data) => Bytes(w => { w.Write(data.Length + 6); w.Write(type); w.Write(data); });
			byte[] Cel(ushort layer, short x, short y, ushort type, byte[] data) => Chunk(0x2005, Bytes(w =>
			{
				w.Write(layer); w.Write(x); w.Write(y); w.Write((byte)255); w.Write(type); w.Write(new byte[7]); w.Write(data);
			}));
			byte[] Image(ushort cw, ushort ch, byte[] px) => Bytes(w => { w.Write(cw); w.Write(ch); w.Write(px); });
			byte[] Frame(ushort ms, params byte[][] chunks) => Bytes(w =>
			{
				w.Write(16 + chunks.Sum(c => c.Length)); w.Write((ushort)0xF1FA); w.Write((ushort)chunks.Length);
				w.Write(ms); w.Write((ushort)0); w.Write(chunks.Length);
				foreach (var c in chunks)
					w.Write(c);
			});

			// A visible normal layer with no name; 4x2 frames of 32-bit colour.
			var layer = Chunk(0x2004, Bytes(w => { w.Write((ushort)1); w.Write(new byte[16]); }));
			var tags = Chunk(0x2018, Bytes(w =>
			{
				w.Write((ushort)1); w.Write(new byte[8]);
				w.Write((ushort)0); w.Write((ushort)1); w.Write((byte)AseLoop.PingPong); w.Write(new byte[12]);
				w.Write((ushort)4); w.Write("walk"u8);
			}));
			var frames = new[]
			{
				Frame(100, layer, layer, Cel(0, 1, 0, 0, Image(1, 2, new byte[] { 255, 0, 0, 255, 0, 255, 0, 255 }))),
				Frame(50, tags, Cel(0, 0, 1, 2, Image(2, 1, Zlib(new byte[] { 0, 0, 255, 255, 255, 0, 0, 255 })))),
				// A tilemap cel is skipped whole; a cel one pixel left of the canvas is cut at the frame.
				Frame(50, Cel(0, 0, 0, 3, new byte[8]), Cel(0, -1, 0, 0, Image(2, 1, new byte[] { 0, 255, 0, 255, 0, 0, 255, 255 })),
					Cel(1, 2, 1, 0, Image(1, 1, new byte[] { 255, 0, 0, 255 }))),
				// The second layer's first cel is in frame 2, and frame 3 links to it.
				Frame(50, Cel(1, 2, 1, 1, BitConverter.GetBytes((ushort)2))),
			};
			var file = Bytes(w =>
			{
				w.Write(128 + frames.Sum(f => f.Length)); w.Write((ushort)0xA5E0);
				w.Write((ushort)frames.Length); w.Write((ushort)4); w.Write((ushort)2); w.Write((ushort)32);
				w.Write(new byte[128 - 14]);
				foreach (var f in frames)
					w.Write(f);
			});

			var sheet = new Bitmap(1, 1);
			var tagList = new List<AseTag>();
			var delays = new List<int>();
			Assert.True(Ase.Load(new BinReader(file), sheet, out int fw, out int fh, tagList, delays));
			Assert.Equal((4, 2, 16, 2), (fw, fh, sheet.Width, sheet.Height));
			Assert.Equal(new[] { 100, 50, 50, 50 }, delays);
			var tag = Assert.Single(tagList);
			Assert.Equal((0, 1, AseLoop.PingPong, "walk"), (tag.From, tag.To, tag.Loop, tag.Name));
			// Frames sit side by side; the second frame's cel was inflated.
			Assert.Equal(Bmp(16, 2,
				O, R, O, O, O, O, O, O, B, O, O, O, O, O, O, O,
				O, G, O, O, B, R, O, O, O, O, R, O, O, O, R, O).Pixels, sheet.Pixels);
		}

		[Fact]
		public void BitmapDecodesAPng()
		{
			static uint Crc(ReadOnlySpan<byte> data)
			{
				uint c = ~0u;
				foreach (var b in data)
				{
					c ^= b;
					for (int k = 0; k < 8; k++)
						c = (c >> 1) ^ (0xEDB88320 & (0 - (c & 1)));
				}
				return ~c;
			}
			byte[] Chunk(string type, byte[] data)
			{
				var c = new byte[data.Length + 12];
				BinaryPrimitives.WriteInt32BigEndian(c, data.Length);
				Encoding.ASCII.GetBytes(type).CopyTo(c, 4);
				data.CopyTo(c, 8);
				BinaryPrimitives.WriteUInt32BigEndian(c.AsSpan(c.Length - 4), Crc(c.AsSpan(4, data.Length + 4)));
				return c;
			}

			// 2x1 RGBA, 8 bits a channel; the one row has filter 0.
			var png = new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }
				.Concat(Chunk("IHDR", new byte[] { 0, 0, 0, 2, 0, 0, 0, 1, 8, 6, 0, 0, 0 }))
				.Concat(Chunk("IDAT", Zlib(new byte[] { 0, 255, 0, 0, 255, 0, 0, 255, 128 })))
				.Concat(Chunk("IEND", new byte[0])).ToArray();
			var path = Path.Combine(Path.GetTempPath(), "enginetests-" + Environment.ProcessId + ".png");
			File.WriteAllBytes(path, png);
			var bitmap = new Bitmap(path);
			File.Delete(path);
			Assert.Equal((2, 1), (bitmap.Width, bitmap.Height));
			Assert.Equal(Bmp(2, 1, R, 0x0000ff80).Pixels, bitmap.Pixels);
		}
	}

	/// <summary>
	/// The parts that need the running App: a packed atlas makes a GL texture, and a file dialog
	/// takes the focus from the game's window.
	/// </summary>
	[Collection("Game")]
	public class EngineLibraryGameTests
	{
		readonly GameFixture game;
		public EngineLibraryGameTests(GameFixture game) => this.game = game;

		static RectangleI Rect(SubTexture sub)
		{
			var j = new JsonObject();
			sub.WriteJson(j);
			return new RectangleI(j.Get<int>("rx"), j.Get<int>("ry"), j.Get<int>("rw"), j.Get<int>("rh"));
		}

		[Fact]
		public void PackedAtlasKeepsPixelsAndLoadsBackFromJson()
		{
			game.Do(() =>
			{
				var packer = new AtlasPacker();
				// Two images with the same pixels share one place in the sheet.
				packer.AddBitmap("a", Bmp(4, 3, O, O, O, O, O, R, G, O), true, false, 1, 0);
				packer.AddBitmap("b", Bmp(4, 3, O, O, O, O, O, R, G, O), true, false, 1, 0);
				// Three 2x2 tiles: the middle one is empty, the last trims to its one pixel.
				packer.AddTiles("tiles", Bmp(6, 2, R, R, O, O, O, O, R, R, O, O, O, B), 2, 2, true, false, 1, 0, 0, 0, 0, 0, 0);
				packer.AddFontMsdf("font", new FontSize(new Font(DefaultFontData.GetBytes(), "\u2588 "), 16), 4, 2, true, false, 1);
				Assert.True(packer.Pack(256, true));
				var atlas = packer.CreateAtlas();
				var sheet = atlas.Texture.GetBitmap();
				Color4 At(int x, int y) => sheet.Pixels[y * sheet.Width + x];

				var text = atlas.SaveJson().Stringify();
				var loaded = new Atlas(atlas.Texture);
				loaded.LoadJson(Json.ParseObject(text));
				Assert.Equal(text, loaded.SaveJson().Stringify());

				var a = loaded.GetImage("a");
				Assert.Equal((4, 3, 1, 1, 2, 1), (a.Width, a.Height, a.OffsetX, a.OffsetY, a.TrimW, a.TrimH));
				Assert.Equal(Rect(a), Rect(loaded.GetImage("b")));
				Assert.Equal(new Color4[] { R, G }, new[] { At(Rect(a).X, Rect(a).Y), At(Rect(a).X + 1, Rect(a).Y) });

				var tiles = loaded.GetTileset("tiles");
				Assert.Equal((3, 1), (tiles.Cols, tiles.Rows));
				Assert.Null(tiles.GetTile(1, 0));
				var last = tiles.GetTile(2, 0);
				Assert.Equal((2, 2, 1, 1, 1, 1), (last.Width, last.Height, last.OffsetX, last.OffsetY, last.TrimW, last.TrimH));
				Assert.Equal((Color4)B, At(Rect(last).X, Rect(last).Y));

				// DejaVu's ascent is 0.93 em, and the em is the size.
				var font = loaded.GetFont("font");
				Assert.InRange(font.Ascent, 14, 15);
				var block = font.GetGlyph('\u2588');
				var space = font.GetGlyph(' ');
				Assert.Equal((0, block.Advance), (space.TrimW, space.Advance));
				// The glyph is placed from the pen on the baseline, which the block spans.
				Assert.True(block.OffsetY < 0 && block.OffsetY + block.Height > 0);
				// The distance field is opaque, above one half inside and below it outside.
				var r = Rect(block);
				Assert.True(At(r.X + r.W / 2, r.Y + r.H / 2).R > 128 && At(r.X, r.Y).R < 128 && At(r.X, r.Y).A == 255);
			});
		}

		[Fact]
		public void TilesCutBetweenMarginsAndSpacingKeepTheirColumnsAndRows()
		{
			game.Do(() =>
			{
				// 4x4 tiles with a margin of 1 and a spacing of 1: 3 columns and 2 rows fit in 16x11.
				var sheet = new Bitmap(16, 11);
				sheet.Pixels[1 + 1 * 16] = R;
				sheet.Pixels[11 + 6 * 16] = B;
				var packer = new AtlasPacker();
				packer.AddTiles("tiles", sheet, 4, 4, true, false, 1, 0, 1, 1, 1, 1, 1);
				Assert.True(packer.Pack(64, true));
				var atlas = packer.CreateAtlas();
				var pixels = atlas.Texture.GetBitmap();
				var tiles = atlas.GetTileset("tiles");
				Assert.Equal((3, 2), (tiles.Cols, tiles.Rows));
				var last = tiles.GetTile(5);
				Assert.Same(tiles.GetTile(2, 1), last);
				Assert.Equal((Color4)B, pixels.Pixels[Rect(last).Y * pixels.Width + Rect(last).X]);
			});
		}

		[Fact]
		public void SavedFontsLoadBackWithTheirTypeAndWithoutAPath()
		{
			game.Do(() =>
			{
				var packer = new AtlasPacker();
				packer.AddFontBitmap("font", new FontSize(new Font(DefaultFontData.GetBytes(), "A"), 16), true, false, 1);
				// The default font is added with no path.
				packer.AddFontBitmap(null, new FontSize(new Font(DefaultFontData.GetBytes(), "B"), 16), true, false, 1);
				Assert.True(packer.Pack(64, true));
				var atlas = packer.CreateAtlas();
				var loaded = new Atlas(atlas.Texture);
				loaded.LoadJson(atlas.SaveJson());
				Assert.Equal(FontType.Bitmap, loaded.GetFont("font").FontType);
				Assert.Null(loaded.GetFont(1).Path);
			});
		}

		static bool Xdotool(params string[] args)
		{
			var p = Process.Start("xdotool", args);
			p.WaitForExit();
			return p.ExitCode == 0;
		}

		/// <summary>
		/// Waits for the dialog, brings it to the front and types path and Return, or Escape for no
		/// path. The dialog drops keys until it has settled, so they go again until it closes.
		/// </summary>
		static Task Answer(string path) => Task.Run(() =>
		{
			Xdotool("search", "--sync", "--onlyvisible", "--class", "zenity");
			while (Xdotool("search", "--onlyvisible", "--class", "zenity", "windowactivate", "--sync"))
			{
				if (path == null)
					Xdotool("key", "Escape");
				else if (Xdotool("key", "ctrl+l", "ctrl+a") && Xdotool("type", path))
					Xdotool("key", "Return");
				Thread.Sleep(1000);
			}
		});

		[Fact]
		public async Task DialogsReturnThePickedPathOrNullOnCancel()
		{
			var dir = Directory.CreateTempSubdirectory("it's ").FullName;
			var file = Path.Combine(dir, "pick.txt");
			File.WriteAllText(file, "");
			try
			{
				var answer = Answer(file);
				Assert.Equal(file, Dialogs.OpenFile("Text", "txt,md", dir));
				await answer;
				answer = Answer(null);
				Assert.Null(Dialogs.SaveFile("Text", "txt", "new.txt", dir));
				await answer;
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}
	}
}
