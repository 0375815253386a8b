using System;
using System.Collections;

using Gaia.Engine;

namespace Terminal
{
    /// <summary>
    /// Implements a five-cell vertical door occupying column X, rows Y to Y+4. When open, only the
    /// end rows Y and Y+4 stay solid. Closing is refused while any of the three middle cells is
    /// occupied. Open is the target state, and Update walks frame toward the last animation frame
    /// or back to 0, one step every 0.2. RenderToView draws the current frame's string down the
    /// column. Find looks doors up by label and throws when none matches.
    /// </summary>
    public class TallDoor : Symbolled, IOpenable
    {
        public bool Open { get; private set; }
        public bool Closed => !Open;

        public Point2 Center => new Point2(X, Y + 2);

        private Point2 symbolOffset = Point2.Up;
        /// <summary>
        /// This field-backed override replaces the base offset, so the label sits above the door by
        /// default whatever LoadJson computed.
        /// </summary>
        public override Point2 SymbolOffset => symbolOffset;

        private int frame;
        private float animTimer;
        private const float animDelay = 0.2f;

        public TallDoor() => ConnectsToWalls = true;

        /// <summary>
        /// Setting Y to 5 moves the label to the row just below the bottom cell Y+4 and keeps the X
        /// offset.
        /// </summary>
        public void SwapSymbolOffset() => symbolOffset.Y = 5;

        public static TallDoor Find(string symbol)
        {
            TallDoor door = Game.Level.Find<TallDoor>(d =>  d.Symbol == symbol );
            if (door is null) throw new Exception("Door not found: " + symbol);
            return door;
        }

        public bool Overlaps(int x, int y)
        {
            if (X != x) return false;
            return y >= Y && y <= Y + 4;
        }

        public override bool IsSolid(int x, int y)
        {
            if (X != x) return false;
            // An open door keeps only its top and bottom cells solid, which leaves the middle
            // three passable.
            if (Open) return y == Y || y == Y + 4;
            return y >= Y && y <= Y + 4;
        }

        public override void LoadJson(JsonObject json)
        {
            base.LoadJson(json);

            // Only the exact string "true" opens the door at load; a missing key or any other
            // value loads it closed.
            bool open = json.Get<string>("open") == "true";
            SetOpen(open, false);
        }

        public void Destroy()
        {
            SetEnabled(false, false);
            SetOpen(true, false);
            // Jumping frame to the last index makes the door render fully open at once instead of
            // animating there.
            frame = Chars.TallDoor.Length - 1;
            Level.SpawnJunk(new Point2(X, Y + 2), 8);
        }

        public bool SetOpen(bool value, bool animate)
        {
            if (Open && !value)
            {
                // The three middle rows, Y+1 to Y+3, must be free.
                for (int i = 1; i < 4; i++)
                {
                    // The door's own IsSolid reports no middle cells while open, so only other
                    // things block the close. A blocked close returns false and leaves Open
                    // unchanged, while opening always succeeds.
                    if (Level.IsSolid(X, Y + i)) return false;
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
                if (frame < Chars.TallDoor.Length - 1)
                {
                    // animTimer is decremented, and then delay is added back rather than the timer
                    // being reset, so leftover time carries over. Starting from 0 with Delta 0.1,
                    // the first step is immediate, and each later step comes every 0.2.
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
            // A disabled door is drawn in wall color, and its label is hidden below.
            Color4 color = Enabled ? Colors.Door : Colors.Wall;
            string graphic = Chars.TallDoor[frame];

            for (int y = 0; y < graphic.Length; y++)
            {
                // Each character of a frame string is one row from Y downward; spaces are skipped
                // so those cells keep what was drawn there.
                if (graphic[y] != ' ')
                    View.Set(X, Y + y, graphic[y], color);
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
            // Unlike the base Flicker, the label cell flickers here even when the door is disabled
            // or unlabelled.
            Level.Flicker(Pos, time);
            Level.Flicker(SymbolPos, time);

            Level.Flicker(new Point2(X, Y + 4), time);
            // The middle rows flicker only when closed, matching the cells that IsSolid reports.
            if (Closed)
                for (int i = 1; i < 4; i++)
                    Level.Flicker(new Point2(X, Y + i), time);

            return time;
        }
    }
}
