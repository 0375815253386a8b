/*
 * Names three mouse buttons: left, middle and right, in that order.
 */
namespace Gaia.Engine
{
    public enum MouseButton
    {
        Left,
        Middle,
        Right
    }
}
