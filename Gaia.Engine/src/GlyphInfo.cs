/*
 * Holds one character's advance, drawing offset and pixel width and height.
 */
using System;

namespace Gaia.Engine
{
    public struct GlyphInfo
    {
        public char Char;
        public int Advance;
        public int OffsetX;
        public int OffsetY;
        public int Width;
        public int Height;
    }
}
