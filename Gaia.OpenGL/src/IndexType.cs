/*
 * Index element types for GL.DrawElements; Draw uses UnsignedInt to match int indices.
 */
namespace Gaia.OpenGL
{
    public enum IndexType : uint
    {
        UnsignedByte = 0x1401,
        UnsignedShort = 0x1403,
        UnsignedInt = 0x1405
    }
}
