/*
 * Lists three primitive kinds: points, lines and triangles, in that order.
 */
namespace Gaia.Engine
{
    public enum PrimitiveType
    {
        Points,
        Lines,
        Triangles
    }
}
