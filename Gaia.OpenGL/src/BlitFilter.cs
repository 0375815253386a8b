/*
 * Wraps the OpenGL nearest and linear filter constants as a uint-backed enum.
 */
namespace Gaia.OpenGL
{
    public enum BlitFilter : uint
    {
        Nearest = 0x2600,
        Linear = 0x2601
    }
}
