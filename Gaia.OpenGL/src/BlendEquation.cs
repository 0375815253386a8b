/*
 * Names the OpenGL blend equations; GraphicsGL.Load selects Add.
 */
namespace Gaia.OpenGL
{
    public enum BlendEquation : uint
    {
        Add = 0x8006,
        Subtract = 0x800A,
        ReverseSubtract = 0x800B,
        Max = 0x8008,
        Min = 0x8007
    }
}
