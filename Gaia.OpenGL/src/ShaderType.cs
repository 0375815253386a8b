/*
 * Shader stages passed to GL.CreateShader by ShaderGL.Compile.
 */
namespace Gaia.OpenGL
{
    public enum ShaderType : uint
    {
        Vertex = 0x8B31,
        Fragment = 0x8B30
    }
}
