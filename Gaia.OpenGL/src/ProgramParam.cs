/*
 * Queries for GL.GetProgram; ShaderGL reads LinkStatus after linking and ActiveUniforms to list
 * its parameters.
 */
namespace Gaia.OpenGL
{
    public enum ProgramParam : uint
    {
        DeleteStatus = 0x8B80,
        LinkStatus = 0x8B82,
        ValidateStatus = 0x8B83,
        InfoLogLength = 0x8B84,
        AttachedShaders = 0x8B85,
        ActiveAttributes = 0x8B89,
        ActiveAttributeMaxLength = 0x8B8A,
        ActiveUniforms = 0x8B86,
        ActiveUniformMaxLength = 0x8B87
    }
}
