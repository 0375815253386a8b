/*
 * Queries for GL.GetShader; ShaderGL checks CompileStatus after each compile.
 */
namespace Gaia.OpenGL
{
    public enum ShaderParam : uint
    {
        ShaderType = 0x8B4F,
        DeleteStatus = 0x8B80,
        CompileStatus = 0x8B81,
        InfoLogLength = 0x8B84,
        ShaderSourceLength = 0x8B88
    }
}
