using System;

namespace Gaia.Engine
{
    internal enum PackType
    {
        Bitmap,
        Tile,
        Glyph
    }

    internal struct PackBitmap
    {
        public string Path;

        public int ExtL;
        public int ExtR;
        public int ExtT;
        public int ExtB;
    }

    internal struct PackTiles
    {
        public string Path;

        public int Width;
        public int Height;
        public int TileW;
        public int TileH;
        public int Spacing;
        public int MargL;
        public int MargR;
        public int MargT;
        public int MargB;
    }

    /// <summary>
    /// A font to pack; Range is the distance-field range in pixels, 0 for a bitmap font.
    /// </summary>
    internal struct PackFont
    {
        public string Path;
        public FontSize FontSize;
        public FontType Type;
        public int Range;
    }

    /// <summary>
    /// Col and Row pick one tile out of a tile sheet.
    /// </summary>
    internal struct PackTile
    {
        public int TilesIndex;
        public int Col;
        public int Row;
        public int ExtL;
        public int ExtR;
        public int ExtT;
        public int ExtB;
    }

    internal struct PackGlyph
    {
        public int FontIndex;
        public int Index;
        public GlyphInfo Glyph;
    }

    /// <summary>
    /// One entry to place in an atlas; Type says which of BData, TData or GData describes it.
    /// </summary>
    internal struct PackItem
    {
        public PackType Type;
        public Bitmap Bitmap;
        public int CopyOf;
        /// <summary>
        /// The part of Bitmap to pack (its trimmed bounds when trimming); the atlas position comes
        /// from the packer.
        /// </summary>
        public RectangleI Rect;
        public PackBitmap BData;
        public PackTile TData;
        public PackGlyph GData;
        /// <summary>
        /// Whether the packer may turn the item to fit it better.
        /// </summary>
        public Boolean CanRotate;
        public int Padding;
    }
}
