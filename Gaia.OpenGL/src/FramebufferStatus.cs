/*
 * OpenGL framebuffer completeness results; Complete means the framebuffer can be drawn to, and the
 * others name why it cannot.
 */
namespace Gaia.OpenGL
{
    public enum FramebufferStatus
    {
        Complete = 0x8CD5,
        Undefined = 0x8219,
        IncompleteAttachment = 0x8CD6,
        IncompleteMissingAttachment = 0x8CD7,
        IncompleteDrawBuffer = 0x8CDB,
        IncompleteReadBuffer = 0x8CDC,
        Unsupported = 0x8CDD,
        IncompleteMultisample = 0x8D56,
        IncompleteLayerTargets = 0x8DA8
    }
}
