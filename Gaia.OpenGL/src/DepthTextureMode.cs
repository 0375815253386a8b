/*
 * OpenGL depth texture modes, with the default int backing type.
 */
namespace Gaia.OpenGL
{
    public enum DepthTextureMode
    {
        Intensity = 0x8049,
        Alpha = 0x1906,
        Luminance = 0x1909
    }
}
