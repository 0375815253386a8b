/*
 * Decodes a layered sprite-animation file into one bitmap strip with every frame placed side by
 * side. Load reads the 128-byte header, then walks each frame's chunks, collecting layers, cels,
 * palette entries, tags and per-frame delays. Cels are converted to RGBA as they are read, so
 * 8-bit cels use whatever palette entries earlier chunks have set. After parsing, Load resizes the
 * target bitmap and calls DrawLayer on each root layer, which draws that layer's cels and then
 * recurses into its direct children.
 */
using System;
using System.Collections.Generic;

namespace Gaia.Engine {
	public static class Ase {
		/// <summary>
		/// Values are cast straight from the layer chunk's word, so their order must match the
		/// file's numbering; DrawLayer throws for every mode but Normal.
		/// </summary>
		private enum Blend {
			Normal,
			Multiply,
			Screen,
			Overlay,
			Darken,
			Lighten,
			ColorDodge,
			ColorBurn,
			HardLight,
			SoftLight,
			Difference,
			Exclusion,
			Hue,
			Saturation,
			Color,
			Luminosity,
			Addition,
			Subtract,
			Divide
		}

		/// <summary>
		/// FrameX is the frame's horizontal offset in the output strip; Link is -1 for a cel with
		/// its own pixels, otherwise the frame number whose cel in the same layer supplies them.
		/// </summary>
		private class Cel {
			public int Frame;
			public int FrameX;
			public int X;
			public int Y;
			public byte Opacity;
			public int Link;
			public Bitmap Pixels;
		}

		/// <summary>
		/// Flags are tested bit by bit; the Type word is 0 for image layers and 1 for group layers.
		/// </summary>
		private class Layer {
			public ushort Flags;
			public ushort Type;
			public ushort ChildLevel;
			public Blend BlendMode;
			public byte Opacity;
			public List<Cel> Cels = new List<Cel>();

			public bool Visible => (Flags & 0x1) != 0;
			public bool Background => (Flags & 0x8) != 0;
			public bool PreferLinked => (Flags & 0x10) != 0;
			public bool Reference => (Flags & 0x40) != 0;
			public bool IsImage => Type == 0;
			public bool IsGroup => Type == 1;
		}

		/// <summary>
		/// Chunk type words not listed here fall to the default case and are skipped by size.
		/// </summary>
		private enum ChunkType {
			OldPalette1 = 0x04,
			OldPalette2 = 0x11,
			Layer = 0x2004,
			Cel = 0x2005,
			CelExtra = 0x2006,
			ColorProfile = 0x2007,
			Mask = 0x2016,
			Path = 0x2017,
			FrameTags = 0x2018,
			Palette = 0x2019,
			UserData = 0x2020,
			Slice = 0x2022
		}

		/// <summary>
		/// Returns true or throws; tags and delays are appended to, not cleared, and bitmap is
		/// resized and overwritten.
		/// </summary>
		public static bool Load(BinReader bin, Bitmap bitmap, out int frameW, out int frameH, List<AseTag> tags, List<int> delays) {
			// Strings are a word length followed by that many bytes.
			void SkipString() {
				var len = bin.ReadWord();
				bin.SkipBytes(len);
			}

			bin.ReadDWord();

			var magic = bin.ReadWord();
			Console.WriteLine($"{magic:X4}");
			if (magic != 0xA5E0)
				throw new Exception("Header magic number incorrect.");

			var frames = bin.ReadWord();
			frameW = bin.ReadWord();
			frameH = bin.ReadWord();
			Console.WriteLine("Width: " + frameW);
			Console.WriteLine("Height: " + frameH);
			Console.WriteLine("Frames: " + frames);

			var colorDepth = bin.ReadWord();
			bin.ReadDWord();
			bin.ReadWord();
			bin.ReadDWord();
			bin.ReadDWord();

			var transparent = bin.ReadByte();
			bin.SkipBytes(3);
			bin.ReadWord();
			bin.ReadByte();
			bin.ReadByte();
			// Together with the reads above, this consumes exactly 128 header bytes.
			bin.SkipBytes(92);

			// Entries start as default Color4 values until a Palette chunk fills them, so an 8-bit
			// cel decoded before the palette gets those defaults.
			var palette = new Color4[256];
			var layers = new List<Layer>();

			for (var frame = 0; frame < frames; frame++) {
				bin.ReadDWord();

				var fmagic = bin.ReadWord();
				if (fmagic != 0xF1FA)
					throw new Exception("Frame magic number incorrect.");

				var oldChunks = bin.ReadWord();
				var duration = bin.ReadWord();
				bin.SkipBytes(2);
				delays.Add(duration);

				// A zero in the newer dword count means the older word count is used instead.
				var chunks = (int) bin.ReadDWord();
				if (chunks == 0)
					chunks = oldChunks;

				for (var i = 0; i < chunks; i++) {
					var chunkSize = (int) bin.ReadDWord();
					var chunkType = (ChunkType) bin.ReadWord();
					// The stored size includes the 6-byte dword and word just read, so a size of
					// 22 leaves 16 payload bytes.
					chunkSize -= 6;

					Console.WriteLine($"{chunkType}");
					switch (chunkType) {
						case ChunkType.OldPalette1: bin.SkipBytes(chunkSize); break;
						case ChunkType.OldPalette2: bin.SkipBytes(chunkSize); break;
						// Layers are indexed in the order their chunks appear, which is the index
						// cel chunks refer to.
						case ChunkType.Layer: {
							var layer = new Layer();
							layer.Flags = bin.ReadWord();
							layer.Type = bin.ReadWord();
							layer.ChildLevel = bin.ReadWord();
							bin.ReadWord(); // ignore width
							bin.ReadWord(); // ignore height
							layer.BlendMode = (Blend) bin.ReadWord();
							layer.Opacity = bin.ReadByte();
							bin.SkipBytes(3); // 3 for future use
							SkipString(); // name
							layers.Add(layer);
							break;
						}
						case ChunkType.Cel: {
							// End of the payload, used to skip the rest of the chunk or to size
							// compressed data.
							var end = bin.Position + chunkSize;
							var index = bin.ReadWord();
							if (index >= layers.Count)
								throw new Exception("Cel layer index out of range.");
							var layer = layers[index];
							// Cels of an invisible layer are never stored, so that layer draws
							// nothing.
							if (!layer.Visible) {
								Console.WriteLine("\tinvisible");
								bin.SkipBytes(end - bin.Position);
								break;
							}

							var cel = new Cel();
							cel.Frame = frame;
							// Frame 2 with a width of 32 gives an offset of 64.
							cel.FrameX = frame * frameW;
							cel.X = bin.ReadShort();
							cel.Y = bin.ReadShort();
							cel.Opacity = bin.ReadByte();
							cel.Link = -1;
							layer.Cels.Add(cel);

							var celType = bin.ReadWord();
							bin.SkipBytes(7);
							switch (celType) {
								case 0: {
									var w = bin.ReadWord();
									var h = bin.ReadWord();
									cel.Pixels = new Bitmap(w, h);
									Console.WriteLine("\traw: " + w + "," + h);
									var px = cel.Pixels.Pixels;
									// A 4x3 cel has 12 pixels, so 32-bit depth reads 48 bytes,
									// 16-bit reads 24 and 8-bit reads 12.
									var len = w * h;
									if (colorDepth == 32) {
										for (var i2 = 0; i2 < len; i2++) {
											px[i2].R = bin.ReadByte();
											px[i2].G = bin.ReadByte();
											px[i2].B = bin.ReadByte();
											px[i2].A = bin.ReadByte();
										}
									} else if (colorDepth == 16) {
										for (var i2 = 0; i2 < len; i2++) {
											px[i2].R = bin.ReadByte();
											px[i2].G = px[i2].R;
											px[i2].B = px[i2].R;
											px[i2].A = bin.ReadByte();
										}
									} else if (colorDepth == 8) {
										for (var i2 = 0; i2 < len; i2++) {
											var c = bin.ReadByte();
											px[i2] = palette[c];
										}
									} else {
										// Any other depth fills the cel with one fixed color
										// rather than failing.
										cel.Pixels.Clear(0xFF0000FF);
									}
									break;
								}
								case 1: {
									Console.WriteLine("\tlinked");
									cel.Link = bin.ReadWord();
									break;
								}
								case 2: {
									var w = bin.ReadWord();
									var h = bin.ReadWord();
									cel.Pixels = new Bitmap(w, h);
									var px = cel.Pixels.Pixels;
									var len = w * h;
									// Everything left in the chunk is treated as the compressed
									// stream.
									var compressedSize = end - bin.Position;
									var k = 0;
									Console.WriteLine("\tcompressed: " + w + "," + h);

									if (colorDepth == 32) {
										// The output buffer holds exactly len pixels at this
										// depth's bytes per pixel.
										var data = new byte[len * 4];
										bin.Inflate(compressedSize, data, data.Length);

										for (var i2 = 0; i2 < len; i2++) {
											px[i2].R = data[k++];
											px[i2].G = data[k++];
											px[i2].B = data[k++];
											px[i2].A = data[k++];
										}
									} else if (colorDepth == 16) {
										var data = new byte[len * 2];
										bin.Inflate(compressedSize, data, data.Length);

										for (var i2 = 0; i2 < len; i2++) {
											px[i2].R = data[k++];
											px[i2].G = px[i2].R;
											px[i2].B = px[i2].R;
											px[i2].A = data[k++];
										}
									} else if (colorDepth == 8) {
										var data = new byte[len];
										bin.Inflate(compressedSize, data, data.Length);

										for (var i2 = 0; i2 < len; i2++) {
											var c = data[k++];
											px[i2] = palette[c];
										}
									} else {
										cel.Pixels.Clear(0xFF0000FF);
									}
									break;
								}
								default: {
									Console.WriteLine("\tunknown");
									// The cel stays in the layer with null Pixels and Link -1, so
									// DrawLayer skips it.
									bin.SkipBytes(end - bin.Position);
									break;
								}
							}

							break;
						}
						case ChunkType.CelExtra: bin.SkipBytes(chunkSize); break;
						case ChunkType.ColorProfile: bin.SkipBytes(chunkSize); break;
						case ChunkType.Mask: bin.SkipBytes(chunkSize); break;
						case ChunkType.Path: bin.SkipBytes(chunkSize); break;
						case ChunkType.FrameTags: {
							var tagCount = bin.ReadWord();
							// Each tag is a from and to frame, a loop byte, skipped bytes, and a
							// word-length name.
							bin.SkipBytes(8);

							for (var j = 0; j < tagCount; j++) {
								var tag = new AseTag();
								tag.From = bin.ReadWord();
								tag.To = bin.ReadWord();
								tag.Loop = (AseLoop) bin.ReadByte();
								bin.SkipBytes(8);
								bin.SkipBytes(3);
								bin.ReadByte();
								var len = bin.ReadWord();
								tag.Name = bin.ReadChars(len);
								tags.Add(tag);
							}

							break;
						}
						case ChunkType.Palette: {
							// Entries first through last inclusive are read; an entry whose flag
							// word has bit 0 set is followed by a name string.
							var len = bin.ReadDWord();
							var first = bin.ReadDWord();
							var last = (int) bin.ReadDWord();
							bin.SkipBytes(8);

							for (var j = (int) first; j <= last; j++) {
								var hasName = (bin.ReadWord() & 1) != 0;
								var r = bin.ReadByte();
								var g = bin.ReadByte();
								var b = bin.ReadByte();
								var a = bin.ReadByte();
								// Entries outside 0..255 are still read to stay aligned but are
								// discarded.
								if (j >= 0 && j < palette.Length) {
									palette[j].R = r;
									palette[j].G = g;
									palette[j].B = b;
									palette[j].A = a;
									// The header's transparent index overrides whatever color the
									// file gives it.
									if (j == transparent)
										palette[j] = Color4.Transparent;
								}

								if (hasName)
									SkipString();
							}

							break;
						}
						case ChunkType.UserData: bin.SkipBytes(chunkSize); break;
						case ChunkType.Slice: bin.SkipBytes(chunkSize); break;
						default: bin.SkipBytes(chunkSize); break;
					}
				}
			}

			// Three frames of 32x16 give a 96x16 strip.
			bitmap.Resize(frameW * frames, frameH);
			bitmap.Clear();

			// Only root layers start here; nested layers are drawn by DrawLayer's recursion,
			// keeping file order as drawing order.
			for (var i = 0; i < layers.Count; i++) {
				var layer = layers[i];
				if (layer.ChildLevel == 0)
					DrawLayer(layers, i, bitmap);
			}

			return true;
		}

		/// <summary>
		/// Draws one layer's cels onto bmp, then recurses into the layers that directly follow it
		/// one level deeper.
		/// </summary>
		private static unsafe void DrawLayer(List<Layer> layers, int index, Bitmap bmp) {
			var layer = layers[index];

			BlendFunc func = null;

			if (layer.BlendMode == Blend.Normal) {
				// Straight-alpha source-over: output alpha is 1-(1-sa)(1-da), and each channel is
				// weighted by its alpha share. Source red 1 at alpha 0.5 over opaque black gives
				// alpha 1 and red 0.5, stored as 127.
				func = (src, dst) => {
					var c0 = stackalloc float[4] {dst.R / 255f, dst.G / 255f, dst.B / 255f, dst.A / 255f};
					var c1 = stackalloc float[4] {src.R / 255f, src.G / 255f, src.B / 255f, src.A / 255f};
					var c2 = stackalloc float[4];

					c2[3] = 1 - (1 - c1[3]) * (1 - c0[3]);
					c2[0] = c1[0] * c1[3] / c2[3] + c0[0] * c0[3] * (1 - c1[3]) / c2[3];
					c2[1] = c1[1] * c1[3] / c2[3] + c0[1] * c0[3] * (1 - c1[3]) / c2[3];
					c2[2] = c1[2] * c1[3] / c2[3] + c0[2] * c0[3] * (1 - c1[3]) / c2[3];

					return new Color4((byte) (c2[0] * 255), (byte) (c2[1] * 255), (byte) (c2[2] * 255), (byte) (c2[3] * 255));
				};
			} else {
				throw new Exception("Unsupported blend mode: " + layer.BlendMode);
			}

			foreach (var cel in layer.Cels) {
				Bitmap pixels;
				// A linked cel borrows the pixels of the same layer's cel for frame Link; if that
				// cel was never stored, nothing is drawn.
				if (cel.Link >= 0)
					pixels = layer.Cels.Find(c => c.Frame == cel.Link)?.Pixels;
				else
					pixels = cel.Pixels;

				if (pixels != null) {
					// The frame offset places the cel within its own frame of the strip.
					var tx = cel.FrameX + cel.X;
					var ty = cel.Y;
					var tw = pixels.Width;
					var th = pixels.Height;
					// A cel left of the canvas keeps out of the frame before it.
					var sx = Math.Max(0, -cel.X);
					bmp.CopyPixels(pixels, sx, 0, tw - sx, th, tx + sx, ty, func);
				}
			}

			// The scan ends at the first layer at this depth or shallower, which marks the end of
			// this group's children; only direct children are drawn here, and deeper ones are
			// reached by recursion.
			for (var i = index + 1; i < layers.Count; i++) {
				if (layers[i].ChildLevel <= layer.ChildLevel)
					break;
				if (layers[i].ChildLevel == layer.ChildLevel + 1)
					DrawLayer(layers, i, bmp);
			}
		}
	}
}
