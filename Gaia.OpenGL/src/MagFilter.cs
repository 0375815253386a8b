/*
 * Magnification filters; TextureGL.SetSmooth picks Linear or Nearest from its mag flag.
 */
namespace Gaia.OpenGL
{
    public enum MagFilter : uint
    {
        Nearest = 0x2600,
        Linear = 0x2601
    }
}
