/*
 * Client pixel formats for texture upload and readback; TextureGL uses RGBA.
 */
namespace Gaia.OpenGL
{
    public enum PixelFormat : uint
    {
        R = 0x1903,
        RG = 0x8227,
        RGB = 0x1907,
        RGBA = 0x1908,
        Depth = 0x1902
    }
}
