/*
 * OpenGL error codes, with NoError as zero and the rest as GL error values.
 */
namespace Gaia.OpenGL
{
    public enum ErrorCode
    {
        NoError = 0,
        InvalidEnum = 0x0500,
        InvalidValue = 0x0501,
        InvalidOperation = 0x0502,
        InvalidFramebufferOperation = 0x0506,
        OutOfMemory = 0x0505
    }
}
