/*
 * Holds one sheet's tiles in a grid for an atlas, indexed as column then row. The packer builds it
 * empty and fills it through SetTile. The JSON constructor and WriteJson load and save it, and
 * cells never set stay null.
 */
namespace Gaia.Engine
{
    public class AtlasTileset
    {
        public Atlas Atlas { get; private set; }
        public string Path { get; private set; }
        public int TileW { get; private set; }
        public int TileH { get; private set; }
        public int Cols { get; private set; }
        public int Rows { get; private set; }
        public int TileCount { get; private set; }
        private AtlasTile[,] tiles;

        internal AtlasTileset(Atlas atlas, string path, int tileW, int tileH, int cols, int rows)
        {
            this.Atlas = atlas;
            this.Path = path;
            this.TileW = tileW;
            this.TileH = tileH;
            this.Cols = cols;
            this.Rows = rows;
            this.TileCount = cols * rows;
            // The array is sized [Cols, Rows], so lookups are [col, row], not [row, col].
            this.tiles = new AtlasTile[Cols, Rows];
        }

        internal AtlasTileset(Atlas atlas, JsonObject json)
        {
            this.Atlas = atlas;
            this.Path = json.Get<string>("path");
            this.TileW = json.Get<int>("tw");
            this.TileH = json.Get<int>("th");
            this.Cols = json.Get<int>("cols");
            this.Rows = json.Get<int>("rows");
            TileCount = Cols * Rows;
            this.tiles = new AtlasTile[Cols, Rows];

            // Each saved tile carries its own col and row, so missing cells stay null. A col or
            // row outside the grid throws.
            var tilesJson = System.Linq.Enumerable.ToArray(json.Get<JsonArray>("tiles").Objects);
            for (int n = 0; n < tilesJson.Length; n++)
            {
                var tileJson = tilesJson[n];
                int col = tileJson.Get<int>("col");
                int row = tileJson.Get<int>("row");
                tiles[col, row] = new AtlasTile(this, tileJson);
            }
        }

        public void WriteJson(JsonObject json)
        {
            json.Set("path", Path);
            json.Set("tw", TileW);
            json.Set("th", TileH);
            json.Set("cols", Cols);
            json.Set("rows", Rows);

            var jsonList = new JsonArray();
            // Writes row by row and skips null cells, so transparent tiles never appear in the
            // JSON.
            for (int y = 0; y < Rows; y++)
                for (int x = 0; x < Cols; x++)
                {
                    if (tiles[x, y] != null)
                    {
                        var tileJson = new JsonObject();
                        tileJson.Set("col", x);
                        tileJson.Set("row", y);
                        tiles[x, y].WriteJson(tileJson);
                        jsonList.Add(tileJson);
                    }
                }

            json.Set("tiles", jsonList);
        }

        /// <summary>
        /// Every tile gets the tileset's full tile size as its frame. Setting a cell again replaces
        /// the tile that was there.
        /// </summary>
        public AtlasTile SetTile(int col, int row, RectangleI rect, int offsetX, int offsetY, bool rotate90)
        {
            var tile = new AtlasTile(this, ref rect, TileW, TileH, offsetX, offsetY, rotate90);
            tiles[col, row] = tile;
            return tile;
        }

        public AtlasTile GetTile(int col, int row)
        {
            return tiles[col, row];
        }

        /// <summary>
        /// The index counts row by row. With Cols = 5, index 12 gives column 2, row 2.
        /// </summary>
        public AtlasTile GetTile(int index)
        {
            return tiles[index % Cols, index / Cols];
        }
    }
}
