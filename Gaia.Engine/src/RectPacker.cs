/*
 * Wraps a native rectangle packer that lives behind an unmanaged handle created in the constructor
 * and freed by Dispose or the finalizer. Callers add rectangles with Add, then call Pack with a
 * target width and height. On success, each placement reported by the native side is copied into
 * the caller's dictionary through a callback. Clear and GetBounds pass straight through to the
 * native packer on the same handle.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace Gaia.Engine {
    public class RectPacker : IDisposable {
        /// <summary>
        /// Native handle owned by this instance; IntPtr.Zero marks it as already freed.
        /// </summary>
        private IntPtr packer;

        public RectPacker() {
            packer = new_packer();
        }
        ~RectPacker() {
            Dispose(true);
        }

        /// <summary>
        /// Runs both from Dispose and from the finalizer; the native packer is freed once, and the
        /// handle is cleared so a second Dispose does nothing.
        /// </summary>
        private void Dispose(bool destructor) {
            if (packer == IntPtr.Zero)
                return;
            free_packer(packer);
            packer = IntPtr.Zero;
            if (!destructor) {
                GC.SuppressFinalize(this);
            }
        }

        public void Dispose() {
            Dispose(false);
        }

        [DllImport("tools", CallingConvention = CallingConvention.Cdecl)] private static extern IntPtr new_packer();
        [DllImport("tools", CallingConvention = CallingConvention.Cdecl)] private static extern void free_packer(IntPtr packer);
        [DllImport("tools", CallingConvention = CallingConvention.Cdecl)] private static extern void packer_clear(IntPtr packer);
        [DllImport("tools", CallingConvention = CallingConvention.Cdecl)] private static extern void packer_add(IntPtr packer, int id, int w, int h, bool can_rotate);
        [DllImport("tools", CallingConvention = CallingConvention.Cdecl)] private static extern bool packer_pack(IntPtr packer, int w, int h);
        [DllImport("tools", CallingConvention = CallingConvention.Cdecl)] private static extern void packer_each(IntPtr packer, PackerItemFn func);
        [DllImport("tools", CallingConvention = CallingConvention.Cdecl)] private static extern void packer_get_bounds(IntPtr packer, out int x, out int y, out int w, out int h);

        public void Add(int id, int w, int h, bool canRotate) {
            packer_add(packer, id, w, h, canRotate);
        }

        public void Clear() {
            packer_clear(packer);
        }

        public bool Pack(int w, int h, Dictionary<int, RectangleI> packed) {
            // Emptying the map first means a failed pack leaves it empty rather than holding
            // placements from an earlier call.
            packed.Clear();
            bool success = packer_pack(packer, w, h);
            if (success) {
                // The native code calls this once per reported item; results are keyed by id, so a
                // repeated id keeps only the last rectangle.
                packer_each(packer, (id, x, y, width, height) => {
                    packed[id] = new RectangleI(x, y, width, height);
                });
            }
            return success;
        }

        public RectangleI GetBounds() {
            RectangleI rect = default;
            // The native call writes straight into the struct; passing them as out arguments
            // requires X, Y, W and H to be fields, not properties.
            packer_get_bounds(packer, out rect.X, out rect.Y, out rect.W, out rect.H);
            return rect;
        }

        /// <summary>
        /// Argument order must match the native callback: id first, then position, then size.
        /// </summary>
        private delegate void PackerItemFn(int id, int x, int y, int w, int h);
    }
}
