using Gaia.Engine;


namespace Terminal
{
    public class Actor : Entity
    {
        public Style Style = Style.Outline;

        public bool GlowTiles = false;

        public Actor(char chr, Color4 color)
            : this(new Glyph(chr, color)) { }

        /// <summary>
        /// A null glyph is stored as given; Guard and Gun always pass one through their
        /// constructors.
        /// </summary>
        public Actor(Glyph glyph=null)
        {
            Glyph = glyph;
            ConnectsToWalls = true;
            BlocksSound = false;
            BlocksVision = true;
        }

        // Update the view
        public override void RenderToView()
        {
            RenderGlyph(Style, GlowTiles);
        }

    }
}
