/*
 * Flag bits that select which buffers GL.Clear clears; GraphicsGL.Clear passes only Color.
 */
using System;
namespace Gaia.OpenGL
{
    [Flags]
    public enum BufferBit : uint
    {
        Depth = 0x00000100,
        Color = 0x00004000
    }
}
