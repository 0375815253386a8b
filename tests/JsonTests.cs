/*
 * Tests Gaia.Engine's Json parser and writer and the Atlas loader, with no game running. The tests
 * cover how number types are decided, that Stringify keeps key order and tab indentation, and how
 * Get converts values and falls back to defaults. They also cover numbers under a comma culture,
 * the Utf8JsonReader helpers, parse errors that give line and column, and atlas lookups that
 * return null.
 */
using System;
using System.Globalization;
using System.Text.Json;
using Gaia.Engine;
using Xunit;

namespace Tests
{
	public class JsonTests
	{
		[Fact]
		public void TextRoundTripKeepsOrderAndTypes()
		{
			var text = "{\"b\": 2, \"a\": [1, 2.5, \"x\\\"y\", true, null, {}], \"f\": 3.0, \"o\": {\"k\": false}}";
			var obj = Json.ParseObject(text);
			var arr = obj.Get<JsonArray>("a");
			// 1 stays an int while 2.5 becomes a float, and the escaped quote comes back as a
			// plain quote.
			Assert.Equal(new object[] { 1, 2.5f, "x\"y", true, null }, new[] { arr[0], arr[1], arr[2], arr[3], arr[4] });
			// 3.0 is read as a float even though its value is whole, so the decimal point decides
			// the type.
			Assert.IsType<float>(obj.Get<object>("f"));

			var written = obj.Stringify();
			// Keys come out in source order (b, a, f, o), not sorted. 3.0 is written with its
			// ".0", so it reads back as a float, and the empty object is written as {}.
			Assert.Equal("{\n\t\"b\": 2,\n\t\"a\": [\n\t\t1,\n\t\t2.5,\n\t\t\"x\\\"y\",\n\t\ttrue,\n\t\tnull,\n\t\t{}\n\t],\n"
				+ "\t\"f\": 3.0,\n\t\"o\": {\n\t\t\"k\": false\n\t}\n}", written.Replace("\r\n", "\n"));
			// Writing the reparsed text again gives identical output.
			Assert.Equal(written, Json.ParseObject(written).Stringify());
		}

		[Fact]
		public void GetConvertsAndDefaults()
		{
			var obj = Json.ParseObject("{\"i\": 4, \"s\": \"true\", \"n\": null, \"o\": {}}");
			Assert.Equal(4f, obj.Get<float>("i"));
			// The int 4 converts to the float 4 and to the string "4".
			Assert.Equal("4", obj.Get<string>("i"));
			Assert.Equal(0, obj.Get<int>("missing"));
			Assert.Equal(0, obj.Get<int>("n"));
			Assert.Null(obj.Get<JsonArray>("missing"));
			Assert.Equal("0", obj.Get<string>("missing", "0"));
			Assert.Equal("true", obj.Get<string>("s", "0"));
			Assert.NotNull(obj.Get<JsonObject>("o"));
			Assert.False(obj.TryGet<string>("missing", out var none));
			Assert.True(obj.TryGet<string>("s", out var s) && s == "true");

			// Setting an existing key replaces its value in place. Count stays 4 and "i" stays
			// first in the output.
			obj.Set("i", 5);
			Assert.Equal(4, obj.Count);
			Assert.Equal("{\n\t\"i\": 5,", obj.Stringify().Replace("\r\n", "\n").Substring(0, 10));
		}

		[Fact]
		public void EscapesAndFloatsReadUnderACommaCulture()
		{
			var culture = CultureInfo.CurrentCulture;
			// de-DE uses a comma as its decimal separator, so reading or writing floats by the
			// current culture would fail here.
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				var obj = Json.ParseObject("{\"f\": 2.5, \"s\": \"a\\/b\\u00e9\"}");
				Assert.Equal((2.5f, "a/b\u00e9"), (obj.Get<float>("f"), obj.Get<string>("s")));
				// 1e20 has to survive writing and reparsing under the same culture.
				obj.Set("big", 1e20f);
				var back = Json.ParseObject(obj.Stringify());
				Assert.Equal((2.5f, 1e20f), (back.Get<float>("f"), back.Get<float>("big")));
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
			}
		}

		[Fact]
		public void ReaderExtensionsMoveTheCallersReaderOn()
		{
			// The test passes only if each helper advances this reader past its token, so that the
			// next helper sees the one that follows.
			var reader = new Utf8JsonReader("{\"a\": []}"u8);
			reader.ReadStartObject();
			Assert.Equal("a", reader.ReadPropertyName());
			reader.ReadStartArray();
			reader.ReadEndArray();
			reader.ReadEndObject();
		}

		[Fact]
		public void TruncatedTextGivesTheParsersError()
		{
			// `{"a": 12` is 8 characters long, so column 9 is just past the end. Likewise "[7"
			// fails at column 3.
			Assert.Equal("(1:9) Error parsing object.", Assert.Throws<Exception>(() => Json.ParseObject("{\"a\": 12")).Message);
			Assert.Equal("(1:3) Error parsing array.", Assert.Throws<Exception>(() => Json.ParseArray("[7")).Message);
		}

		/// <summary>
		/// An 8×8 texture whose GPU calls do nothing, so Atlas can be built without a GL context.
		/// </summary>
		class FakeTexture : Texture
		{
			public override int Width => 8;
			public override int Height => 8;
			protected override void Init(bool renderTarget) { }
			protected override void Dispose(bool destructor) { }
			public override void SetPixels(int width, int height, Color4[] pixels) { }
			public override void SetSmooth(bool min, bool mag) { }
			public override void SetWrap(bool wrapX, bool wrapY) { }
			public override void GetPixels(Color4[] pixels) { }
		}

		[Fact]
		public void AtlasJsonLoadsAndMissingLookupsAreNull()
		{
			var sub = "\"rx\": 4, \"ry\": 0, \"rw\": 4, \"rh\": 4, \"w\": 4, \"h\": 4, \"ox\": 0, \"oy\": 0, \"rot\": false";
			var atlas = new Atlas(new FakeTexture());
			atlas.LoadJson(Json.ParseObject("{\"images\": [{\"path\": \"img\", " + sub + "}],"
				+ "\"tilesets\": [{\"path\": \"ts\", \"tw\": 4, \"th\": 4, \"cols\": 2, \"rows\": 1, \"tiles\": [{\"col\": 1, \"row\": 0, " + sub + "}]}],"
				+ "\"fonts\": [{\"path\": \"font\", \"count\": 1, \"size\": 8, \"ascent\": 7, \"descent\": -2.5, \"gap\": 0, \"range\": 2,"
				+ "\"glyphs\": [{\"i\": 0, \"chr\": 65, \"adv\": 5, " + sub + "}]}]}"));

			var tiles = atlas.GetTileset("ts");
			// The tileset is 2×1 but lists only tile (1, 0), so (0, 0) is null.
			Assert.True(tiles.GetTile(1, 0) != null && tiles.GetTile(0, 0) == null);
			Assert.Null(atlas.GetTileset("missing"));
			var font = atlas.GetFont("font");
			Assert.Equal(7f, font.Ascent);
			// The glyph was loaded for chr 65, which is 'A'. 'B' has no entry and gives null.
			Assert.Equal(5f, font.GetGlyph('A').Advance);
			Assert.Null(font.GetGlyph('B'));
		}
	}
}
