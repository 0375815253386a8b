/*
 * Wraps a GL 2D texture with RGBA 8-bit storage and, for render targets, a framebuffer that draws
 * into it. Every pixel, filter and wrap call first binds the texture to unit 0 through
 * TextureBindings.Use, so these calls throw while drawing is in progress. Width and height are the
 * values the last SetPixels recorded; GraphicsGL reads them for a render target's viewport and
 * scissor.
 */
using System;
using Gaia.Engine;
namespace Gaia.OpenGL
{
    public class TextureGL : Texture
    {
        int width;
        public override int Width
        {
            get
            {
                return width;
            }
        }

        int height;
        public override int Height
        {
            get
            {
                return height;
            }
        }

        public uint Fbo { get; private set; }

        public uint ID { get; private set; }

        /// <summary>
        /// Starts as an empty 0 by 0 texture with nearest filtering and clamped edges; a render
        /// target's framebuffer gets level 0 of this texture at Color0, with Color0 as its only
        /// draw buffer.
        /// </summary>
        protected override void Init(bool renderTarget)
        {
            ID = GL.GenTexture();
            SetSmooth(false, false);
            SetWrap(false, false);
            SetPixels(0, 0, null);

            if (renderTarget)
            {
                Fbo = GL.GenFramebuffer();
                GL.BindFramebuffer(FramebufferTarget.Framebuffer, Fbo);
                GL.FramebufferTexture2D(FramebufferTarget.Framebuffer, TextureAttachment.Color0, TextureTarget.Texture2D, ID, 0);
                GL.DrawBuffers(1, new [] { DrawBuffer.Color0 });
            }
        }

        protected override void Dispose(bool destructor)
        {
            GL.DeleteTexture(ID);
            // Fbo is nonzero only for render targets.
            if (Fbo > 0)
            {
                GL.DeleteFramebuffer(Fbo);
            }
            ID = 0;
            Fbo = 0;
        }

        /// <summary>
        /// Replaces the storage with width by height RGBA bytes; null pixels allocate uninitialized
        /// storage of that size. Otherwise pixels must hold at least width times height Color4
        /// values, which GL reads as four bytes per pixel; for example, 16 by 8 needs 128.
        /// </summary>
        public override void SetPixels(int width, int height, Color4[] pixels)
        {
            TextureBindings.Use(this);
            this.width = width;
            this.height = height;

            unsafe
            {
                if (pixels == null)
                {
                    GL.TexImage2D(TextureTarget.Texture2D, 0,
                        TextureFormat.RGBA, width, height, 0,
                        PixelFormat.RGBA, PixelType.UnsignedByte, IntPtr.Zero);
                }
                else
                {
                    // The array is pinned so the pointer stays valid during the upload.
                    fixed (Color4* data = pixels)
                    {
                        GL.TexImage2D(TextureTarget.Texture2D, 0,
                            TextureFormat.RGBA, width, height, 0,
                            PixelFormat.RGBA, PixelType.UnsignedByte, new IntPtr(data));
                    }
                }
            }
        }

        /// <summary>
        /// Offers only linear or nearest filtering, with no mipmap modes.
        /// </summary>
        public override void SetSmooth(bool min, bool mag)
        {
            TextureBindings.Use(this);
            MinFilter minFilter = (min ? MinFilter.Linear : MinFilter.Nearest);
            MagFilter magFilter = (mag ? MagFilter.Linear : MagFilter.Nearest);
            GL.TexParameterI(TextureTarget.Texture2D, TextureParam.MinFilter, (int)minFilter);
            GL.TexParameterI(TextureTarget.Texture2D, TextureParam.MagFilter, (int)magFilter);
        }

        /// <summary>
        /// true repeats the texture along that axis, and false clamps to the edge texel.
        /// </summary>
        public override void SetWrap(bool wrapX, bool wrapY)
        {
            TextureBindings.Use(this);
            TextureWrap wrapS = (wrapX ? TextureWrap.Repeat : TextureWrap.ClampToEdge);
            TextureWrap wrapT = (wrapY ? TextureWrap.Repeat : TextureWrap.ClampToEdge);
            GL.TexParameterI(TextureTarget.Texture2D, TextureParam.WrapS, (int)wrapS);
            GL.TexParameterI(TextureTarget.Texture2D, TextureParam.WrapT, (int)wrapT);
        }

        /// <summary>
        /// Reads level 0 back as RGBA bytes; the length check runs before any GL call, so 16 by 8
        /// needs an array of at least 128.
        /// </summary>
        public override void GetPixels(Color4[] pixels)
        {
            if (pixels.Length < width * height)
            {
                throw new Exception("Pixels array is not large enough to fit the texture data.");
            }

            TextureBindings.Use(this);
            unsafe
            {
                fixed (Color4* data = pixels)
                {
                    GL.GetTexImage(TextureTarget.Texture2D, 0,
                        PixelFormat.RGBA, PixelType.UnsignedByte, new IntPtr(data));
                }
            }
        }
    }
}
