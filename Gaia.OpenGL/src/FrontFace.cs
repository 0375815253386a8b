/*
 * Winding orders that define a front face; Load selects Clockwise.
 */
namespace Gaia.OpenGL
{
    public enum FrontFace : uint
    {
        Clockwise = 0x0900,
        CounterClockwise = 0x0901
    }
}
