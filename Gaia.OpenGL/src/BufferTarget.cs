/*
 * OpenGL buffer binding points; MeshGL binds its vertex buffer to Array and its index buffer to
 * ElementArray.
 */
namespace Gaia.OpenGL
{
    public enum BufferTarget : uint
    {
        Array = 0x8892,
        ElementArray = 0x8893,
        CopyRead = 0x8F36,
        CopyWrite = 0x8F37,
        PixelPack = 0x88EB,
        PixelUnpack = 0x88EC,
        TransformFeedback = 0x8C8E,
        Uniform =  0x8A11
    }
}
