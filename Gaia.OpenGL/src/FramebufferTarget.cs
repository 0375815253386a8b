/*
 * Framebuffer binding points; Framebuffer binds both Draw and Read at once.
 */
namespace Gaia.OpenGL
{
    public enum FramebufferTarget : uint
    {
        Framebuffer = 0x8D40,
        Draw = 0x8CA9,
        Read = 0x8CA8
    }
}
