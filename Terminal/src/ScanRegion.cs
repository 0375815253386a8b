/*
 * Plays a scan-line sweep over the view. Scan takes a snapshot of the current tiles and places a
 * band of ScanH rows just above the top. Update moves the band down one row every Delay until it
 * passes the bottom. Render must run after the view has been drawn for the frame, because it
 * rewrites Game.View.Tiles: rows in the band are tinted or scrambled, and rows below the band are
 * reset to the snapshot, so content drawn since Scan stays hidden until the band passes.
 */
using Gaia.Engine;

namespace Terminal
{
    public class ScanRegion
    {
        public int Width { get; private set; }
        public int Height { get; private set; }
        public bool Scanning { get; private set; }
        public float Delay { get; private set; }
        public int ScanH { get; private set; }
        /// <summary>
        /// The first row below the band, where the restored snapshot begins.
        /// </summary>
        public int ScanRow { get { return scanY + ScanH; } }

        private ViewTile[,] grid;
        private int scanY;
        private float timer;

        public ScanRegion(int w, int h, float delay, int scanH)
        {
            Width = w;
            Height = h;
            Delay = delay;
            ScanH = scanH;
            // The snapshot is indexed by view coordinates, so w and h must not exceed the view's
            // size.
            grid = new ViewTile[w, h];
        }

        /// <summary>
        /// With the defaults, 1/30 s per row and a 10-row band, a 21-row view needs 31 steps (scanY
        /// from -10 to 21), which is about 1.03 s.
        /// </summary>
        public ScanRegion(int w, int h) : this(w, h, 1 / 30f, 10)
        {
        }

        public void Scan()
        {
            Scanning = true;
            // Starting at -ScanH keeps the whole band above the grid, so it slides in from the
            // top.
            scanY = -ScanH;
            timer = 0;
            // Snapshot the whole map
            var tiles = Game.View.Tiles;
            for (int x = 0; x < Width; x++)
            {
                for (int y = 0; y < Height; y++)
                {
                    grid[x, y] = tiles[x, y];
                }
            }
        }

        static readonly string chars = "!@#$%^&*<>:;~/?+-=-0123456789.,`'";

        public void Update()
        {
            if (Scanning)
            {
                timer += Time.Delta;
                if (timer >= Delay)
                {
                    timer -= Delay;
                    scanY++;
                    if (scanY >= Height)
                    {
                        Scanning = false;
                    }
                }
            }
        }

        public void Render()
        {
            if (Scanning)
            {
                var view = Game.View;
                var tiles = view.Tiles;
                // The seed changes twenty times a second, so the scrambled characters hold steady
                // for that long instead of changing every frame.
                Rand.SetSeed((int)(Time.Total * 20));
                for (int i = 0; i < ScanH; i++)
                {
                    int y = scanY + i;
                    if (y > 0 && y < Height)
                    {
                        // The ratio rises from 1/ScanH on the band's top row to 1 on its bottom
                        // row. With ScanH 10 it runs from 0.1 to 1.0.
                        float ratio = (i + 1f) / ScanH;
                        for (int x = 0; x < Width; x++)
                        {
                            if (tiles[x, y].Glyph != null)
                            {
                                var color = Color4.Lerp(tiles[x, y].Color, Colors.Scan, ratio);
                                // Below the first quarter of the band (rows 3 to 9 when ScanH is
                                // 10), tiles whose glyph differs from the snapshot show a random
                                // character from chars. Other tiles are only tinted.
                                if (i > (ScanH / 4) && tiles[x, y].Glyph != grid[x, y].Glyph)
                                {
                                    view.Set(x, y, chars[Rand.Int(chars.Length)], color);
                                }
                                else
                                {
                                    tiles[x, y].Color = color;
                                }
                            }
                            else
                            {
                                // Empty tiles in the band get a wall glyph that fades from black
                                // toward the scan colour, so the band shows across blank space
                                // too.
                                view.Set(x, y, Chars.WallRL, Color4.Lerp(Color4.Black, Colors.Scan, ratio));
                            }
                        }
                    }
                }
                // Draw the parts of the grid behind the effect
                for (int y = scanY + ScanH; y < Height; y++)
                {
                    for (int x = 0; x < Width; x++)
                    {
                        // Rows not yet reached by the band are reset to the snapshot every frame.
                        tiles[x, y] = grid[x, y];
                    }
                }
            }
        }
    }
}
