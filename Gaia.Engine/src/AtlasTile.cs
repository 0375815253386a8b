/*
 * A sub-texture of the atlas texture that knows its tileset, built from a packed rect or from
 * saved JSON.
 */
namespace Gaia.Engine
{
    public class AtlasTile : SubTexture
    {
        public AtlasTileset Tileset { get; private set; }

        internal AtlasTile(AtlasTileset tileset, ref RectangleI rect, int w, int h, int offX, int offY, bool rot90)
            : base(tileset.Atlas.Texture, rect, w, h, offX, offY, rot90)
        {
            Tileset = tileset;
        }

        internal AtlasTile(AtlasTileset tileset, JsonObject json) : base(tileset.Atlas.Texture, json)
        {
            Tileset = tileset;
        }
    }
}
