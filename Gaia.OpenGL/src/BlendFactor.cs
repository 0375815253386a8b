/*
 * Names the factors that GraphicsGL passes to GL.BlendFunc to weight source and destination colors
 * for each BlendMode.
 */
namespace Gaia.OpenGL
{
    /// <summary>
    /// GL source and destination factors for glBlendFunc.
    /// </summary>
    public enum BlendFactor : uint
    {
        Zero = 0,
        /// <summary>
        /// GraphicsGL pairs One with OneMinusSrcAlpha for Premultiplied and any unlisted mode.
        /// </summary>
        One = 1,
        SrcColor = 0x0300,
        OneMinusSrcColor = 0x0301,
        SrcAlpha = 0x0302,
        OneMinusSrcAlpha = 0x0303,
        DstAlpha = 0x0304,
        OneMinusDstAlpha = 0x0305,
        DstColor = 0x0306,
        OneMinusDstColor = 0x0307,
        SrcAlphaSaturate = 0x0308,
        ConstantColor = 0x8001,
        OneMinusConstantColor = 0x8002,
        ConstantAlpha = 0x8003,
        OneMinusConstantAlpha = 0x8004
    }
}
