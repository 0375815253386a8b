/*
 * Holds the 75 by 21 character grid that the game draws into and renders it to the screen. Each
 * ViewTile carries a glyph, a colour and a background. The setters only change Tiles. Render
 * scales the grid to fit the screen and draws each cell's background and then its glyph, with the
 * colour passed through pixelFunc. That function applies optional gamma correction, controlled by
 * GammaCorrect and GammaFactor. The constructor builds a char-indexed glyph table from Game.Font,
 * which every character setter relies on.
 */
using System;
using Gaia.Engine;

// 75 x 21

namespace Terminal
{
    public class View
    {
        public const int Cols = 75;
        public const int Rows = 21;

        private bool gammaCorrect;
        public bool GammaCorrect
        {
            get { return gammaCorrect; }
            set
            {
                // The pixel function is rebuilt only when the flag actually changes.
                if (gammaCorrect != value)
                {
                    gammaCorrect = value;
                    if (value)
                    {
                        // The lambda reads gammaFactor on each call, so changing GammaFactor takes
                        // effect without rebuilding it.
                        pixelFunc = p =>
                        {
                            Color4 color;
                            // Each channel is blended toward 255 * (c/255)^(1/2.2) by gammaFactor.
                            // For R = 64 the corrected value is about 136, so a factor of 0.5
                            // gives about 100, and a factor of 0 leaves 64.
                            color.R = (byte)Calc.Lerp(p.R, (255 * Math.Pow(p.R / 255.0, 1 / 2.2)), gammaFactor);
                            color.G = (byte)Calc.Lerp(p.G, (255 * Math.Pow(p.G / 255.0, 1 / 2.2)), gammaFactor);
                            color.B = (byte)Calc.Lerp(p.B, (255 * Math.Pow(p.B / 255.0, 1 / 2.2)), gammaFactor);
                            color.A = p.A;
                            return color;
                        };
                    }
                    else
                    {
                        pixelFunc = p => p;
                    }
                }
            }
        }

        private float gammaFactor;
        public float GammaFactor
        {
            get { return gammaFactor; }
            // The value is clamped to the range 0 to 1, so the blend never moves past the
            // corrected value.
            set { gammaFactor = Calc.Clamp(value, 0f, 1f); }
        }

        public ViewTile[,] Tiles = new ViewTile[Cols, Rows];
        private AtlasGlyph[] glyphs = new AtlasGlyph[0];
        private Func<Color4, Color4> pixelFunc = p => p;

        public View()
        {
            // The table grows to the highest character code in the font. Codes in range that the
            // font lacks remain null and draw nothing, while codes past the end make glyphs[chr]
            // throw.
            for (int i = 0; i < Game.Font.GlyphCount; i++)
            {
                var glyph = Game.Font.GetGlyphAt(i);
                if (glyphs.Length <= glyph.Char)
                {
                    Array.Resize(ref glyphs, glyph.Char + 1);
                }
                glyphs[glyph.Char] = glyph;
            }
        }

        public void Update()
        {
        }

        public void Render()
        {
            Graphics.Clear(Colors.Background);

            var glyph = Game.Font.GetGlyph('A');
            var screen = new Rectangle(Screen.Width, Screen.Height);
            // The grid's natural size uses the advance of 'A' as the cell width and the line
            // height as the cell height, and it is scaled to fit the screen while keeping that
            // aspect. Scale is then derived from the cell height, so font size and descent match
            // the cell.
            var aspect = screen.ScaleToFit(new Rectangle(Cols * glyph.Advance, Rows * Game.Font.LineHeight));
            float w = aspect.W / Cols;
            float h = aspect.H / Rows;
            float scale = h / Game.Font.LineHeight;
            float size = Game.Font.Size * scale;
            float descent = Game.Font.Descent * scale;
            // Drawing starts at the last row and column, at aspect.Bottom - h and aspect.Right -
            // w, and steps back by one cell width or height each time.
            var tiledest = new Rectangle(aspect.X, aspect.Bottom - h, w, h);
            var dest = new Vector2(tiledest.X, tiledest.Bottom + descent);
            for (int y = Rows - 1; y >= 0; y--)
            {
                tiledest.X = aspect.Right - w;
                dest.X = tiledest.X;
                for (int x = Cols - 1; x >= 0; x--)
                {
                    // Backgrounds are drawn before the glyph so the glyph stays on top, and fully
                    // transparent backgrounds are skipped.
                    if (Tiles[x, y].Background.A > 0)
                    {
                        Graphics.DrawRect(ref tiledest, Tiles[x, y].Background);
                    }
                    if (Tiles[x, y].Glyph != null)
                    {
                        Graphics.DrawGlyphMsdf(Tiles[x, y].Glyph, size, dest, pixelFunc(Tiles[x, y].Color));
                    }
                    tiledest.X -= w;
                    dest.X -= w;
                }
                tiledest.Y -= h;
                dest.Y -= h;
            }
        }

        public void Clear(int x, int y, int w, int h)
        {
            for (int j = x, mx = x + w; j < mx; j++)
            {
                for (int i = y, my = y + h; i < my; i++)
                {
                    // A default tile has no glyph, so Render draws nothing for it unless its
                    // background alpha is non-zero.
                    Tiles[j, i] = default(ViewTile);
                }
            }
        }

        public void Clear()
        {
            Clear(0, 0, Cols, Rows);
        }

        public void Clear(int x, int y)
        {
            // Only the glyph is removed; the colour and background are kept.
            Tiles[x, y].Glyph = null;
        }

        public void SetBG(Point2 p, Color4 color)
        {
            Tiles[p.X, p.Y].Background = color;
        }

        public void SetChar(int x, int y, char chr)
        {
            // chr must fall within the glyph table, otherwise the array index throws.
            Tiles[x, y].Glyph = glyphs[chr];
        }

        public void SetChar(Point2 p, char chr)
        {
            Tiles[p.X, p.Y].Glyph = glyphs[chr];
        }

        public void Set(int x, int y, char chr, Color4 color)
        {
            Tiles[x, y].Glyph = glyphs[chr];
            Tiles[x, y].Color = color;
        }

        public void Set(Point2 p, char chr, Color4 color)
        {
            Set(p.X, p.Y, chr, color);
        }

        public void Set(int x, int y, char chr, string color)
        {
            Tiles[x, y].Glyph = glyphs[chr];
            // String colours are looked up through Colors.Get before they are stored.
            Tiles[x, y].Color = Colors.Get(color);
        }

        public void Text(int x, int y, string text, Color4 color)
        {
            for (int i = 0; i < text.Length; i++)
            {
                // The text does not wrap; characters past the last column throw.
                Set(x++, y, text[i], color);
            }
        }

        public void SetColor(int x, int y, Color4 color)
        {
            Tiles[x, y].Color = color;
        }

        public void SetColor(Point2 p, Color4 color)
        {
            Tiles[p.X, p.Y].Color = color;
        }

        public void SetRect(int x, int y, int w, int h, char chr, Color4 color)
        {
            for (int j = x, maxX = x + w; j < maxX; j++)
            {
                for (int i = y, maxY = y + h; i < maxY; i++)
                {
                    Set(j, i, chr, color);
                }
            }
        }

        public void SetRect(int x, int y, int w, int h, char chr, string color)
        {
            SetRect(x, y, w, h, chr, Colors.Get(color));
        }

        public void SetRectColor(int x, int y, int w, int h, Color4 color)
        {
            for (int j = x, maxX = x + w; j < maxX; j++)
            {
                for (int i = y, maxY = y + h; i < maxY; i++)
                {
                    SetColor(j, i, color);
                }
            }
        }

        public void SetRectColor(int x, int y, int w, int h, string color)
        {
            SetRectColor(x, y, w, h, Colors.Get(color));
        }

        public void SetBox(int x, int y, int w, int h, char chr, Color4 color)
        {
            // Here w becomes the column just past the right edge, and h becomes the bottom row
            // index. For x=2, y=1, w=4, h=3, rows 1 and 3 fill columns 2 to 5, then columns 2 and
            // 5 fill row 2.
            w += x;
            h += y - 1;
            for (int i = x; i < w; i++)
            {
                Set(i, y, chr, color);
                Set(i, h, chr, color);
            }
            // The side loop skips the corner rows already drawn, so a box 1 or 2 rows tall draws
            // no sides.
            w -= 1;
            y += 1;
            for (int i = y; i < h; i++)
            {
                Set(x, i, chr, color);
                Set(w, i, chr, color);
            }
        }

        public void SetBox(int x, int y, int w, int h, char chr, string color)
        {
            SetBox(x, y, w, h, chr, Colors.Get(color));
        }

        private void SetLine(int x0, int y0, int x1, int y1, AtlasGlyph glyph, Color4 color)
        {
            // This is Bresenham's line algorithm. For steep lines the axes are swapped so the loop
            // always steps along the longer axis and leaves no gaps.
            bool steep = Math.Abs(y1 - y0) > Math.Abs(x1 - x0);
            if (steep)
            {
                Calc.Swap(ref x0, ref y0);
                Calc.Swap(ref x1, ref y1);
            }

            // The endpoints are ordered so x increases, and ystep handles a y that falls along the
            // way.
            if (x0 > x1)
            {
                Calc.Swap(ref x0, ref x1);
                Calc.Swap(ref y0, ref y1);
            }

            int dx = x1 - x0;
            int dy = Math.Abs(y1 - y0);
            // Starting the error at dx/2 rounds to the nearest row. For (0,0) to (4,2) the cells
            // are (0,0), (1,0), (2,1), (3,1) and (4,2), both ends included.
            int err = dx / 2;
            int ystep = y0 < y1 ? 1 : -1;
            int y = y0;

            for (int x = x0; x <= x1; ++x)
            {
                if (steep)
                {
                    // In the steep case the swapped coordinates are turned back, so x is the row
                    // and y is the column.
                    Tiles[y, x].Glyph = glyph;
                    Tiles[y, x].Color = color;
                }
                else
                {
                    Tiles[x, y].Glyph = glyph;
                    Tiles[x, y].Color = color;
                }

                err -= dy;
                if (err < 0)
                {
                    y += ystep;
                    err += dx;
                }
            }
        }

        public void SetLine(int x0, int y0, int x1, int y1, char chr, Color4 color)
        {
            SetLine(x0, y0, x1, y1, glyphs[chr], color);
        }

        public void SetLine(int x0, int y0, int x1, int y1, char chr, string color)
        {
            SetLine(x0, y0, x1, y1, glyphs[chr], Colors.Get(color));
        }
    }
}
