/*
 * OpenGL primitive modes; GraphicsGL.Draw maps engine primitives only to Points, Lines or
 * Triangles.
 */
namespace Gaia.OpenGL
{
    public enum PrimitiveType : uint
    {
        Points = 0x0000,
        Lines = 0x0001,
        LineLoop = 0x0002,
        LineStrip = 0x0003,
        Triangles = 0x0004,
        TriangleStrip = 0x0005,
        TriangleFan = 0x0006
    }
}
