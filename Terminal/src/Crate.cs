/*
 * Sets up a crate's glyph and colour and marks it as blocking sound and vision.
 */
using Gaia.Engine;

namespace Terminal
{
  public class Crate : Entity
  {
    public Crate() : base(Chars.Crate, Colors.Crate)
    {
      ConnectsToWalls = true;
      BlocksSound = true;
      BlocksVision = true;
    }
  }
}
