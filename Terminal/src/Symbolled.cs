/*
 * Provides a base entity that may carry a one-character label drawn in the cell next to it.
 * LoadJson reads the label and picks its side: the first of left, right and up that holds a wall,
 * otherwise down. The Enabled flag controls whether the label is drawn and whether it flickers
 * with the entity. Subclasses can replace SymbolOffset, Flicker and RenderToView while reusing the
 * enable and flicker helpers.
 */
using System;

using Gaia.Engine;

namespace Terminal
{
    public class Symbolled : Entity
    {
        public string Symbol { get; set; }
        public virtual Point2 SymbolOffset { get; private set; }

        /// <summary>
        /// The label's cell is the entity's position plus whatever SymbolOffset returns, so an
        /// override in a subclass moves the label without touching Pos.
        /// </summary>
        public Point2 SymbolPos => Pos + SymbolOffset;
        public bool Horiz { get; private set; }
        public bool Enabled { get; private set; }

        public Symbolled(char chr, Color4 col) : base(chr, col) { }
        public Symbolled() { }

        public virtual void SetEnabled(bool value, bool flicker)
        {
            // Enabled is set before the flicker so the flicker below already sees the new state
            // when deciding whether to include the label.
            Enabled = value;
            if (flicker) Flicker();
        }

        public void Disable() => SetEnabled(false, false);
        public void Enable() => SetEnabled(true, false);
        public void Enable(bool flicker) => SetEnabled(true, flicker);

        public virtual float Flicker(float time, Color4 color)
        {
            // A Char of '\0' means the entity itself has no glyph, so only the label cell may
            // flicker.
            if (Char != '\0') Level.Flicker(Pos, color, time);
            // The label flickers only when it is exactly one character; RenderToView draws
            // Symbol[0] for any non-null label.
            if (Enabled && Symbol != null && Symbol.Length == 1) Level.Flicker(SymbolPos, color, time);
            return time;
        }

        public virtual float Flicker(float time)
        {
            if (Char != '\0') Level.Flicker(Pos, time);
            if (Enabled && Symbol != null && Symbol.Length == 1) Level.Flicker(SymbolPos, time);
            return time;
        }

        public float Flicker() => Flicker(0.2f);

        public override void LoadJson(JsonObject json)
        {
            Symbol = json.Get<string>("symbol");
            // Empty labels become null so every later check needs only a null test.
            if (string.IsNullOrEmpty(Symbol)) Symbol = null;

            // Left is tested before right and up, so a cell with walls on several sides gets its
            // label on the left; Horiz is set only for the left and right cases.
            if (Level.IsWall(Pos + Point2.Left))
            {
                Horiz = true;
                SymbolOffset = Point2.Left;
            }
            else if (Level.IsWall(Pos + Point2.Right))
            {
                Horiz = true;
                SymbolOffset = Point2.Right;
            }
            else if (Level.IsWall(Pos + Point2.Up))
            {
                SymbolOffset = Point2.Up;
            }
            else
            {
                SymbolOffset = Point2.Down;
            }
        }

        public override void RenderToView()
        {
            base.RenderToView();

            if (Enabled && Symbol != null)
                View.Set(SymbolPos, Symbol[0], Colors.Symbol);
        }

        public void FlipSymbolSide() => SymbolOffset = -SymbolOffset;
    }
}
