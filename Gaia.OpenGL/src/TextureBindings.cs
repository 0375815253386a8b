/*
 * Tracks which TextureGL sits in each of 32 texture units and whether the current draw has claimed
 * it. Bind reuses a unit that already holds the texture, otherwise takes an empty unit, otherwise
 * one not claimed since the last MarkAllAsUnused. GraphicsGL.Draw calls MarkAllAsUnused after each
 * draw, UnbindAll resets everything, and Use binds unit 0 for texture edits outside drawing.
 */
using System;
namespace Gaia.OpenGL
{
    public static class TextureBindings
    {
        public struct Slot
        {
            public TextureGL Texture;
            public bool Used;
        }

        /// <summary>
        /// Slot i mirrors texture unit i as selected with GL.ActiveTexture.
        /// </summary>
        static Slot[] slots = new Slot[32];

        /// <summary>
        /// Binds texture to unit 0 so TextureGL's upload and parameter calls reach it, and throws
        /// while drawing so it cannot replace a unit a draw has claimed.
        /// </summary>
        public static void Use(TextureGL texture)
        {
            if (Engine.Graphics.Drawing)
            {
                throw new Exception("Cannot modify textures while drawing.");
            }

            if (slots[0].Texture != texture)
            {
                GL.ActiveTexture(0);
                GL.BindTexture(TextureTarget.Texture2D, texture.ID);
                slots[0].Texture = texture;
            }

            slots[0].Used = true;
        }

        public static void MarkAllAsUnused()
        {
            for (int i = 0; i < slots.Length; i ++)
            {
                slots[i].Used = false;
            }
        }

        public static void UnbindAll()
        {
            for (int i = 0; i < slots.Length; i ++)
            {
                slots[i].Texture = null;
                slots[i].Used = false;
                GL.ActiveTexture((uint)i);
                GL.BindTexture(TextureTarget.Texture2D, 0);
            }
        }

        /// <summary>
        /// Example: with units 0 and 1 holding other textures, unit 0 unclaimed and unit 2 empty, a
        /// new texture goes to unit 2, because an empty unit is preferred over taking back an
        /// unclaimed one. It throws only when every unit holds a texture claimed since the last
        /// MarkAllAsUnused.
        /// </summary>
        public static int Bind(TextureGL texture)
        {
            int newSlot = -1;
            int unusedSlot = -1;
            for (int i = 0; i < slots.Length; i ++)
            {
                if (slots[i].Texture == texture)
                {
                    slots[i].Used = true;
                    return i;
                }

                if (newSlot < 0 && slots[i].Texture == null)
                {
                    newSlot = i;
                }
                if (unusedSlot < 0 && !slots[i].Used)
                {
                    unusedSlot = i;
                }
            }

            if (newSlot < 0)
            {
                if (unusedSlot < 0)
                {
                    throw new Exception("Failed to bind texture, ran out of slots.");
                }
                newSlot = unusedSlot;
            }

            GL.ActiveTexture((uint)newSlot);
            GL.BindTexture(TextureTarget.Texture2D, texture.ID);
            slots[newSlot].Texture = texture;
            slots[newSlot].Used = true;
            return newSlot;
        }
    }
}
