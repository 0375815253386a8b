/*
 * OpenGL capabilities toggled with GL.Enable and GL.Disable; GraphicsGL uses Blend, CullFace,
 * DepthTest and ScissorTest.
 */
namespace Gaia.OpenGL
{
    public enum EnableCap : uint
    {
        Blend = 0x0BE2,
        CullFace = 0x0B44,
        DepthTest = 0x0B71,
        Dither = 0x0BD0,
        PolygonOffsetFill = 0x8037,
        RasterizerDiscard = 0x8C89,
        SampleAlphaToCoverage = 0x809E,
        SampleCoverage = 0x80A0,
        ScissorTest = 0x0C11,
        StencilTest = 0x0B90
    }
}
