/*
 * Decodes an encoded image byte buffer into a Color4 array through a native library. The managed
 * buffer is pinned and the native loader returns the width, the height and a pixel block. That
 * block is copied out four bytes per pixel and then handed back to the native free function.
 */
using System.Runtime.InteropServices;

namespace Gaia.Engine
{
	public static class ImageDecoder
	{
		[DllImport("tools", CallingConvention = CallingConvention.Cdecl)]
		private static unsafe extern byte* load_image(byte* data, int length, out int w, out int h);

		[DllImport("tools", CallingConvention = CallingConvention.Cdecl)]
		private static unsafe extern void free_image(byte* image);

		public static unsafe Color4[] Decode(byte[] data, out int width, out int height)
		{
			fixed (byte* d = data)
			{
				var image = load_image(d, data.Length, out width, out height);

				var colors = new Color4[width * height];
				int i = 0;
				int ip = 0;
				while (i < colors.Length)
				{
					// Bytes are read in R, G, B, A order, so the block is read as width*height*4
					// bytes; for example, a 2x1 image reads 8 bytes.
					colors[i].R = image[ip++];
					colors[i].G = image[ip++];
					colors[i].B = image[ip++];
					colors[i].A = image[ip++];
					++i;
				}

				free_image(image);

				return colors;
			}
		}
	}
}
