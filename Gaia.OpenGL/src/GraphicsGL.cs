/*
 * Implements the engine's graphics plugin on OpenGL: it creates the GL-backed shader, texture and
 * mesh objects and turns each Draw call into GL commands. It caches the last target, shader, mesh,
 * blend mode and scissor rectangle, and issues a GL state change only when a call differs from the
 * cache. BeginDrawing must run before a batch of Draw calls because it resets both the cache and
 * the GL state the cache mirrors. Texture units are shared with TextureBindings, which is emptied
 * at frame start, frame end and the start of drawing, and released for reuse after every draw.
 */
using System;
using System.Runtime.InteropServices;
using Gaia.Engine;
namespace Gaia.OpenGL
{
    public class GraphicsGL : GraphicsPlugin
    {
        //state
        TextureGL target;
        /// <summary>
        /// Cached program; null forces the next Draw to call UseProgram.
        /// </summary>
        ShaderGL shader;
        MeshGL mesh;
        BlendMode blend;
        /// <summary>
        /// True while GL's scissor test is on for the cached clipRect.
        /// </summary>
        bool clip;
        /// <summary>
        /// Last rectangle handed to GL.Scissor, kept in the caller's coordinates before any Retina
        /// scaling; it is only meaningful while clip is true.
        /// </summary>
        RectangleI clipRect;

        public override void Load()
        {
            GL.LoadFunctions();

            GL.Disable(EnableCap.DepthTest);

            // Blending stays on for all drawing; a blend mode only changes the factors set with
            // BlendFunc.
            GL.Enable(EnableCap.Blend);

            // Culling is off, so the CullFace and FrontFace settings below take effect only if
            // CullFace is enabled later.
            GL.Disable(EnableCap.CullFace);
            GL.CullFace(CullFace.Back);
            GL.FrontFace(FrontFace.Clockwise);

            GL.BlendEquation(BlendEquation.Add);
        }

        public override void Unload()
        {

        }

        public override void FrameStart()
        {
            // Clears the slot table and its 32 units so textures bound in the last frame are not
            // reused on stale assumptions.
            TextureBindings.UnbindAll();
        }

        public override void FrameEnd()
        {
            TextureBindings.UnbindAll();
        }

        public override Shader CreateShader()
        {
            return new ShaderGL();
        }

        public override Texture CreateTexture()
        {
            return new TextureGL();
        }

        public override Mesh CreateMesh()
        {
            return new MeshGL();
        }

        public override void BeginDrawing()
        {
            // A null target stands for the screen and matches framebuffer 0 bound below; null
            // shader and mesh force the first Draw to bind its program and mesh.
            target = null;
            shader = null;
            mesh = null;
            // Cached as Premultiplied to match the BlendFunc below, so a first Draw in that mode
            // skips the call.
            blend = BlendMode.Premultiplied;
            clip = false;

            GL.Disable(EnableCap.ScissorTest);
            GL.BlendFunc(BlendFactor.One, BlendFactor.OneMinusSrcAlpha);

            GL.BindFramebuffer(FramebufferTarget.Framebuffer, 0);
            GL.Viewport(0, 0, Screen.DrawWidth, Screen.DrawHeight);
            // Resets every texture unit the driver reports, not just the 32 that TextureBindings
            // tracks, and empties its slot table, so a texture used in this frame's update is bound
            // again when drawn.
            TextureBindings.UnbindAll();
            for (uint i = 0; i < GL.MaxTextureImageUnits; i++)
            {
                GL.ActiveTexture(i);
                GL.BindTexture(TextureTarget.Texture2D, 0);
            }
        }

        public override void EndDrawing()
        {

        }

        /// <summary>
        /// Binds the framebuffer and viewport for target, or those of the screen for null, but only
        /// when the target differs from the cached one. When the target changes and the caller
        /// wants clipping, clearing the cached clip flag makes Draw issue GL.Scissor again, because
        /// the scissor y is flipped against the new target's height.
        /// </summary>
        private void SetTarget(Texture target, bool clip)
        {
            var t = target as TextureGL;
            if (this.target != t)
            {
                this.target = t;
                if (target != null)
                {
                    GL.BindFramebuffer(FramebufferTarget.Framebuffer, t.Fbo);
                    GL.Viewport(0, 0, target.Width, target.Height);
                }
                else
                {
                    GL.BindFramebuffer(FramebufferTarget.Framebuffer, 0);
                    GL.Viewport(0, 0, Screen.DrawWidth, Screen.DrawHeight);
                }

                if (clip)
                {
                    this.clip = false;
                }
            }
        }

        /// <summary>
        /// Clears the whole target to color. Scissoring is turned off and the cache is marked
        /// unclipped, so no earlier clip rectangle limits the clear and the next clipped Draw sets
        /// the scissor again. Channels are 0 to 255 and are scaled to 0 to 1; for example, R 255
        /// becomes 1.0.
        /// </summary>
        public override void Clear(Texture target, Color4 color)
        {
            SetTarget(target, false);

            clip = false;
            GL.Disable(EnableCap.ScissorTest);
            GL.ClearColor(color.R / 255f, color.G / 255f, color.B / 255f, color.A / 255f);
            GL.Clear(BufferBit.Color);
        }

        public override void Draw(Texture target, Shader shader, Mesh mesh, Gaia.Engine.PrimitiveType type, BlendMode blend, ref RectangleI clipRect)
        {
            var s = shader as ShaderGL;
            var m = mesh as MeshGL;

            // A mesh with no vertices draws nothing and leaves all cached state untouched.
            if (mesh.VertexCount <= 0)
            {
                return;
            }

            // An empty clipRect means no clipping; SetTarget runs before the scissor step because
            // it may reset the cached clip flag.
            bool clip = !clipRect.IsEmpty;
            SetTarget(target, clip);

            // The program is switched only when the shader reference differs from the cached one.
            if (this.shader != shader)
            {
                this.shader = s;
                GL.UseProgram(s.ID);
            }
            
            if (this.blend != blend)
            {
                this.blend = blend;
                // The default case covers Premultiplied and any other mode: the source color is
                // added unscaled over a destination weighted by one minus source alpha.
                switch (blend)
                {
                    case BlendMode.Alpha:
                        GL.BlendFunc(BlendFactor.SrcAlpha, BlendFactor.OneMinusSrcAlpha);
                        break;
                    case BlendMode.Add:
                        GL.BlendFunc(BlendFactor.SrcAlpha, BlendFactor.One);
                        break;
                    case BlendMode.Multiply:
                        GL.BlendFunc(BlendFactor.DstColor, BlendFactor.OneMinusSrcAlpha);
                        break;
                    default:
                        GL.BlendFunc(BlendFactor.One, BlendFactor.OneMinusSrcAlpha);
                        break;
                }
            }

            if (clip)
            {
                // The scissor box is issued again when clipping turns on or the rectangle changes.
                if (!this.clip || this.clipRect != clipRect)
                {
                    GL.Enable(EnableCap.ScissorTest);
                    this.clip = true;
                    this.clipRect = clipRect;
                    if (this.target != null)
                    {
                        // GL scissor y counts from the bottom, so it is flipped: on a
                        // 100-pixel-high target, a rect with MaxY 60 and H 40 gives a box from y
                        // 40 to 80, which is rows 20 to 60 counted from the top.
                        GL.Scissor(clipRect.X, this.target.Height - clipRect.MaxY, clipRect.W, clipRect.H);
                    }
                    else
                    {
                        // Screen rects are first multiplied by Screen.Retina, then flipped against
                        // Screen.DrawHeight, the height used for the screen viewport.
                        var ir = clipRect * Screen.Retina;
                        GL.Scissor(ir.X, Screen.DrawHeight - ir.MaxY, ir.W, ir.H);
                    }
                }
            }
            else
            {
                if (this.clip)
                {
                    this.clip = false;
                    GL.Disable(EnableCap.ScissorTest);
                }
            }

            // Binding the VAO restores the attribute layout and the index buffer binding; the
            // array buffer is bound too because BufferData below uploads through that binding.
            if (this.mesh != m)
            {
                this.mesh = m;
                GL.BindVertexArray(m.Vao);
                GL.BindBuffer(BufferTarget.Array, m.VertexBuffer);
                GL.BindBuffer(BufferTarget.ElementArray, m.IndexBuffer);
            }

            // Vertices are uploaded whole whenever the mesh changed since its last draw, sending
            // only the first vertexCount entries; for example, if Vertex is 24 bytes, 100 vertices
            // upload 2400 bytes.
            if (m.verticesChanged)
            {
                m.verticesChanged = false;
                int stride = Marshal.SizeOf<Vertex>();
                GL.BufferData(BufferTarget.Array, m.vertexCount * stride, m.vertices, BufferUsage.DynamicDraw);
            }

            if (m.indicesChanged)
            {
                m.indicesChanged = false;
                // Indices are 4-byte ints, matching IndexType.UnsignedInt in DrawElements.
                GL.BufferData(BufferTarget.ElementArray, m.indexCount * sizeof(int), m.indices, BufferUsage.DynamicDraw);
            }

            PrimitiveType t;
            // Engine primitive types other than Points and Lines all draw as Triangles.
            switch (type)
            {
                case Gaia.Engine.PrimitiveType.Points:
                    t = Gaia.OpenGL.PrimitiveType.Points;
                    break;
                case Gaia.Engine.PrimitiveType.Lines:
                    t = Gaia.OpenGL.PrimitiveType.Lines;
                    break;
                default:
                    t = Gaia.OpenGL.PrimitiveType.Triangles;
                    break;
            }
            // Draws indexCount indices from offset 0 of the bound index buffer, so a mesh with
            // vertices but no indices draws nothing.
            GL.DrawElements(t, m.indexCount, IndexType.UnsignedInt, IntPtr.Zero);
            // Frees every texture slot for reuse by the next draw while keeping the textures
            // bound, so a texture used again is found in its slot without rebinding.
            TextureBindings.MarkAllAsUnused();
        }
    }
}
