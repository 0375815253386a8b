/*
 * Builds an OpenGL program from vertex and fragment source, each prefixed with a fixed header that
 * declares the vertex inputs, the Matrix and Texture uniforms and helper functions; default
 * sources are used when a source is null. After linking, it lists the program's active uniforms of
 * supported types as indexed parameters, expanding each array into one entry per element, and
 * SetParam writes values to them by index. Texture parameters go through TextureBindings, which
 * picks a texture unit and returns its number for the sampler uniform.
 */
using System;
using System.Collections.Generic;
using Gaia.Engine;
namespace Gaia.OpenGL
{
    public class ShaderGL : Shader
    {
        public uint ID { get; private set; }
        /// <summary>
        /// Parameter list; a uniform's Index equals its position here, the index used by ParamName,
        /// ParamType and SetParam.
        /// </summary>
        List<Uniform> uniforms = new List<Uniform>();

        class Uniform
        {
            public string Name;
            public ShaderParamType Type;
            public int Loc;
            public int Index;
        }

        #region Shader Source Code

        /// <summary>
        /// Header for every vertex shader; input locations 0 to 6 must match the attribute
        /// locations MeshGL.Init sets. The source appended to it supplies main and can call mvp and
        /// passToFragShader.
        /// </summary>
        static readonly string vertHeader =
@"#version 330
uniform mat4 Matrix;
layout(location = 0) in vec2 vertPos;
layout(location = 1) in vec2 vertTex;
layout(location = 2) in vec4 vertCol;
layout(location = 3) in float vertMult;
layout(location = 4) in float vertWash;
layout(location = 5) in float vertVeto;
layout(location = 6) in float vertMsdf;
out vec2 fragTex;
out vec4 fragCol;
out float fragMult;
out float fragWash;
out float fragVeto;
out float fragMsdf;
vec4 mvp(vec2 pos)
{
    return Matrix * vec4(pos, 0.0, 1.0);
}
void passToFragShader()
{
    fragTex = vertTex;
    fragCol = vertCol;
    fragMult = vertMult;
    fragWash = vertWash;
    fragVeto = vertVeto;
    fragMsdf = vertMsdf;
}";

        /// <summary>
        /// In defaultFrag, four terms are summed, each weighted by its per-vertex factor: mult 1
        /// draws texture times color, wash 1 draws color shaped by texture alpha, veto 1 draws flat
        /// color, and msdf 1 draws a distance-field edge. For msdf the distance is the median of r,
        /// g and b minus 0.5, so r 0.2, g 0.8 and b 0.6 give median 0.6 and distance 0.1, which
        /// smoothstep turns into an edge whose width follows fwidth.
        /// </summary>
        static readonly string fragHeader =
@"#version 330
uniform sampler2D Texture;
in vec2 fragTex;
in vec4 fragCol;
in float fragMult;
in float fragWash;
in float fragVeto;
in float fragMsdf;
layout(location = 0) out vec4 outColor;
vec4 multColor(vec4 pixel)
{
    return fragMult * pixel * fragCol;
}
vec4 washColor(float pixelAlpha)
{
    return fragWash * pixelAlpha * fragCol;
}
vec4 vetoColor()
{
    return fragVeto * fragCol;
}
vec4 msdfColor(vec4 pixel)
{
    float dist = max(min(pixel.r, pixel.g), min(max(pixel.r, pixel.g), pixel.b)) - 0.5;
    float d = fwidth(dist);
    return fragMsdf * fragCol.rgba * smoothstep(-d, d, dist);
}
vec4 defaultFrag()
{
    vec4 pixel = texture(Texture, fragTex);
    return
        multColor(pixel) +
        washColor(pixel.a) +
        vetoColor() +
        msdfColor(pixel);
}";

        /// <summary>
        /// Used when Compile gets null vertex source: it transforms the position by Matrix and
        /// passes every attribute through.
        /// </summary>
        static readonly string defaultVert =
@"void main(void)
{
    gl_Position = mvp(vertPos);
    passToFragShader();
}";

        /// <summary>
        /// Used when Compile gets null fragment source.
        /// </summary>
        static readonly string defaultFrag =
@"void main(void)
{
    outColor = defaultFrag();
}";

        #endregion

        /// <summary>
        /// Compiles header plus source as one string; the header has no trailing newline, so the
        /// source continues on the line of the header's last brace. A failed compile throws with
        /// the driver's log and leaves deleting the shader object to the caller.
        /// </summary>
        static void CompileShader(uint id, string header, string source)
        {
            GL.ShaderSource(id, header + source);
            GL.CompileShader(id);
            GL.GetShader(id, ShaderParam.CompileStatus, out int success);
            if (success == 0)
            {
                throw new Exception(GL.GetShaderInfoLog(id));
            }
        }

        /// <summary>
        /// Compiles both stages, links them into ID and then fills the parameter list. On any
        /// failure the shader objects made here are deleted before the exception leaves, and on a
        /// link failure the program is deleted too.
        /// </summary>
        protected override void Compile(string vertSource, string fragSource)
        {
            if (vertSource == null) vertSource = defaultVert;
            if (fragSource == null) fragSource = defaultFrag;

            uint vert = GL.CreateShader(ShaderType.Vertex);
            uint frag = GL.CreateShader(ShaderType.Fragment);

            try
            {
                CompileShader(vert, vertHeader, vertSource);
                CompileShader(frag, fragHeader, fragSource);
            }
            catch
            {
                // Both stages are deleted even if only the vertex stage failed, since both were
                // created above.
                GL.DeleteShader(vert);
                GL.DeleteShader(frag);
                throw;
            }

            ID = GL.CreateProgram();
            GL.AttachShader(ID, vert);
            GL.AttachShader(ID, frag);
            GL.LinkProgram(ID);

            GL.GetProgram(ID, ProgramParam.LinkStatus, out int success);
            if (success == 0)
            {
                // The log is read before the program is deleted, since a deleted program has no
                // log to read.
                var log = GL.GetProgramInfoLog(ID);
                GL.DeleteProgram(ID);
                GL.DeleteShader(vert);
                GL.DeleteShader(frag);
                throw new Exception(log);
            }

            // The linked program keeps the compiled code, so the stage objects are detached and
            // deleted.
            GL.DetachShader(ID, vert);
            GL.DetachShader(ID, frag);
            GL.DeleteShader(vert);
            GL.DeleteShader(frag);

            GL.GetProgram(ID, ProgramParam.ActiveUniforms, out int count);
            for (uint i = 0; i < count; i ++)
            {
                GL.GetActiveUniform(ID, i, out int size, out UniformType type, out string name);

                // Entries reported with size zero or no name are skipped.
                if (size == 0 || string.IsNullOrEmpty(name))
                {
                    continue;
                }

                var u = new Uniform();

                switch (type)
                {
                    case UniformType.Float:         u.Type = ShaderParamType.Float; break;
                    case UniformType.Vec2:          u.Type = ShaderParamType.Vec2; break;
                    case UniformType.Vec3:          u.Type = ShaderParamType.Vec3; break;
                    case UniformType.Vec4:          u.Type = ShaderParamType.Vec4; break;
                    case UniformType.Mat3x2:        u.Type = ShaderParamType.Mat3x2; break;
                    case UniformType.Mat4:          u.Type = ShaderParamType.Mat4; break;
                    case UniformType.Sampler2D:     u.Type = ShaderParamType.Texture; break;
                    default:                        u.Type = ShaderParamType.None; break;
                }

                // Types the switch does not map are skipped and never appear as parameters or in
                // ParamCount.
                if (u.Type == ShaderParamType.None)
                {
                    continue;
                }

                // GL names an array uniform after its first element, for example Lights[0] with
                // size 3; the name is cut after the last '[' to Lights[, and entries Lights[0],
                // Lights[1] and Lights[2] are added, each with its own location.
                if (size > 1)
                {
                    string basename = name.Substring(0, name.LastIndexOf('[') + 1);
                    for (int j = 0; j < size; j ++)
                    {
                        var element = new Uniform();
                        element.Type = u.Type;
                        element.Name = basename + j.ToString() + "]";
                        element.Loc = GL.GetUniformLocation(ID, element.Name);
                        element.Index = uniforms.Count;
                        uniforms.Add(element);
                    }
                }
                else
                {
                    u.Name = name;
                    u.Loc = GL.GetUniformLocation(ID, name);
                    u.Index = uniforms.Count;
                    uniforms.Add(u);
                }
            }
        }

        /// <summary>
        /// Deletes the program; the stage objects were already deleted in Compile.
        /// </summary>
        protected override void Dispose(bool destructor)
        {
            GL.DeleteProgram(ID);
        }

        protected override void MakeCurrent()
        {
            GL.UseProgram(ID);
        }

        public override int ParamCount
        {
            get
            {
                return uniforms.Count;
            }
        }

        public override string ParamName(int index)
        {
            return uniforms[index].Name;
        }

        public override ShaderParamType ParamType(int index)
        {
            return uniforms[index].Type;
        }

        /// <summary>
        /// Linear search by exact name that returns -1 when no parameter has it; array elements are
        /// found by full name, such as Lights[1].
        /// </summary>
        public override int ParamIndex(string name)
        {
            return uniforms.FindIndex((u) => u.Name == name);
        }

        /// <summary>
        /// GL uniform calls act on the program in use, so this shader must be current when values
        /// are set. The value's type must equal the parameter's, or it throws before any GL call.
        /// </summary>
        public override void SetParam(int index, ref ShaderParamValue value)
        {
            Uniform u = uniforms[index];
            
            if (u.Type != value.Type)
            {
                throw new Exception($"Uniform type mismatch (expected {u.Type}, got {value.Type})");
            }

            switch (value.Type)
            {
                default:
                    break;
                case ShaderParamType.Float:
                    GL.Uniform1F(u.Loc, value.ValueFloat);
                    break;
                case ShaderParamType.Vec2:
                    GL.Uniform2F(u.Loc, value.ValueVector2.X, value.ValueVector2.Y);
                    break;
                case ShaderParamType.Vec3:
                    GL.Uniform3F(u.Loc, value.ValueVector3.X, value.ValueVector3.Y, value.ValueVector3.Z);
                    break;
                case ShaderParamType.Vec4:
                    GL.Uniform4F(u.Loc, value.ValueVector4.X, value.ValueVector4.Y, value.ValueVector4.Z, value.ValueVector4.W);
                    break;
                case ShaderParamType.Mat3x2:
                    // Matrices are passed by the address of their first field, so their fields
                    // must lie contiguously in the order GL reads them; transpose is false.
                    unsafe { fixed (float* p = &value.ValueMatrix3x2.M0) { GL.UniformMatrix3x2FV(u.Loc, 1, false, p); } }
                    break;
                case ShaderParamType.Mat4:
                    unsafe { fixed (float* p = &value.ValueMatrix4x4.M11) { GL.UniformMatrix4FV(u.Loc, 1, false, p); } }
                    break;
                // Samplers take a texture unit number: if Bind finds or claims unit 3, the sampler
                // is set to 3. Bind throws when every unit is taken by the current draw.
                case ShaderParamType.Texture:
                    var texture = (TextureGL)value.ValueTexture;
                    int slot = TextureBindings.Bind(texture);
                    GL.Uniform1I(u.Loc, slot);
                    break;
            }
        }
    }
}
