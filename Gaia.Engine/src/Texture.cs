/*
 * Abstract GPU texture whose pixel storage lives in a backend subclass. Static factories obtain an
 * instance from Graphics.CreateTexture, then size it or upload pixels from an array, a Bitmap or
 * an image file. Pixels can be read back into a new array, an existing Bitmap or a new Bitmap.
 * Disposal runs the backend Dispose once, with true only from the finalizer.
 */
using System;

namespace Gaia.Engine
{
	public abstract class Texture : IDisposable
	{
		public static Texture Create(bool renderTarget)
		{
			return Graphics.CreateTexture(renderTarget);
		}

		public static Texture Create(bool renderTarget, int w, int h)
		{
			var tex = Graphics.CreateTexture(renderTarget);
			tex.Resize(w, h);
			return tex;
		}

		public static Texture Create(int w, int h, Color4[] pixels)
		{
			var tex = Graphics.CreateTexture(false);
			tex.SetPixels(w, h, pixels);
			return tex;
		}

		public static Texture Create(Bitmap bitmap)
		{
			var tex = Graphics.CreateTexture(false);
			tex.SetPixels(bitmap);
			return tex;
		}

		/// <summary>
		/// Premultiplication happens on the Bitmap before upload, so the texture receives pixels
		/// that are already premultiplied.
		/// </summary>
		public static Texture LoadFile(string path, bool premultiply)
		{
			var bitmap = new Bitmap(path);
			if (premultiply)
			{
				bitmap.Premultiply();
			}
			return Create(bitmap);
		}

		public bool RenderTarget { get; private set; }
		public bool Disposed { get; private set; }

		~Texture()
		{
			if (!Disposed)
			{
				Disposed = true;
				Dispose(true);
			}
		}

		internal void InitInternal(bool renderTarget)
		{
			RenderTarget = renderTarget;
			Init(renderTarget);
		}

		public void Dispose()
		{
			if (!Disposed)
			{
				Disposed = true;
				Dispose(false);
				GC.SuppressFinalize(this);
			}
		}

		protected abstract void Init(bool renderTarget);
		protected abstract void Dispose(bool destructor);

		public void SetPixels(Bitmap bitmap)
		{
			SetPixels(bitmap.Width, bitmap.Height, bitmap.Pixels);
		}

		/// <summary>
		/// Allocates Width*Height colors (for example, 40,000 for a 200x200 texture) before the
		/// backend fills them.
		/// </summary>
		public Color4[] GetPixels()
		{
			var pixels = new Color4[Width * Height];
			GetPixels(pixels);
			return pixels;
		}

		public void GetPixels(Bitmap bitmap)
		{
			bitmap.Resize(Width, Height);
			GetPixels(bitmap.Pixels);
		}

		public Bitmap GetBitmap()
		{
			var bitmap = new Bitmap(Width, Height);
			GetPixels(bitmap.Pixels);
			return bitmap;
		}

		public abstract int Width { get; }
		public abstract int Height { get; }
		public abstract void SetPixels(int width, int height, Color4[] pixels);
		public abstract void SetSmooth(bool min, bool mag);
		public abstract void SetWrap(bool wrapX, bool wrapY);
		public abstract void GetPixels(Color4[] pixels);
		public void Resize(int width, int height)
		{
			if (width <= 0)
			{
				throw new ArgumentOutOfRangeException(nameof(width));
			}
			if (height <= 0)
			{
				throw new ArgumentOutOfRangeException(nameof(height));
			}

			// Only a changed size reaches the backend, passed as SetPixels with null pixels;
			// resizing to the current size leaves the texture untouched.
			if (Width != width || Height != height)
			{
				SetPixels(width, height, null);
			}
		}
	}
}
