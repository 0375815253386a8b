/*
 * Pixel component types for texture data; TextureGL transfers Color4 pixels as UnsignedByte.
 */
namespace Gaia.OpenGL
{
    public enum PixelType : uint
    {
        Byte = 0x1400,
        UnsignedByte = 0x1401,
        Short = 0x1402,
        UnsignedShort = 0x1403,
        Int = 0x1404,
        UnsignedInt = 0x1405,
        Float = 0x1406
    }
}
