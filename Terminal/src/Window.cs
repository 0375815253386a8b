/*
 * Picks its glyph at Start: WindowX if the cell to its left is solid with an entity that connects
 * to walls, WindowY otherwise. It never blocks vision.
 */
using System;

using Gaia.Engine;

namespace Terminal
{
    public class Window : Entity
    {
        public Window()
        {
            BlocksVision = false;
            ConnectsToWalls = true;
        }

        public override void Start()
        {
            if (Level.IsSolidConditional(new Point2(X - 1, Y), e => e.ConnectsToWalls))
                Char = Chars.WindowX;
            else
                Char = Chars.WindowY;

            Color = 0x186c8bffu;
        }
    }
}
