/*
 * OpenGL data usage hints for buffer uploads; GraphicsGL.Draw uploads mesh vertices and indices
 * with DynamicDraw.
 */
namespace Gaia.OpenGL
{
    public enum BufferUsage : uint
    {
        StreamDraw = 0x88E0,
        StreamRead = 0x88E1,
        StreamCopy = 0x88E2,
        StaticDraw = 0x88E4,
        StaticRead = 0x88E5,
        StaticCopy = 0x88E6,
        DynamicDraw = 0x88E8,
        DynamicRead = 0x88E9,
        DynamicCopy = 0x88EA
    }
}
