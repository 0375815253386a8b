/*
 * Acts as a tripwire: it casts a beam from its tile in one direction and records every covered
 * tile in `sight`. `LoadJson` builds the beam, and `Start` gathers the actors that count as
 * security: guards flagged `Security`, plus the hunter. In each `Update`, a switched-on laser that
 * sees the player (or the specimen if there is no player) locks the level down and burns the
 * player after 2 seconds. A switched-off laser crossed by a living security actor counts as
 * tampering: it locks down and sets every guard chasing after 1 second. `RenderToView` draws the
 * beam and merges crossing beams.
 */
using Gaia.Engine;
using System;
using System.Collections.Generic;

namespace Terminal
{
    public class Laser : Symbolled
    {
        /// <summary>
        /// Beam tiles in order outward, not counting the laser's own tile.
        /// </summary>
        private List<Point2> sight = new List<Point2>();
        private Point2 endPos;
        private char laserChar;
        private Color4 laserColor;
        /// <summary>
        /// Seconds left before an alerted laser kills the player.
        /// </summary>
        private float alertTimer;
        /// <summary>
        /// Seconds left before a tamper alert sends every guard chasing.
        /// </summary>
        private float chaseTimer;
        private List<Actor> security;

        public Point2 Dir { get; private set; }
        public float ResetTime { get; private set; }
        public float DefaultResetTime = 3f;
        public bool Alerted { get; private set; }
        public bool On { get; private set; }
        public bool Hidden;

        public Laser() : base(Chars.LaserOn, Colors.LaserOn1)
        {
            On = true;
            ConnectsToWalls = true;
        }

        /// <summary>
        /// Only the emitter tile is solid; beam tiles can be walked through.
        /// </summary>
        public override bool IsSolid(int x, int y)
        {
            return X == x && Y == y;
        }

        /// <summary>
        /// Throws instead of returning null, so a missing symbol fails loudly.
        /// </summary>
        public static Laser Find(string symbol)
        {
            var laser = Game.Level.Find<Laser>(l => l.Symbol == symbol);
            if (laser == null)
                throw new Exception("Laser not found: " + symbol);

            return laser;
        }

        public override void LoadJson(JsonObject json)
        {
            base.LoadJson(json);

            // A missing, zero or negative value falls back to `DefaultResetTime`, which is 3.
            ResetTime = float.Parse(json.Get<string>("resetTime", "0"));
            if (ResetTime <= 0)
                ResetTime = DefaultResetTime;

            switch (json.Get<string>("dir"))
            {
                case "right":
                    Dir = Point2.Right;
                    laserChar = Chars.LaserX;
                    break;
                case "left":
                    Dir = Point2.Left;
                    laserChar = Chars.LaserX;
                    break;
                case "up":
                    Dir = Point2.Up;
                    laserChar = Chars.LaserY;
                    break;
                default:
                    Dir = Point2.Down;
                    laserChar = Chars.LaserY;
                    break;
            }

            endPos = Pos + Dir;
            // The beam extends until the first vision-blocking tile; perimeter tiles block vision.
            while (!Level.BlocksVision(endPos))
            {
                sight.Add(endPos);
                endPos += Dir;
            }
        }

        public override void Start()
        {
            // Built in `Start` rather than at load time, so every guard and the hunter already
            // exist in the level.
            security = new List<Actor>(Level.FindAll<Guard>(g => g.Security));
            var hunter = Level.Find<Hunter>();
            if (hunter != null)
                security.Add(hunter);
        }

        public override void Update()
        {
            if (Alerted)
            {
                // flip color rapidly when alerting
                Color = Time.Flicker(0.08f) ? Colors.LaserOn1 : Colors.LaserOn2;
                laserColor = Color;

                // burn player if we're in alert position
                if (Level.Player != null)
                {
                    // The burn countdown takes priority; the chase countdown runs only while
                    // `alertTimer` is not positive.
                    if (alertTimer > 0)
                    {
                        Level.Player.Color = Color;
                        alertTimer -= Time.Delta;
                        if (alertTimer <= 0)
                            Level.Player.Die();
                    }
                    else if (chaseTimer > 0)
                    {
                        chaseTimer -= Time.Delta;
                        if (chaseTimer <= 0 && Alerted)
                            // start all guards chasing player
                            foreach (var guard in Level.FindAll<Guard>())
                                guard.StartChasing(Level.Player);
                    }
                }
            }
            else
            {
                // A hidden laser is drawn in wall colour and its beam is not rendered, but the
                // sight checks below still run.
                if (!Hidden)
                {
                    // pulse colors, dimmer when off
                    var f = Time.Wave(0, 1f, 1.0f);
                    if (On)
                    {
                        Color = Color4.Lerp(Colors.LaserOn1, Colors.LaserOn2, f);
                        laserColor = Color;
                    }
                    else
                    {
                        Color = Color4.Lerp(Colors.LaserOff1, Colors.LaserOff2, f);
                        laserColor = Color4.Lerp(Colors.LaserOff2, Colors.LaserOff2 * 0.5f, f);
                    }
                }
                else
                    Color = Colors.Wall;

                // Falls back to the specimen when the level has no player.
                var player = (Actor)Level.Player ?? Level.Specimen;

                // alert if player or specimen is in our sight
                if (!Level.LockedDown && player.Alive)
                {
                    if (On)
                    {
                        if (player.CanBeSeen && sight.Contains(player.Pos))
                        {
                            player.StopAll();
                            Level.LockDown();
                            Alerted = true;
                            alertTimer = 2.0f;
                        }
                    }
                    else
                    {
                        // sensor tampered with
                        for (int i = 0; i < security.Count; i++)
                            if (security[i].Alive && sight.Contains(security[i].Pos))
                            {
                                player.StopAll();
                                Level.LockDown();
                                Alerted = true;
                                chaseTimer = 1.0f;
                                Log.Add(Chars.ErrorPrefix, "WARNING: tampered tripwire detected", Colors.LaserOn1);
                                if (security[i] is Guard guard)
                                    guard.SetInvestigate(this);
                                break;
                            }
                    }

                    // This is reached only when a check on this frame caused the lockdown, because
                    // the whole block is skipped once `LockedDown` is set.
                    if (Level.LockedDown)
                        Level.Hunter?.Caught();
                }
            }
        }

        public override void RenderToView()
        {
            base.RenderToView();

            if (Hidden)
                return;

            foreach (var pos in sight)
            {
                var glyph = View.Tiles[pos.X, pos.Y].Glyph;
                // Empty tiles and vision tiles get this laser's beam glyph. A tile already showing
                // either laser glyph becomes the crossing glyph, and any other glyph is left in
                // place.
                if (glyph == null || glyph.Char == Chars.Vision || glyph.Char == Chars.Vision2)
                    View.Set(pos, laserChar, laserColor);

                else if (glyph != null)
                    if (glyph.Char == Chars.LaserX || glyph.Char == Chars.LaserY)
                        View.Set(pos, Chars.LaserXY, laserColor);
            }
        }

        /// <summary>
        /// Flickers every beam tile along with the emitter.
        /// </summary>
        public override float Flicker(float time)
        {
            foreach (var p in sight)
                Level.Flicker(p, time);
            return base.Flicker(time);
        }

        /// <summary>
        /// Switching off does not stop detection; it turns the laser into a tamper sensor for
        /// security actors.
        /// </summary>
        public void SetOn(bool value, bool animate)
        {
            On = value;

            if (animate)
                Flicker();
        }
    }
}
