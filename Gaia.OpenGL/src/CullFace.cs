/*
 * OpenGL face selections for culling; Load picks Back while leaving culling disabled.
 */
namespace Gaia.OpenGL
{
    public enum CullFace : uint
    {
        Front = 0x0404,
        Back = 0x0405,
        FrontAndBack = 0x0408
    }
}
