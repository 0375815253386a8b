/*
 * Drives a vertical beam gun. LoadJson traces its firing column once, up to the first
 * vision-blocking tile. Shoot shoots actors in that area and starts the beam timer and the
 * cooldown. Update fades the beam, then counts down the cooldown. RenderToView draws the beam
 * while the timer runs.
 */
using System;
using System.Collections.Generic;

using Gaia.Engine;

namespace Terminal
{
    public class Gun : Symbolled
    {
        /// <summary>
        /// TimeoutDuration is the cooldown in seconds after a shot; ShotTime is how long the beam
        /// shows.
        /// </summary>
        public float TimeoutDuration = 2;
        public float ShotTime = 0.2f;

        private float shotTimer;
        private float timeout;
        private Point2 endPos;

        List<Point2> sight = new List<Point2>();
        List<Point2> hitArea = new List<Point2>();

        public bool CanShoot
        {
            get { return timeout <= 0; }
        }

        public bool Shooting
        {
            get { return shotTimer > 0; }
        }

        /// <summary>
        /// Throws instead of returning null when no gun has the symbol.
        /// </summary>
        public static Gun Find(string symbol)
        {
            var gun = Game.Level.Find<Gun>(delegate (Gun g) { return g.Symbol == symbol; });

            if (gun == null)
            {
                throw new Exception("Gun not found: " + symbol);
            }

            return gun;
        }

        // Direction
        public Point2 Dir { get; private set; }

        // Default constructor
        public Gun()
            : base (Chars.BeamD, Colors.Gun)
        {
            SortPriority = -10;
            ConnectsToWalls = true;
            BlocksSound = true;
            BlocksVision = true;
        }

        // Load JSON
        public override void LoadJson(JsonObject json)
        {
            base.LoadJson(json);

            // Only "up" is recognised; any other value fires down.
            if (json.Get<string>("dir") == "up")
            {
                Dir = Point2.Up;
                Char = Chars.BeamU;

            }
            else
            {
                Dir = Point2.Down;
                Char = Chars.BeamD;
            }

            // For example, a gun at (5,2) firing down with a wall at (5,6) gets sight (5,3),
            // (5,4), (5,5). The hit area holds those cells plus any open left or right neighbours.
            // A blocking cell right next to the gun leaves both lists empty.
            endPos = Pos + Dir;

            while (!Level.BlocksVision(endPos))
            {
                sight.Add(endPos);

                hitArea.Add(endPos);
                if (!Level.BlocksVision(endPos + Point2.Right))
                {
                    hitArea.Add(endPos + Point2.Right);
                }
                if (!Level.BlocksVision(endPos + Point2.Left))
                {
                    hitArea.Add(endPos + Point2.Left);
                }

                endPos += Dir;
            }
        }

        public override void Update()
        {
            if (shotTimer > 0)
            {
                shotTimer -= Time.Delta;
                // The beam fades from flickering colours to black as shotTimer counts down, reaching
                // black at zero.
                Color = Color4.Lerp(Time.Flicker(0.025f) ? Colors.Gun : Colors.Specimen, Color4.Black, 1 - shotTimer / ShotTime);
            }
            else if (Enabled && timeout > 0)
            {
                timeout -= Time.Delta;

                if (timeout > 0)
                {
                    Color = Colors.Wall;
                }
                else
                {
                    Color = Colors.Gun;
                    Flicker(0.1f);
                }
            }
        }
        /// <summary>
        /// Does not check CanShoot. The immediate Update colours the beam this frame and also
        /// spends one Time.Delta of shotTimer. Each actor in the hit area, within one column of the
        /// gun, gets Shot.
        /// </summary>
        public void Shoot()
        {
            shotTimer = ShotTime;
            timeout = TimeoutDuration;
            Update();

            foreach (var actor in Level.FindAll<Actor>())
            {
                if (Math.Abs(X - actor.X) <= 1 && hitArea.Contains(actor.Pos))
                {
                    actor.Shot();
                }
            }
        }
        public override void RenderToView()
        {
            base.RenderToView();

            if (shotTimer > 0)
            {
                foreach (var p in sight)
                {
                    // Empty cells get a wall glyph in the beam colour; occupied cells keep their
                    // glyph and are only recoloured.
                    if (View.Tiles[p.X, p.Y].Glyph == null)
                    {
                        View.Set(p, Chars.WallDU, Color);
                    }
                    else
                    {
                        View.SetColor(p, Color);
                    }
                }
            }
        }
    }
}
