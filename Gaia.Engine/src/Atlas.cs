/*
 * Keeps one texture holding many named regions: plain images, tilesets and fonts whose glyphs are
 * regions too. Each kind is stored twice, in a list for index access and in an ordinal dictionary
 * for path lookup, and the Add methods and LoadJson fill both. LoadJson reads images, then
 * tilesets, then fonts, and SaveJson writes them back in list order so indices survive a round
 * trip. Images and glyphs take the atlas's Texture when they are constructed, so the texture has
 * to be set before any of them are created. AtlasFont also keeps kerning by character pair and
 * measures text from glyph advances.
 */
using System;
using System.Collections.Generic;

namespace Gaia.Engine {
	public class Atlas {
		public Texture Texture { get; private set; }
		public Bitmap Bitmap { get; private set; }
		public int ImageCount => this.images.Count;
		public int FontCount => this.fonts.Count;
		public int TilesetCount => this.tilesets.Count;

		private List<AtlasImage> images = new List<AtlasImage>();
		private List<AtlasFont> fonts = new List<AtlasFont>();
		private List<AtlasTileset> tilesets = new List<AtlasTileset>();
		/// <summary>
		/// Ordinal comparers make path matching case-sensitive and independent of culture.
		/// </summary>
		private Dictionary<string, AtlasImage> imageLookup = new Dictionary<string, AtlasImage>(StringComparer.Ordinal);
		private Dictionary<string, AtlasFont> fontLookup = new Dictionary<string, AtlasFont>(StringComparer.Ordinal);
		private Dictionary<string, AtlasTileset> tilesetLookup = new Dictionary<string, AtlasTileset>(StringComparer.Ordinal);

		public Atlas(Texture texture) {
			this.Texture = texture;
		}

		public Atlas(Bitmap bitmap) {
			this.Bitmap = bitmap;
		}

		/// <summary>
		/// The texture is created and smoothed before LoadJson because each image and glyph
		/// captures Texture in its constructor.
		/// </summary>
		public Atlas(string bitmapFile, string jsonFile) {
			Texture = Texture.Create(new Bitmap(bitmapFile));
			Texture.SetSmooth(true, true);
			this.LoadJson(Json.LoadObjectFile(jsonFile));
		}

		/// <summary>
		/// All three arrays must be present. Loading adds to any existing content, and
		/// Dictionary.Add throws on a path that is already registered, so a second load of the same
		/// data fails.
		/// </summary>
		public void LoadJson(JsonObject json) {
			foreach (JsonObject j in json.Get<JsonArray>("images").Objects) {
				var image = new AtlasImage(this, j);
				this.images.Add(image);
				this.imageLookup.Add(image.Path, image);
			}

			foreach (JsonObject j in json.Get<JsonArray>("tilesets").Objects) {
				var tileset = new AtlasTileset(this, j);
				this.tilesets.Add(tileset);
				this.tilesetLookup.Add(tileset.Path, tileset);
			}

			foreach (JsonObject j in json.Get<JsonArray>("fonts").Objects) {
				var font = new AtlasFont(this, j);
				this.fonts.Add(font);
				// Fonts without a path go only into the list and are found by index or by
				// GetFont(path, size).
				if (font.Path != null)
					this.fontLookup.Add(font.Path, font);
			}
		}

		/// <summary>
		/// Lists are written in insertion order, so GetImage(int) and the other index getters
		/// return the same entries after the JSON is reloaded.
		/// </summary>
		public JsonObject SaveJson() {
			var json = new JsonObject();
			JsonArray arr;
			JsonObject obj;

			arr = new JsonArray();
			foreach (var img in this.images) {
				obj = new JsonObject();
				img.WriteJson(obj);
				arr.Add(obj);
			}
			json.Set("images", arr);

			arr = new JsonArray();
			foreach (var tileset in this.tilesets) {
				obj = new JsonObject();
				tileset.WriteJson(obj);
				arr.Add(obj);
			}
			json.Set("tilesets", arr);

			arr = new JsonArray();
			foreach (var font in this.fonts) {
				obj = new JsonObject();
				font.WriteJson(obj);
				arr.Add(obj);
			}
			json.Set("fonts", arr);

			return json;
		}

		public AtlasImage GetImage(int index) {
			return this.images[index];
		}

		public AtlasImage GetImage(string path) {
			// The indexer throws KeyNotFoundException for an unknown path, unlike
			// GetTileset(string), which returns null.
			return this.imageLookup[path];
		}

		public bool TryGetImage(string path, out AtlasImage result) {
			return this.imageLookup.TryGetValue(path, out result);
		}

		public AtlasFont GetFont(int index) {
			return this.fonts[index];
		}

		public AtlasFont GetFont(string path) {
			return this.fontLookup[path];
		}

		public bool TryGetFont(string path, out AtlasFont result) {
			return this.fontLookup.TryGetValue(path, out result);
		}

		/// <summary>
		/// A linear scan that compares size as well as path, and it also matches a null path. This
		/// reaches fonts left out of fontLookup, such as several pathless fonts of different sizes.
		/// </summary>
		public AtlasFont GetFont(string path, int size) {
			foreach (var font in this.fonts) {
				if (font.Size == size && font.Path == path)
					return font;
			}

			return null;
		}

		public AtlasTileset GetTileset(int index) {
			return this.tilesets[index];
		}

		public AtlasTileset GetTileset(string path) {
			// Returns null when the path is missing, and CreateAtlas relies on this to create each
			// tileset on its first tile.
			this.tilesetLookup.TryGetValue(path, out var tileset);
			return tileset;
		}

		public bool TryGetTileset(string path, out AtlasTileset result) {
			return this.tilesetLookup.TryGetValue(path, out result);
		}

		/// <summary>
		/// AtlasPacker passes the source bitmap's full size as w and h and the trim origin as the
		/// offsets, while rect is the region in the texture.
		/// </summary>
		public AtlasImage AddImage(string path, RectangleI rect, int w, int h, int offsetX, int offsetY, bool rotate90) {
			if (this.imageLookup.ContainsKey(path))
				throw new Exception("Atlas already contains image with path: " + path);

			var img = new AtlasImage(this, path, ref rect, w, h, offsetX, offsetY, rotate90);
			this.images.Add(img);
			this.imageLookup[path] = img;
			return img;
		}

		public AtlasImage AddImage(string path, RectangleI rect) {
			// An untrimmed image has a full size equal to its rect, zero offsets and no rotation.
			return this.AddImage(path, rect, rect.W, rect.H, 0, 0, false);
		}

		public AtlasTileset AddTileset(string path, int tileW, int tileH, int cols, int rows) {
			if (this.tilesetLookup.ContainsKey(path))
				throw new Exception("Atlas already contains tileset with path: " + path);

			var tileset = new AtlasTileset(this, path, tileW, tileH, cols, rows);
			this.tilesets.Add(tileset);
			this.tilesetLookup[path] = tileset;
			return tileset;
		}

		public AtlasFont AddFont(string path, int glyphCount, int size, float ascent, float descent, float lineGap, FontType type, int sdfRange) {
			// A null path is allowed and skips the duplicate check, so any number of pathless
			// fonts can be added.
			if ((path != null) && this.fontLookup.ContainsKey(path))
				throw new Exception("Atlas already contains font with path: " + path);

			var font = new AtlasFont(this, path, glyphCount, size, ascent, descent, lineGap, type, sdfRange);
			this.fonts.Add(font);
			if (path != null)
				this.fontLookup[path] = font;

			return font;
		}
	}

	public class AtlasFont {
		public Atlas Atlas { get; private set; }
		public string Path { get; private set; }
		public int GlyphCount { get; private set; }
		public int Size { get; private set; }
		public float Ascent { get; private set; }
		public float Descent { get; private set; }
		public float LineGap { get; private set; }
		public FontType FontType { get; private set; }
		public int SdfRange { get; private set; }
		/// <summary>
		/// Ascent 12 and descent -4 give a line height of 16.
		/// </summary>
		public float LineHeight => this.Ascent - this.Descent;

		private AtlasGlyph[] glyphs;
		private Dictionary<char, AtlasGlyph> lookup = new Dictionary<char, AtlasGlyph>();
		private Dictionary<KernPair, float> kerning = new Dictionary<KernPair, float>();

		private struct KernPair {
			public char Left;
			public char Right;
			/// <summary>
			/// The hash depends on order, so (a, b) and (b, a) are separate keys with their own
			/// amounts.
			/// </summary>
			public override int GetHashCode() => ((17 * 23 + this.Left.GetHashCode()) * 23) + this.Right.GetHashCode();
		}

		internal AtlasFont(Atlas atlas, string path, int glyphCount, int size, float ascent, float descent, float lineGap, FontType type, int sdfRange) {
			this.Atlas = atlas;
			this.Path = path;
			this.GlyphCount = glyphCount;
			this.Size = size;
			this.Ascent = ascent;
			this.Descent = descent;
			this.LineGap = lineGap;
			this.FontType = type;
			this.SdfRange = sdfRange;
			this.glyphs = new AtlasGlyph[glyphCount];
		}

		/// <summary>
		/// Each glyph goes into the slot given by its "i" value, not by its position in the array,
		/// and slots not listed stay null. The type defaults to "msdf" and is parsed ignoring case.
		/// </summary>
		internal AtlasFont(Atlas atlas, JsonObject json) {
			this.Atlas = atlas;
			this.Path = json.Get<string>("path");
			this.GlyphCount = json.Get<int>("count");
			this.Size = json.Get<int>("size");
			this.Ascent = json.Get<float>("ascent");
			this.Descent = json.Get<float>("descent");
			this.LineGap = json.Get<float>("gap");
			this.FontType = Enum.Parse<FontType>(json.Get<string>("type", "msdf"), true);
			this.SdfRange = json.Get<int>("range");
			this.glyphs = new AtlasGlyph[this.GlyphCount];

			foreach (JsonObject j in json.Get<JsonArray>("glyphs").Objects) {
				var i = j.Get<int>("i");
				this.glyphs[i] = new AtlasGlyph(this, j);
				// Keyed by character, so if two glyphs share a character the later one wins the
				// lookup.
				this.lookup[this.glyphs[i].Char] = this.glyphs[i];
			}
		}

		public void WriteJson(JsonObject json) {
			json.Set("path", this.Path);
			json.Set("count", this.GlyphCount);
			json.Set("size", this.Size);
			json.Set("ascent", this.Ascent);
			json.Set("descent", this.Descent);
			json.Set("gap", this.LineGap);
			// Written in lower case, which the case-insensitive parse on load reads back.
			json.Set("type", this.FontType.ToString().ToLowerInvariant());
			json.Set("range", this.SdfRange);
			var arr = new JsonArray();
			int i = 0;
			// Every slot must hold a glyph before saving, because each slot is written with its
			// index as "i".
			foreach (var glyph in glyphs) {
				var obj = new JsonObject();
				obj.Set("i", i++);
				glyph.WriteJson(obj);
				arr.Add(obj);
			}
			json.Set("glyphs", arr);
		}

		public AtlasGlyph SetGlyph(int index, char chr, float advance, RectangleI rect, int w, int h, int offsetX, int offsetY, bool rotate90) {
			// The bounds come from GlyphCount, which is fixed when the glyph array is created.
			if ((index < 0) || (index >= this.GlyphCount))
				throw new IndexOutOfRangeException("index");
			this.glyphs[index] = new AtlasGlyph(this, chr, advance, ref rect, w, h, offsetX, offsetY, rotate90);
			this.lookup[chr] = this.glyphs[index];
			return this.glyphs[index];
		}

		public void SetKerning(char leftChar, char rightChar, float kerning) {
			KernPair pair;
			pair.Left = leftChar;
			pair.Right = rightChar;
			this.kerning[pair] = kerning;
		}

		public float GetKerning(char leftChar, char rightChar) {
			KernPair pair;
			pair.Left = leftChar;
			pair.Right = rightChar;
			// An unknown pair leaves amount at float's default of 0, so unkerned pairs add
			// nothing.
			this.kerning.TryGetValue(pair, out var amount);
			return amount;
		}

		public AtlasGlyph GetGlyph(char chr) {
			this.lookup.TryGetValue(chr, out var glyph);
			return glyph;
		}

		public bool TryGetGlyph(char chr, out AtlasGlyph glyph) {
			return this.lookup.TryGetValue(chr, out glyph);
		}

		public AtlasGlyph GetGlyphAt(int index) {
			return this.glyphs[index];
		}

		/// <summary>
		/// Yields all GlyphCount slots, including null ones that were never set.
		/// </summary>
		public IEnumerable<AtlasGlyph> Glyphs {
			get {
				for (int i = 0; i < GlyphCount; i++) {
					yield return this.glyphs[i];
				}
			}
		}

		/// <summary>
		/// Returns the widest line. Advances are summed, with kerning added between consecutive
		/// known glyphs, and a newline resets both the running width and the kerning chain. A
		/// character with no glyph adds nothing and breaks the chain. With advances a=5, b=6, c=7
		/// and kerning(a,b)=-1, "ab\nc" gives max(10, 7) = 10.
		/// </summary>
		public float GetWidth(ref string text) {
			if ((text == null) || (text.Length == 0))
				return 0;

			var max = 0f;
			var x = 0f;
			AtlasGlyph lastGlyph = null;

			for (var i = 0; i < text.Length; i++) {
				var ch = text[i];
				if (ch == '\n') {
					max = Math.Max(max, x);
					x = 0;
					lastGlyph = null;
				} else {
					if (this.lookup.TryGetValue(ch, out var glyph)) {
						if (lastGlyph != null)
							x += this.GetKerning(lastGlyph.Char, ch);

						x += glyph.Advance;
						lastGlyph = glyph;
					} else {
						lastGlyph = null;
					}
				}
			}

			return Math.Max(max, x);
		}

		public float GetWidth(string text) {
			return this.GetWidth(ref text);
		}

		public float GetHeight(ref string text) {
			if ((text == null) || (text.Length == 0))
				return 0;

			// There is one more line than there are newlines. Two lines with LineHeight 16 and
			// LineGap 2 give 16*2 + 2*1 = 34.
			int lineCount = 1;

			for (int i = text.IndexOf('\n', 0); i >= 0; i = text.IndexOf('\n', i + 1))
				lineCount++;

			return (this.LineHeight * lineCount) + (this.LineGap * (lineCount - 1));
		}

		public float GetHeight(string text) {
			return this.GetHeight(ref text);
		}

		public void Measure(ref string text, out float w, out float h) {
			w = this.GetWidth(ref text);
			h = this.GetHeight(ref text);
		}

		public void Measure(string text, out float w, out float h) {
			this.Measure(ref text, out w, out h);
		}

		public void Measure(ref string text, float size, out float w, out float h) {
			this.Measure(ref text, out w, out h);
			// Scales from the font's native Size to the requested size. Because size is a float
			// the division is not integer: asking for 32 from a 16-pixel font doubles both values.
			w *= size / this.Size;
			h *= size / this.Size;
		}

		public void Measure(string text, float size, out float w, out float h) {
			this.Measure(ref text, size, out w, out h);
		}
	}

	public class AtlasGlyph : SubTexture {
		public AtlasFont Font { get; private set; }
		public char Char { get; private set; }
		public float Advance { get; private set; }

		public AtlasGlyph(AtlasFont font, char chr, float advance, ref RectangleI rect, int w, int h, int offX, int offY, bool rot90)
			: base(font.Atlas.Texture, rect, w, h, offX, offY, rot90) {
			this.Font = font;
			this.Char = chr;
			this.Advance = advance;
		}

		public AtlasGlyph(AtlasFont font, JsonObject json)
			: base(font.Atlas.Texture, json) {
			this.Font = font;
			// The character is stored as its integer code.
			this.Char = (char) json.Get<int>("chr");
			this.Advance = json.Get<float>("adv");
		}

		public override void WriteJson(JsonObject json) {
			json.Set("chr", (int) this.Char);
			json.Set("adv", this.Advance);
			// The glyph fields go in first, then the base writes its region fields into the same
			// object.
			base.WriteJson(json);
		}
	}

	public class AtlasImage : SubTexture {
		public Atlas Atlas { get; private set; }
		public string Path { get; private set; }

		internal AtlasImage(Atlas atlas, string path, ref RectangleI rect, int w, int h, int offX, int offY, bool rot90)
			: base(atlas.Texture, rect, w, h, offX, offY, rot90) {
			this.Atlas = atlas;
			this.Path = path;
		}

		internal AtlasImage(Atlas atlas, JsonObject json)
			: base(atlas.Texture, json) {
			this.Atlas = atlas;
			this.Path = json.Get<string>("path");
		}

		public override void WriteJson(JsonObject json) {
			json.Set("path", this.Path);
			base.WriteJson(json);
		}
	}
}
