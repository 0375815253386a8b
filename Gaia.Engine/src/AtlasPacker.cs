/*
 * Collects loose bitmaps, tile sheets and font glyphs as pack items, packs their rectangles into
 * one texture, then builds an Atlas that points into it. Each add call crops, extrudes and trims
 * the item's pixels and passes it to AddItem. AddItem stores it in a growing array and marks it as
 * a copy when an earlier item has the same settings and pixels. Pack estimates the needed area,
 * gives each item that is not a copy to a RectPacker and records the texture size. CreateAtlas
 * draws the pixels and registers the images, tilesets and glyphs. Adds and Pack throw only once
 * CreateAtlas has set the atlas, and CreateAtlas throws until a Pack call has succeeded.
 */
using System;
using System.Collections.Generic;

namespace Gaia.Engine
{
    public class AtlasPacker
    {
        /// <summary>
        /// Set only when a Pack call succeeds, and CreateAtlas requires it.
        /// </summary>
        public bool Packed { get; private set; }
        /// <summary>
        /// The packed bounds, each rounded up by Calc.NextPowerOf2; CreateAtlas uses them for the
        /// bitmap and the texture.
        /// </summary>
        public int PackedW { get; private set; }
        public int PackedH { get; private set; }

        /// <summary>
        /// Each count is how many slots of the matching array are in use; the arrays start at one
        /// slot and double when full.
        /// </summary>
        private int tilesCount, fontsCount, itemsCount;
        private PackTiles[] tiles = new PackTiles[1];
        private PackFont[] fonts = new PackFont[1];
        private PackItem[] items = new PackItem[1];

        /// <summary>
        /// Keyed by item index and filled by RectPacker.Pack; holds only items that are not copies,
        /// with padding included in each rect.
        /// </summary>
        private Dictionary<int, RectangleI> packedRects = new Dictionary<int, RectangleI>();
        /// <summary>
        /// Maps a content hash to the index of the latest item stored under that hash that is not a
        /// copy.
        /// </summary>
        private Dictionary<int, int> hashed = new Dictionary<int, int>();

        private Atlas atlas;
        private Bitmap bitmap;

        public AtlasPacker()
        {

        }

        private void AddTiles(ref PackTiles item)
        {
            // Doubling keeps the appends cheap: one slot grows to 2, 4, 8 and so on.
            if (tilesCount >= tiles.Length)
                Array.Resize(ref tiles, tiles.Length * 2);
            tiles[tilesCount++] = item;
        }

        private void AddFont(ref PackFont item)
        {
            if (fontsCount >= fonts.Length)
                Array.Resize(ref fonts, fonts.Length * 2);
            fonts[fontsCount++] = item;
        }

        /// <summary>
        /// Tile and glyph loops pass one reused item by ref, so every field that can differ is set
        /// again before each call.
        /// </summary>
        private void AddItem(ref PackItem item)
        {
            // hash the data
            int hash = 17;
            hash = Hash.Value(hash, item.Type);
            hash = Hash.Value(hash, item.CanRotate);
            hash = Hash.Value(hash, item.Padding);
            // The hash covers the whole bitmap. Equal hashes are only a candidate, so the trimmed
            // rects are compared pixel by pixel below.
            hash = Hash.Value(hash, item.Bitmap.Hash());

            // Reset here because a reused item may still carry the CopyOf of the previous call.
            item.CopyOf = -1;

            // Grown before either store below, since both paths write at itemsCount.
            if (itemsCount >= items.Length)
                Array.Resize(ref items, items.Length * 2);

            // see if another item shares the same hash
            if (hashed.TryGetValue(hash, out int same))
            {
                var other = items[same];

                // if it matches the rect AND the data dimensions, it is a copy
                if (item.Type == other.Type &&
                    item.CanRotate == other.CanRotate &&
                    item.Padding == other.Padding &&
                    item.Bitmap.RectEquals(ref item.Rect, other.Bitmap, ref other.Rect))
                {
                    // A copy is still stored so CreateAtlas registers it, but Pack skips it and
                    // CreateAtlas reuses the packed rect of index same.
                    item.CopyOf = same;
                    items[itemsCount++] = item;
                    return;
                }
            }

            // A colliding hash with different pixels overwrites the entry, so later items are
            // compared against this newest item.
            hashed[hash] = itemsCount;
            items[itemsCount++] = item;
        }

        private void CheckIfAlreadyPacked()
        {
            // The check is on atlas, which only CreateAtlas sets, so adds and further Pack calls
            // still work after an earlier Pack.
            if (atlas != null)
                throw new Exception("Atlas is already packed.");
        }

        /// <summary>
        /// The file name doubles as the lookup path in the atlas.
        /// </summary>
        public void AddBitmap(string file, bool premultiply, bool trim, bool canRotate, int padding, int extrude)
        {
            Bitmap bitmap = new Bitmap(file);
            if (premultiply)
                bitmap.Premultiply();
            AddBitmap(file, bitmap, trim, canRotate, padding, extrude);
        }

        /// <summary>
        /// Extrusion runs before trimming, so the trimmed bounds include the extruded border.
        /// </summary>
        public void AddBitmap(string path, Bitmap bitmap, bool trim, bool canRotate, int padding, int extrude)
        {
            CheckIfAlreadyPacked();

            var item = new PackItem()
            {
                Type = PackType.Bitmap,
                CopyOf = -1,
                Bitmap = bitmap,
                CanRotate = canRotate,
                Padding = padding
            };
            item.BData.Path = path;

            // extrude
            if (extrude > 0)
            {
                // The Ext fields record how much border each side gained, so CreateAtlas can shave
                // it off the rect it hands to the atlas.
                bitmap.ExtrudeEdges(extrude);
                item.BData.ExtR = extrude;
                item.BData.ExtL = extrude;
                item.BData.ExtT = extrude;
                item.BData.ExtB = extrude;
            }

            // clip it
            if (trim)
            {
                // A side whose trimmed bounds pull in from the bitmap edge gets no recorded
                // extrusion. With bounds X = 3, ExtL becomes 0 and CreateAtlas leaves that side
                // uncut.
                item.Rect = bitmap.GetPixelBounds();
                if (item.Rect.X > 0)
                    item.BData.ExtL = 0;
                if (item.Rect.Y > 0)
                    item.BData.ExtT = 0;
                if (item.Rect.Right < bitmap.Width)
                    item.BData.ExtR = 0;
                if (item.Rect.Bottom < bitmap.Height)
                    item.BData.ExtB = 0;
            }
            else
            {
                // Untrimmed, the rect is the full bitmap at origin 0,0.
                item.Rect = new RectangleI(bitmap.Width, bitmap.Height);
            }

            // add it
            AddItem(ref item);
        }

        public void AddTiles(string file, bool premultiply, int tileW, int tileH, bool trim, bool canRotate, int padding, int extrude, int spacing, int margL, int margR, int margT, int margB)
        {
            Bitmap bitmap = new Bitmap(file);
            if (premultiply)
                bitmap.Premultiply();
            AddTiles(file, bitmap, tileW, tileH, trim, canRotate, padding, extrude, spacing, margL, margR, margT, margB);
        }

        /// <summary>
        /// Writes one PackTiles record for the sheet, then cuts it into tiles that all share that
        /// record through TilesIndex.
        /// </summary>
        public void AddTiles(string path, Bitmap bitmap, int tileW, int tileH, bool trim, bool canRotate, int padding, int extrude, int spacing, int margL, int margR, int margT, int margB)
        {
            CheckIfAlreadyPacked();

            var pTiles = new PackTiles
            {
                Path = path,
                Width = bitmap.Width,
                Height = bitmap.Height,
                TileW = tileW,
                TileH = tileH,
                Spacing = spacing,
                MargR = margR,
                MargL = margL,
                MargT = margT,
                MargB = margB,
            };
            AddTiles(ref pTiles);

            var item = new PackItem()
            {
                Type = PackType.Tile,
                CopyOf = -1,
                CanRotate = canRotate,
                Padding = padding,
            };
            // tilesCount - 1 is the slot that AddTiles(ref) just filled.
            item.TData.TilesIndex = tilesCount - 1;

            // Adding spacing once allows for the missing gap after the last column. For a width of
            // 100, margins of 2 and 2, spacing 1 and tileW 16, this gives (100 - 4 + 1) / 17 = 5
            // columns. Any partial cell is dropped.
            int cols = (bitmap.Width - (margL + margR) + spacing) / (tileW + spacing);
            int rows = (bitmap.Height - (margT + margB) + spacing) / (tileH + spacing);
            for (int row = 0; row < rows; row++)
            {
                for (int col = 0; col < cols; col++)
                {
                    var rect = new RectangleI(tileW, tileH);
                    rect.X = margL + (tileW + spacing) * col;
                    rect.Y = margT + (tileH + spacing) * row;

                    // A fully transparent cell adds no item, so its tile is never set and GetTile
                    // returns null for it.
                    if (bitmap.IsTransparent(ref rect))
                        continue;

                    // Each tile gets its own bitmap, because the reused item would otherwise share
                    // pixels across tiles.
                    item.Bitmap = new Bitmap(tileW, tileH);
                    item.Bitmap.CopyPixels(bitmap, rect.X, rect.Y, rect.W, rect.H, 0, 0);

                    // extrude
                    if (extrude > 0)
                    {
                        // The Ext fields are set again on each pass because trimming may have
                        // zeroed them for the previous tile.
                        item.Bitmap.ExtrudeEdges(extrude);
                        item.TData.ExtL = extrude;
                        item.TData.ExtT = extrude;
                        item.TData.ExtR = extrude;
                        item.TData.ExtB = extrude;
                    }

                    // setting the tile column/row for this item
                    item.TData.Col = col;
                    item.TData.Row = row;

                    // clip it
                    if (trim)
                    {
                        // This trims in the same way as AddBitmap, but on the tile's own bitmap,
                        // so offsets are relative to the tile cell.
                        item.Rect = item.Bitmap.GetPixelBounds();
                        if (item.Rect.X > 0)
                            item.TData.ExtL = 0;
                        if (item.Rect.Y > 0)
                            item.TData.ExtT = 0;
                        if (item.Rect.Right < item.Bitmap.Width)
                            item.TData.ExtR = 0;
                        if (item.Rect.Bottom < item.Bitmap.Height)
                            item.TData.ExtB = 0;
                    }
                    else
                    {
                        item.Rect = new RectangleI(item.Bitmap.Width, item.Bitmap.Height);
                    }

                    // add it
                    AddItem(ref item);
                }
            }
        }

        /// <summary>
        /// Records the font once, then adds one item per glyph. Every item points at that record
        /// through FontIndex.
        /// </summary>
        private void AddFont(string path, FontSize fontSize, FontType type, int extent, int range, bool trim, bool canRotate, int padding)
        {
            CheckIfAlreadyPacked();
            var pfont = new PackFont
            {
                Path = path,
                FontSize = fontSize,
                Type = type,
                Range = range
            };
            AddFont(ref pfont);

            var item = new PackItem()
            {
                Type = PackType.Glyph,
                CopyOf = -1,
                CanRotate = canRotate,
                Padding = padding
            };
            item.GData.FontIndex = fontsCount - 1;

            for (int i = 0; i < fontSize.GlyphCount; i++)
            {
                item.GData.Index = i;
                switch (type)
                {
                    case FontType.Bitmap:
                        // Each creator returns the glyph's pixels and fills its metrics in
                        // GData.Glyph. The SDF and MSDF creators also take padding and range.
                        item.Bitmap = fontSize.CreateBitmap(i, out item.GData.Glyph);
                        break;
                    case FontType.Sdf:
                        item.Bitmap = fontSize.CreateSdf(i, padding, range, out item.GData.Glyph);
                        break;
                    case FontType.Msdf:
                        item.Bitmap = fontSize.CreateMsdf(i, padding, range, out item.GData.Glyph);
                        break;
                }

                // A glyph of width zero gets an empty rect but is still added, so CreateAtlas
                // still registers its advance and metrics.
                if (item.GData.Glyph.Width == 0)
                {
                    item.Rect = RectangleI.Empty;
                }
                else if (trim)
                {
                    item.Rect = item.Bitmap.GetPixelBounds();
                }
                else
                {
                    item.Rect = new RectangleI(item.Bitmap.Width, item.Bitmap.Height);
                }

                AddItem(ref item);
            }
        }

        /// <summary>
        /// The bitmap overloads pass 0 for extent and range.
        /// </summary>
        public void AddFontBitmap(string path, FontSize fontSize, bool trim, bool canRotate, int padding)
        {
            AddFont(path, fontSize, FontType.Bitmap, 0, 0, trim, canRotate, padding);
        }

        /// <summary>
        /// The file name doubles as the lookup path. The next overload lets the caller give a
        /// separate path.
        /// </summary>
        public void AddFontBitmap(string file, int size, IEnumerable<char> chars, bool trim, bool canRotate, int padding)
        {
            var fontSize = new FontSize(new Font(file, chars), size);
            AddFontBitmap(file, fontSize, trim, canRotate, padding);
        }

        public void AddFontBitmap(string path, string file, int size, IEnumerable<char> chars, bool trim, bool canRotate, int padding)
        {
            var font = new Font(file, chars);
            AddFontBitmap(path, new FontSize(font, size), trim, canRotate, padding);
        }

        public void AddFontMsdf(string path, FontSize fontSize, int extent, int range, bool trim, bool canRotate, int padding)
        {
            AddFont(path, fontSize, FontType.Msdf, extent, range, trim, canRotate, padding);
        }

        public void AddFontMsdf(string file, int size, IEnumerable<char> chars, int extent, int range, bool trim, bool canRotate, int padding)
        {
            var fontSize = new FontSize(new Font(file, chars), size);
            AddFontMsdf(file, fontSize, extent, range, trim, canRotate, padding);
        }

        public void AddFontMsdf(string path, string file, int size, IEnumerable<char> chars, int extent, int range, bool trim, bool canRotate, int padding)
        {
            var font = new Font(file, chars);
            AddFontMsdf(path, new FontSize(font, size), extent, range, trim, canRotate, padding);
        }

        public bool Pack(int maxSize, bool tryAllSizes)
        {
            return Pack(maxSize, tryAllSizes, out float _);
        }

        /// <summary>
        /// fillPercent is returned as a fraction from 0 to 1, not scaled by 100.
        /// </summary>
        public bool Pack(int maxSize, bool tryAllSizes, out float fillPercent)
        {
            CheckIfAlreadyPacked();
            fillPercent = 0;

            // sum area
            int sum = 0, needed = 0;
            // This sum counts copies too, and adds padding once per axis, so it is only a starting
            // estimate for the side length.
            for (int i = 0; i < itemsCount; i++)
                needed += (items[i].Rect.W + items[i].Padding) * (items[i].Rect.H + items[i].Padding);
            // With no items, or only empty rects, there is nothing to pack.
            if (needed <= 0)
                return false;

            // For needed = 5000, the square root truncates to 70, and Calc.NextPowerOf2 turns that
            // into the first side to try. If that side is already above maxSize, Pack fails
            // without trying.
            int start = Calc.NextPowerOf2((int)Math.Sqrt(needed));
            if (start > maxSize)
                return false;

            var packer = new RectPacker();
            for (int i = 0; i < itemsCount; i++)
            {
                // Copies are left out because they reuse their original's rect.
                if (items[i].CopyOf >= 0)
                    continue;

                // Padding goes on both sides, so a 30×20 item with padding 1 asks for 32×22.
                int w = items[i].Rect.W + items[i].Padding * 2;
                int h = items[i].Rect.H + items[i].Padding * 2;
                packer.Add(i, w, h, items[i].CanRotate);
            }

            // Tries each size as a square first, then twice as wide, then twice as tall, and
            // doubles the side. From 128 with maxSize 512 the order is 128², 256×128, 128×256,
            // 256², 512×256, 256×512, then 512². The wide and tall tries are skipped at maxSize.
            if (tryAllSizes)
            {
                bool packed = false;
                for (int fit = start; fit <= maxSize; fit *= 2)
                {
                    packed = packer.Pack(fit, fit, packedRects);
                    if (packed)
                        break;

                    if (fit < maxSize)
                    {
                        packed = packer.Pack(fit * 2, fit, packedRects);
                        if (packed)
                            break;

                        packed = packer.Pack(fit, fit * 2, packedRects);
                        if (packed)
                            break;
                    }
                }

                if (!packed)
                    return false;
            }
            else if (!packer.Pack(maxSize, maxSize, packedRects))
                return false;

            // The bounds of what was placed can be smaller than the size tried, and rounding them
            // up sets the final texture.
            var final = packer.GetBounds();
            PackedW = Calc.NextPowerOf2(final.Right);
            PackedH = Calc.NextPowerOf2(final.Bottom);

            // Each area includes padding. For 12000 over 128×128, fillPercent is about 0.73.
            foreach (var sub in packedRects.Values)
                sum += sub.Area;
            fillPercent = (float)sum / (PackedW * PackedH);

            Packed = true;
            return true;
        }

        /// <summary>
        /// Draws every item's pixels into one bitmap at its packed spot, then tells the atlas where
        /// each image, tile and glyph lies.
        /// </summary>
        public Atlas CreateAtlas()
        {
            if (!Packed)
                throw new Exception("Cannot create the atlas because packing is not complete.");

            // move the packed items into the bitmap
            bitmap = new Bitmap(PackedW, PackedH);
            // Scratch bitmaps that are reused for every rotated item and resized per item.
            var cropped = new Bitmap(1, 1);
            var turned = new Bitmap(1, 1);
            atlas = new Atlas(Texture.Create(false, PackedW, PackedH));
            bool needsSmoothing = false;

            for (int i = 0; i < itemsCount; i++)
            {
                ref var item = ref items[i];
                // A copy takes its original's packed rect, so both entries point at the same
                // pixels.
                var rect = item.CopyOf >= 0 ? packedRects[item.CopyOf] : packedRects[i];
                // Strips the padding so that rect covers only the item's pixels.
                rect.X += item.Padding;
                rect.Y += item.Padding;
                rect.W -= item.Padding * 2;
                rect.H -= item.Padding * 2;

                // The packer turned the item if the placed width differs from its trimmed width.
                bool rotated = rect.W != item.Rect.W;

                if (item.Bitmap != null)
                {
                    if (rotated)
                    {
                        // need to re-rotate
                        cropped.Resize(item.Rect.W, item.Rect.H);
                        // Crops the trimmed region and turns it a quarter to the right before
                        // drawing it. Only the trimmed rect of the source is drawn.
                        cropped.CopyPixels(item.Bitmap, item.Rect, Point2.Zero);
                        cropped.RotateRight(turned);
                        bitmap.CopyPixels(turned, rect.TopLeft);
                    }
                    else
                    {
                        bitmap.CopyPixels(item.Bitmap, item.Rect, rect.TopLeft);
                    }
                }

                switch (item.Type)
                {
                    case PackType.Bitmap:
                        // When the quad is rotated, the axes swap, so left and right extrusion
                        // trim Y and H, and bottom and top trim X and W. Unrotated, with ExtL 2,
                        // ExtR 2, ExtT 1 and ExtB 1, the rect moves by 2 and 1 and shrinks by 4
                        // and 2.
                        if (rotated)
                        {
                            // going to rotate the quad, so shift the other direction
                            rect.X += item.BData.ExtB;
                            rect.Y += item.BData.ExtL;
                            rect.W -= item.BData.ExtB + item.BData.ExtT;
                            rect.H -= item.BData.ExtL + item.BData.ExtR;
                        }
                        else
                        {
                            rect.X += item.BData.ExtL;
                            rect.Y += item.BData.ExtT;
                            rect.W -= item.BData.ExtL + item.BData.ExtR;
                            rect.H -= item.BData.ExtT + item.BData.ExtB;
                        }

                        // Passes the full bitmap size and the trim offset, so the image keeps its
                        // untrimmed frame.
                        atlas.AddImage(item.BData.Path, rect, item.Bitmap.Width, item.Bitmap.Height, item.Rect.X, item.Rect.Y, rotated);
                        break;
                    case PackType.Tile:
                        ref var pTiles = ref tiles[item.TData.TilesIndex];
                        // Tilesets are looked up by path, so the first tile from a sheet creates
                        // its tileset and later tiles reuse it.
                        var tileset = atlas.GetTileset(pTiles.Path);
                        if (tileset == null)
                        {
                            // Counted as AddTiles cut the sheet, between its margins and spacing.
                            int cols = (pTiles.Width - (pTiles.MargL + pTiles.MargR) + pTiles.Spacing) / (pTiles.TileW + pTiles.Spacing);
                            int rows = (pTiles.Height - (pTiles.MargT + pTiles.MargB) + pTiles.Spacing) / (pTiles.TileH + pTiles.Spacing);
                            tileset = atlas.AddTileset(pTiles.Path, pTiles.TileW, pTiles.TileH, cols, rows);
                        }

                        if (rotated)
                        {
                            // going to rotate the quad, so shift the other direction
                            rect.X += item.TData.ExtB;
                            rect.Y += item.TData.ExtL;
                            rect.W -= item.TData.ExtB + item.TData.ExtT;
                            rect.H -= item.TData.ExtL + item.TData.ExtR;
                        }
                        else
                        {
                            rect.X += item.TData.ExtL;
                            rect.Y += item.TData.ExtT;
                            rect.W -= item.TData.ExtL + item.TData.ExtR;
                            rect.H -= item.TData.ExtT + item.TData.ExtB;
                        }

                        // Col and row are the sheet cell the tile was cut from.
                        tileset.SetTile(item.TData.Col, item.TData.Row, rect, item.Rect.X, item.Rect.Y, rotated);
                        break;
                    case PackType.Glyph:
                        ref var pFont = ref fonts[item.GData.FontIndex];
                        var fontSize = pFont.FontSize;
                        // Fonts are keyed by path and size, and the font and its kerning are set
                        // up on the first glyph seen for that key.
                        var font = atlas.GetFont(pFont.Path, fontSize.Size);
                        if (font == null)
                        {
                            font = atlas.AddFont(pFont.Path, fontSize.GlyphCount, fontSize.Size, fontSize.Ascent, fontSize.Descent, fontSize.LineGap, pFont.Type, pFont.Range);
                            // Any SDF or MSDF font turns smoothing on for the whole texture at the
                            // end, which includes images and tiles.
                            if (font.FontType != FontType.Bitmap)
                                needsSmoothing = true;

                            // setup kerning
                            var chars = System.Linq.Enumerable.ToArray(fontSize.Font.Chars);
                            // Each unordered pair is visited once and both orders are set, a
                            // character paired with itself too.
                            for (int a = 0; a < chars.Length; a++)
                            {
                                for (int b = a; b < chars.Length; b++)
                                {
                                    char left = chars[a];
                                    char right = chars[b];

                                    font.SetKerning(left, right, fontSize.GetKerning(left, right));
                                    font.SetKerning(right, left, fontSize.GetKerning(right, left));
                                }
                            }
                        }

                        // setup glyph
                        ref var glyph = ref item.GData.Glyph;
                        // The trim offset is added to the glyph offset so the trimmed quad lands
                        // where the untrimmed glyph would.
                        font.SetGlyph(item.GData.Index, glyph.Char, glyph.Advance, rect, glyph.Width, glyph.Height, item.Rect.X + glyph.OffsetX, item.Rect.Y + glyph.OffsetY, rotated);
                        break;
                }
            }

            // The pixels are uploaded once, after every item has been drawn.
            atlas.Texture.SetPixels(bitmap);
            if (needsSmoothing)
                atlas.Texture.SetSmooth(true, true);
            return atlas;
        }
    }
}
