using System;
using System.Collections;

using Gaia.Engine;

namespace Terminal
{
    /// <summary>
    /// Implements a five-cell horizontal door occupying row Y, columns X to X+4. When open, only
    /// the end columns X and X+4 stay solid. Closing is refused while any of the three middle cells
    /// is occupied. Open is the target state, and Update moves frame one step every 0.2 toward the
    /// last animation frame or back to 0. RenderToView lays the frame string across the row. Find
    /// returns the door with a matching label and throws otherwise.
    /// </summary>
    public class WideDoor : Symbolled, IOpenable
    {
        public bool Open { get; private set; }
        public bool Closed => !Open;

        public Point2 Center => new Point2(X + 2, Y);

        private Point2 symbolOffset = Point2.Left;
        /// <summary>
        /// This override ignores the base offset chosen in LoadJson, so the label sits left of the
        /// door by default.
        /// </summary>
        public override Point2 SymbolOffset => symbolOffset;

        private int frame;
        private float animTimer;
        private const float animDelay = 0.2f;

        public WideDoor() => ConnectsToWalls = true;

        /// <summary>
        /// Setting X to 5 puts the label one column past the right end X+4 and keeps the Y offset.
        /// </summary>
        public void SwapSymbolOffset() => symbolOffset.X = 5;

        public static WideDoor Find(string symbol)
        {
            WideDoor door = Game.Level.Find<WideDoor>(d => d.Symbol == symbol);
            if (door is null) throw new Exception("Door not found: " + symbol);
            return door;
        }

        public void Destroy()
        {
            SetEnabled(false, false);
            SetOpen(true, false);
            frame = Chars.WideDoor.Length - 1;
            // Junk spawns at the middle cell X+2, the same cell Center returns.
            Level.SpawnJunk(new Point2(X + 2, Y), 8);
        }

        public bool Overlaps(int x, int y)
        {
            if (Y != y) return false;
            return x >= X && x <= X + 4;
        }

        public override bool IsSolid(int x, int y)
        {
            if (Y != y) return false;
            // When open, only the two end columns block; columns X+1 to X+3 become passable.
            if (Open) return x == X || x == X + 4;
            return x >= X && x <= X + 4;
        }

        public override void LoadJson(JsonObject json)
        {
            base.LoadJson(json);

            // Only the exact string "true" loads the door open; anything else, including a missing
            // key, loads it closed.
            bool open = json.Get<string>("open") == "true";
            SetOpen(open, false);
        }

        public bool SetOpen(bool value, bool animate)
        {
            if (Open && !value)
            {
                // The three middle columns, X+1 to X+3, must be free.
                for (int i = 1; i < 4; i++)
                {
                    // The open door reports no middle cells as solid, so only other occupants
                    // block it. A blocked close returns false with Open unchanged, while opening
                    // always succeeds.
                    if (Level.IsSolid(X + i, Y)) return false;
                }
            }

            Open = value;
            if (animate) Flicker();
            return true;
        }

        public override void Update()
        {
            if (Open)
            {
                if (frame < Chars.WideDoor.Length - 1)
                {
                    // Adding the delay back instead of resetting keeps leftover time, so steps
                    // stay 0.2 apart on average. The timer also carries over when the direction
                    // reverses.
                    animTimer -= Time.Delta;
                    if (animTimer <= 0)
                    {
                        animTimer += animDelay;
                        frame++;
                    }
                }
            }
            else if (frame > 0)
            {
                animTimer -= Time.Delta;
                if (animTimer <= 0)
                {
                    animTimer += animDelay;
                    frame--;
                }
            }
        }

        public override void RenderToView()
        {
            // The door is wall-colored while disabled, and its label is drawn only when enabled.
            Color4 color = Enabled ? Colors.Door : Colors.Wall;
            string graphic = Chars.WideDoor[frame];

            for (int x = 0; x < graphic.Length; x++)
            {
                // Each character is one column from X rightward; spaces leave whatever was already
                // drawn in that cell.
                if (graphic[x] != ' ')
                    View.Set(X + x, Y, graphic[x], color);
            }

            if (Enabled && Symbol != null)
                View.Set(SymbolPos, Symbol[0], Colors.Symbol);
        }

        public IEnumerator WaitUntilOpen()
        {
            while (Closed) yield return null;
        }

        public IEnumerator WaitUntilClosed()
        {
            while (Open) yield return null;
        }

        public override float Flicker(float time)
        {
            // The label cell flickers regardless of Enabled or a null label, unlike the base
            // Flicker.
            Level.Flicker(Pos, time);
            Level.Flicker(SymbolPos, time);

            Level.Flicker(new Point2(X + 4, Y), time);
            // The middle columns flicker only while closed, the same cells IsSolid marks.
            if (Closed)
                for (int i = 1; i < 4; i++)
                    Level.Flicker(new Point2(X + i, Y), time);

            return time;
        }
    }
}
