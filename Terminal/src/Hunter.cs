/*
 * Drives an enemy that patrols a list of nodes, stalks along weighted paths and kills the specimen
 * once it sees it. The constructor builds the solid and cost functions that both `HuntPath` and
 * `ApproachMenacingly` hand to the pathfinder. `HuntPath` starts a looping coroutine that fills
 * the shared `path` list and advances `pathIndex`, and `RenderToView` reads both to draw the route
 * still ahead. `Update` checks vision each frame while stalking and calls `Caught`, which stops
 * every routine and runs the kill sequence. `Scan` sets a timer that briefly reveals a camouflaged
 * hunter.
 */
using Gaia.Engine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Terminal
{
    /// <summary>
    /// Specimen hunter.
    /// </summary>
    public class Hunter : Actor
    {
        /// <summary>
        /// Speeds are tiles per second where `HuntPath` uses them: at `HuntSpeed` with rate 1, each
        /// straight step takes 1 / 2.5 = 0.4 seconds.
        /// </summary>
        public const float WalkSpeed = 2f;
        public const float RunSpeed = 3.5f;
        public const float HuntSpeed = 2.5f;
        /// <summary>
        /// Delay yielded after turning to face a new path and before its first step.
        /// </summary>
        public const float DefaultHuntPause = 2.0f;
        public const float ChaseSpeed = 8f;

        public bool ShowVision;
        public bool Stalking;

        private Specimen specimen;
        /// <summary>
        /// Patrol targets; once `LoadNodes` has run with a non-empty list, the first entry is the
        /// hunter's starting tile.
        /// </summary>
        private List<Point2> nodes;
        /// <summary>
        /// Index in `path` of the next tile to step onto; the path overlay draws only from here
        /// onward.
        /// </summary>
        private int pathIndex;
        private SolidFunc isSolid;
        private CostFunc getCost;
        public float HuntPause = DefaultHuntPause;
        public bool Camouflaged;
        /// <summary>
        /// Seconds of visibility left after `Scan`; `Update` counts it down, and it may go below
        /// zero.
        /// </summary>
        private float scanTimer;
        public bool WasShot;

        public Hunter() : base(Chars.Hunter, Colors.Hunter)
        {
            SortPriority = 2;
            // Doors and actors that don't connect to walls count as open floor when the hunter
            // plans a path, so it routes straight through closed doors; every other entity blocks.
            Predicate<Entity> solidPred = e =>
            {
                // ignore doors
                if (e is IOpenable) return false;
                // ignore non-connectors
                if (e is Actor && !e.ConnectsToWalls) return false;

                return true;
            };

            isSolid = p => Level.IsSolidConditional(p, solidPred);

            // A hunt-path tile costs 0.1 and any other tile 10, so one step off the marked route
            // weighs as much as 100 steps along it.
            getCost = p =>
            {
                if (Level.IsHuntPath(p))
                    return 0.1f;
                return 10.0f;
            };
        }

        public override void LoadJson(JsonObject json)
        {
            base.LoadJson(json);

            // A missing or unknown facing value falls back to down.
            switch (json.Get<string>("facing"))
            {
                case "right": Facing = Point2.Right; break;
                case "left": Facing = Point2.Left; break;
                case "up": Facing = Point2.Up; break;
                default: Facing = Point2.Down; break;
            }
        }

        public override void LoadNodes(List<Point2> nodes)
        {
            // The caller's list is kept by reference, and the insert below changes that same list.
            this.nodes = nodes;
            // support bouncing between its position and the entrance
            if (nodes.Count > 0)
                nodes.Insert(0, Pos);
        }

        public override void Start()
        {
            base.Start();
            specimen = Level.Find<Specimen>();
        }

        public override void RenderToView()
        {
            // don't render when disabled
            if (!Enabled)
                return;
            // A camouflaged hunter is drawn only while a scan is active. Alpha maps the last half
            // second of `scanTimer` from 1 down to 0, so a 3 second scan shows fully for 2.5
            // seconds, and at 0.25 seconds left alpha is 0.5.
            if (Camouflaged && scanTimer <= 0f)
                return;

            var alpha = 1f;
            if (Camouflaged)
                alpha = Calc.MapClamp(scanTimer, 0, 0.5f, 0f, 1f);

            // render the hunter position
            if (Char > 0)
            View.Set(Pos.X, Pos.Y, Char, Color * alpha);

            RenderEmote();

            // show hunter vision
            if (ShowVision)
                RenderVision(Colors.HunterVision * alpha, alpha);

            // show stalking path line
            if (Stalking && pathIndex < path.Count)
            {
                var color = Colors.HunterPath * alpha;
                // Vision is drawn first so these arrows can replace vision glyphs. Tiles holding
                // any other glyph are left alone. Each drawn tile points toward the next tile, and
                // the final tile gets the target glyph.
                for (var i = 1; i < path.Count; i++)
                {
                    if (i >= pathIndex)
                    {
                        var pos = path[i];
                        var glyph = View.Tiles[pos.X, pos.Y].Glyph;
                        if (glyph != null && glyph.Char != Chars.Vision && glyph.Char != Chars.Vision2)
                            continue;

                        if (i < path.Count - 1)
                        {
                            var arrow = Chars.Arrow(path[i + 1] - path[i]);
                            if (arrow > 0)
                                View.Set(pos, arrow, color);
                        }
                        else
                            View.Set(pos, Chars.Target, color);
                    }
                }
            }
        }

        public override void Scan()
        {
            scanTimer = 3f;
        }

        public IEnumerator WalkTo(int x, int y)
        {
            return MoveTo(new Point2(x, y), WalkSpeed).Wait();
        }

        public IEnumerator RunTo(int x, int y)
        {
            return MoveTo(new Point2(x, y), RunSpeed).Wait();
        }

        public IEnumerator TurnTo(Point2 dir, float delay)
        {
            return TurnToFace(dir, delay).Wait();
        }

        public IEnumerator TurnTo(Point2 dir)
        {
            return TurnToFace(dir).Wait();
        }

        public void StartStalking()
        {
            Stalking = true;
            ShowVision = true;
        }

        /// <summary>
        /// `points` holds flat x,y pairs, so its length must be even; each pair is walked to in
        /// turn.
        /// </summary>
        public IEnumerator HuntTo(params int[] points)
        {
            var i = 0;
            while (i < points.Length)
            {
                yield return MoveTo(points[i], points[i + 1], HuntSpeed).Wait();
                i += 2;
            }
        }

        /// <summary>
        /// Installs the hunter's solid and cost rules on the base movement before moving. A rate of
        /// 0.5, for example, gives a speed of 1.
        /// </summary>
        public CoroutineHandle ApproachMenacingly(int x, int y, float rate)
        {
            SolidFunc = isSolid;
            CostFunc = getCost;
            return MoveTo(x, y, WalkSpeed * rate);
        }

        public void HuntPath()
        {
            HuntPath(1f, true);
        }

        public void HuntPath(float speedRate)
        {
            HuntPath(speedRate, true);
        }

        /// <summary>
        /// Door lookups are keyed by position and built once per call, so doors created later are
        /// not seen. The routine never ends on its own; `StopAll` in `Caught` is what ends it.
        /// </summary>
        public void HuntPath(float speedRate, bool shuffle)
        {
            // code a dictionary so we can do O(n) vs O(n^2) lookups
            var doors = new Dictionary<Point2, Door>();
            foreach (var door in Level.FindAll<Door>())
                doors[door.Pos] = door;

            IEnumerator HuntPathRoutine()
            {
                var list = new List<Point2>();
                // Seconds per unit of `Distance45` between consecutive path tiles.
                var moveDelay = 1 / (HuntSpeed * speedRate);

                while (true)
                {
                    list.Clear();
                    list.AddRange(nodes);
                    // don't path to where we currently are
                    list.Remove(Pos);
                    if (shuffle)
                        list.Shuffle();

                    foreach (var dst in list)
                    {
                        Pathfinder.FindPath(Pos, dst, path, isSolid, getCost);

                        // A path of one tile or none means the target is unreachable or already
                        // reached, so it is skipped.
                        if (path.Count <= 1)
                            continue;

                        // animate to the first target point for the path
                        pathIndex = 1;

                        // turn to face the destination
                        if (Facing != FacingForPos(path[pathIndex]))
                            yield return TurnToFacePos(path[pathIndex]).Wait();

                        // pause for a hot sec before stepping
                        yield return HuntPause;

                        for (; pathIndex < path.Count; pathIndex++)
                        {
                            // face the direction we're walking in
                            Facing = FacingForPos(path[pathIndex]);

                            // move to the next step
                            yield return moveDelay * Point2.Distance45(Pos, path[pathIndex]);

                            // update pos before checking for door
                            Pos = path[pathIndex];

                            if (doors.TryGetValue(Pos, out var door))
                            {
                                // A camouflaged hunter passing a closed door flickers it and makes
                                // a sound, which gives its position away.
                                if (door.Closed && Camouflaged)
                                {
                                    door.Flicker(0.25f, Colors.Hunter);
                                    Level.SpawnSound(null, Pos, 4);
                                }
                            }
                        }

                        // pause before finding the next node
                        yield return moveDelay;
                    }
                }
            }

            // Stalking is set before the routine runs, so the `Update` vision check is active from
            // the first step.
            StartStalking();
            Run(HuntPathRoutine());
        }

        public override void Update()
        {
            base.Update();

            // check if hunter sees its specimen
            if (Stalking && specimen != null && ShowVision && specimen.CanBeSeen)
            {
                // Standing on the specimen's tile counts as seeing it, even if `GetVision` leaves
                // out the hunter's own tile.
                if (Pos == specimen.Pos || GetVision().Contains(specimen.Pos))
                    Caught();
            }

            // Counted down after the vision check; `RenderToView` treats any value at or below
            // zero as hidden.
            if (scanTimer > 0)
                scanTimer -= Time.Delta;
        }

        public void Caught()
        {
            // Clearing `Stalking` first stops `Update` from calling `Caught` again on later
            // frames.
            Stalking = false;
            Camouflaged = false;

            Level.LockDown();
            specimen.StopAll();
            // Both `StopAll` calls come before `Run(Kill())`, so the patrol routine is cancelled
            // and the kill routine is not.
            StopAll();

            SetEmote(Chars.EmoteExclaim, Colors.Error);

            IEnumerator Kill()
            {
                yield return 0.5f;
                yield return Level.Focus(Pos, 3);

                // try to move to a tile next to the specimen

                var npos = specimen.Pos;
                var dist = float.MaxValue;
                // Picks the free tile among the specimen's eight neighbours that is closest to the
                // hunter by `Distance45`. If all are solid, `npos` keeps the specimen's own tile
                // and the hunter lands on it.
                for (var x = specimen.X - 1; x <= specimen.X + 1; x++)
                {
                    for (var y = specimen.Y - 1; y <= specimen.Y + 1; y++)
                    {
                        var pos = new Point2(x, y);
                        if (pos == specimen.Pos || Level.IsSolid(pos))
                            continue;

                        var d = Point2.Distance45(pos, Pos);
                        if (d < dist)
                        {
                            dist = d;
                            npos = pos;
                        }
                    }
                }

                Pos = npos;

                ShowVision = false;
                ClearEmote();
                Level.Flicker(specimen.Pos, Color4.White, 0.5f);
                yield return Level.Flicker(Pos, Colors.Error, 0.5f);

                specimen.Die();
                Level.BloodSplatter(specimen.Pos, 8);

                yield return 0.5f;

                Level.Disconnect();
            }

            Run(Kill());
        }

        /// <summary>
        /// Only records the hit; nothing here reacts to it.
        /// </summary>
        public override void Shot()
        {
            WasShot = true;
        }
    }
}
