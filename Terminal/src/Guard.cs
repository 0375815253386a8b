/*
 * Runs a level guard that patrols, stands, sleeps, investigates noises and chases the player or
 * specimen. Start records the spawn pose and target and launches Behavior, which loops through the
 * routines in priority order: chase, investigate, sleep, patrol, stand. Each routine polls
 * Alerted, which calls TryChase, so spotting the target starts a chase and a lockdown from inside
 * whatever routine is running. That routine then ends and Behavior picks again. HearSound and
 * SetInvestigate set Investigating from outside, and routines read it on their next poll.
 * FleeFrom, WakeUp and Shot stop the running coroutines before acting, while Ambush runs as its
 * own coroutine.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using Gaia.Engine;


namespace Terminal
{
    public class Guard : Actor, ISoundListener
    {
        /// <summary>
        /// LoadJson falls back to the first three values when a loaded setting is zero or negative.
        /// Chase always steps at ChaseSpeed, whatever RunSpeed is.
        /// </summary>
        public const float DefaultWalkSpeed = 2f;
        public const float DefaultRunSpeed = 4.5f;
        public const float DefaultPatrolPause = 1f;
        public const float AmbushSpeed = 1f;
        public const float ChaseSpeed = 5f;

        public event System.Action OnDie;

        /// <summary>
        /// When true, Behavior runs Sleep once nothing alerts the guard; WakeUp clears it.
        /// </summary>
        public bool Sleeps
        {
            get;
            private set;
        }
        public float WalkSpeed
        {
            get;
            private set;
        }
        public float RunSpeed
        {
            get;
            private set;
        }
        public float PatrolPause
        {
            get;
            private set;
        }
        public bool PatrolLoops
        {
            get;
            private set;
        }
        /// <summary>
        /// Seconds Sleep waits after returning to the start pose before the guard sleeps, when the
        /// guard did not begin asleep.
        /// </summary>
        public float TimeToFallAsleep
        {
            get { return 3f; }
        }
        /// <summary>
        /// While non-null, TryChaseInternal returns true, so the guard counts as alerted until
        /// Chase clears it after a catch.
        /// </summary>
        public Actor Chasing
        {
            get;
            private set;
        }
        /// <summary>
        /// Cleared by TryChase whenever a chase is confirmed, and by Investigate when it gives up.
        /// </summary>
        public Entity Investigating
        {
            get;
            private set;
        }
        /// <summary>
        /// Selects the security glyph and colours and a movement solidity test that also ignores
        /// IOpenable entities.
        /// </summary>
        public bool Security
        {
            get;
            private set;
        }

        /// <summary>
        /// Sleeping hides the vision cone and makes CanSeePos and TryChaseInternal report nothing
        /// seen.
        /// </summary>
        public GuardState State
        {
            get;
            private set;
        }

        /// <summary>
        /// Searches the level for a matching Symbol and throws rather than returning null when none
        /// matches.
        /// </summary>
        public static Guard Find(string symbol)
        {
            var guard = Game.Level.Find<Guard>(delegate(Guard g) { return g.Symbol == symbol; });

            if (guard == null)
            {
                throw new System.Exception("Guard not found: " + symbol);
            }

            return guard;
        }

        // Public variables
        public bool ShowVision = true;

        // Private variables
        private Point2 startPos;
        /// <summary>
        /// Captured in Start; Stand and Sleep walk and turn back to this pose.
        /// </summary>
        private Point2 startFacing;
        /// <summary>
        /// Copy of Sleeps at load time; it lets the first Sleep skip the walk back, and Sleep then
        /// clears it.
        /// </summary>
        private bool startAsleep;
        /// <summary>
        /// After LoadNodes, index 0 is the spawn position followed by the loaded nodes; an empty
        /// list means Behavior never patrols.
        /// </summary>
        private List<Point2> patrol = new List<Point2>();
        /// <summary>
        /// The actor watched for in TryChaseInternal; it may stay null when the level has neither a
        /// player nor a specimen.
        /// </summary>
        private Actor player;
        private Color4 visionColor = Colors.GuardVision;

        // Constructor
        public Guard() : base(Chars.Guard, Colors.Guard)
        {
            SortPriority = 1;
            WalkSpeed = DefaultWalkSpeed;
            RunSpeed = DefaultRunSpeed;
            PatrolPause = DefaultPatrolPause;
            PatrolLoops = true;
            BlocksVision = false;
        }

        // Load from a JSON file
        public override void LoadJson(JsonObject json)
        {
            base.LoadJson(json);

            // Each flag is true only for the exact string "true"; a missing key or any other text
            // gives false.
            Sleeps = json.Get<string>("sleep") == "true";
            PatrolLoops = json.Get<string>("patrolLoops") == "true";
            // The fallback is the current value as text, so a missing key keeps the constructor
            // default; float.Parse throws on malformed text. RunSpeed is read from the
            // "chaseSpeed" key.
            WalkSpeed = float.Parse(json.Get<string>("walkSpeed", WalkSpeed.ToString()));
            RunSpeed = float.Parse(json.Get<string>("chaseSpeed", RunSpeed.ToString()));
            PatrolPause = float.Parse(json.Get<string>("patrolPause", PatrolPause.ToString()));
            Security = json.Get<string>("security") == "true";
            startAsleep = Sleeps;

            if(Security)
            {
                Char = Chars.Security;
                Color = Colors.Security;
                visionColor = Colors.SecurityVision;
                // The predicate passed to IsSolidConditional rejects Player entities, and for
                // security guards IOpenable ones as well.
                SolidFunc = (p) => Level.IsSolidConditional(p, e => !(e is Player) && !(e is IOpenable));
            }
            else
            {
                SolidFunc = (p) => Level.IsSolidConditional(p, e => !(e is Player));
            }
            
            // For example, a walkSpeed of "0" or "-1" becomes 2.
            if(WalkSpeed <= 0)
            {
              WalkSpeed = DefaultWalkSpeed;
            }

            if(RunSpeed <= 0)
            {
              RunSpeed = DefaultRunSpeed;
            }

            if(PatrolPause <= 0)
            {
              PatrolPause = DefaultPatrolPause;
            }

            // Only "right", "left" and "up" are recognised; a missing or other value faces down.
            var facing = json.Get<string>("facing");

            switch (facing)
            {
                case "right":
                    Facing = Point2.Right;
                    break;
                case "left":
                    Facing = Point2.Left;
                    break;
                case "up":
                    Facing = Point2.Up;
                    break;
                default:
                    Facing = Point2.Down;
                    break;
            }
        }
        public override void LoadNodes(List<Point2> nodes)
        {
            // Keeps the caller's list object itself, so the insert below also changes that list.
            patrol = nodes;

            if (patrol.Count > 0)
            {
                // Prepending the spawn makes the loop return there: nodes A, B with the guard at S
                // become S, A, B, and Patrol cycles S→A→B→S.
                patrol.Insert(0, Pos);
            }
        }

        // Start the task
        public override void Start()
        {
            startPos = Pos;
            startFacing = Facing;
            player = Level.Player;

            // The specimen is the fallback target; if both are absent, player stays null and sight
            // checks return false.
            if(player == null)
            {
              player = Level.Specimen;
            }

            Run(Behavior());
        }

        /// <summary>
        /// Acts only while Sleeping. StopAll ends the running Behavior before a fresh one starts,
        /// so two loops never drive the guard at once. With Sleeps cleared, the new loop patrols or
        /// stands instead.
        /// </summary>
        public void WakeUp()
        {
            if(State == GuardState.Sleeping)
            {
                StopAll();
                Sleeps = false;
                Run(Behavior());
            }
        }

        // Toggle it on & off
        public override void SetEnabled(bool value, bool flicker)
        {
            base.SetEnabled(value, flicker);

            // Disabling stops every routine, and nothing here restarts Behavior on re-enable.
            if (!Enabled)
            {
                StopAll();
            }
        }

        // Update the local state
        public override void Update()
        {
            if (!Enabled)
            {
                return;
            }

            base.Update();
        }

        // Update the view
        public override void RenderToView()
        {
            if (!Enabled)
            {
                return;
            }

            // A zero Char draws no glyph, but the vision cone and emote still render.
            if(Char > '\0')
            {
                // The overlays are checked in order: sleep, then exclaim while chasing, then
                // question while investigating. Each flickers, so the normal glyph shows between
                // flashes.
                if(State == GuardState.Sleeping && Time.Flicker(.25f, 1f))
                {
                    View.Set(Pos, Chars.EmoteSleep, Colors.Sleep);
                }
                else if (Chasing != null && Time.Flicker(0.25f))
                {
                    View.Set(Pos, Chars.EmoteExclaim, Colors.Error);
                }
                else if(Investigating != null && Time.Flicker(0.25f))
                {
                    View.Set(Pos, Chars.EmoteQuestion, Colors.Error);
                }
                else
                {
                    View.Set(Pos, Char, Color);
                }
            }
            if(ShowVision && State != GuardState.Sleeping)
            {
                RenderVision(visionColor);
            }

            RenderEmote();
        }

        // Routines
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
            return TurnToFace(dir, 0.25f).Wait();
        }
        /// <summary>
        /// Scans every node by Distance45 and keeps the first strictly smaller one, so ties go to
        /// the lower index. An empty list returns 0, which is why Patrol runs only when nodes
        /// exist.
        /// </summary>
        public int NearestPatrolPoint()
        {
            int nearestIndex = 0;
            float distance = float.MaxValue;

            for(int i=0; i < patrol.Count; i++)
            {
              float test = Point2.Distance45(Pos, patrol[i]);

              if(test < distance)
              {
                distance = test;
                nearestIndex = i;
              }
            }

            return nearestIndex;
        }

        // Behaviors
        IEnumerator Behavior()
        {
            yield return null;

            while(true)
            {
                if (TryChase())
                {
                    yield return Chase();
                }
                else if (Investigating != null)
                {
                    yield return Investigate();
                }
                else if(Sleeps)
                {
                    yield return Sleep();
                }
                else if (patrol.Count > 0)
                {
                    yield return Patrol();
                }
                else
                {
                    yield return Stand();
                }
            }
        }

        /// <summary>
        /// Replaces all running routines with a flee loop. The solidity test counts wall-connected
        /// entities and the chaser as solid.
        /// </summary>
        public override void FleeFrom(Entity chaser)
        {
            // Don't allow fleeing into walls or the chaser
            SolidFunc isSolid = (p) => Level.IsSolidConditional(p, e => e.ConnectsToWalls || e == chaser);

            StopAll();
            Run(FleeFrom());

            // Keep moving away until the chaser reaches us
            IEnumerator FleeFrom()
            {
                // Time per step
                var stepTime = 1f / RunSpeed;
                // Time owed before the next step. It drops by Time.Delta each frame, and the inner
                // loop takes steps until it is positive again, so a long frame can take several
                // steps.
                var timeLeft = 0f;

                // Move a step every 1 / RunSpeed seconds
                while(Pos != chaser.Pos)
                {
                    timeLeft -= Time.Delta;

                    while(timeLeft <= 0f)
                    {
                        // Find best position to move to
                        Point2 best = Pos;
                        // The guard's own cell is never skipped and starts as best, so staying put
                        // wins unless a neighbour is strictly farther by DistanceXY. Ties keep the
                        // cell scanned first, lowest x then lowest y.
                        float furthest = 0;

                        for(var x = X-1; x <= X+1; x++)
                        {
                            for(var y = Y-1; y <= Y+1; y++)
                            {
                                var p = new Point2(x, y);

                                // Ignore walls
                                if(Pos != p && isSolid(p))
                                {
                                    continue;
                                }

                                // Gather distance to the target
                                var dist = Point2.DistanceXY(p, chaser.Pos);

                                if(dist > furthest)
                                {
                                    furthest = dist;
                                    best = p;
                                }
                            }
                        }

                        if(Pos != best)
                        {
                            // Longer steps by Distance45 owe proportionally more time. With
                            // RunSpeed 4.5, each unit costs about 0.222 s.
                            timeLeft += (stepTime * Point2.Distance45(best, Pos));
                            Pos = best;
                        }
                        else
                        {
                            // Without charging time when no better cell exists, the inner while
                            // would never exit.
                            timeLeft += stepTime;
                        }
                    }

                    yield return null;
                }
            }
        }
        /// <summary>
        /// Moves at walking speed but stops the underlying move as soon as Alerted returns true, so
        /// the guard does not keep walking after being alerted.
        /// </summary>
        IEnumerator WalkTo(Point2 pos)
        {
            var routine = MoveTo(pos, WalkSpeed);

            while(routine.IsRunning)
            {
                if(Alerted())
                {
                    routine.Stop();
                    yield break;
                }

                yield return null;
            }
        }
        /// <summary>
        /// Turns with the same abort-on-alert pattern as WalkTo(Point2), using a 0.25 delay.
        /// </summary>
        IEnumerator TurnToFace(Point2 facing)
        {
            var routine = TurnToFace(facing, 0.25f);

            while(routine.IsRunning)
            {
                if(Alerted())
                {
                    routine.Stop();
                    yield break;
                }

                yield return null;
            }
        }
        IEnumerator TurnToFacePos(Point2 pos)
        {
            var routine = TurnToFacePos(pos, 0.25f);

            while(routine.IsRunning)
            {
                if(Alerted())
                {
                    routine.Stop();
                    yield break;
                }

                yield return null;
            }
        }
        /// <summary>
        /// Starts from the nearest node. At a node, the guard turns toward the next one, advances
        /// the index with wraparound, then pauses for PatrolPause. Otherwise it walks to the
        /// current node. With three nodes, index 2 advances to 0. It ends only when alerted.
        /// </summary>
        IEnumerator Patrol()
        {
            State = GuardState.Patrolling;
            int index = NearestPatrolPoint();

            while (!Alerted())
            {
                if (Pos == patrol[index])
                {
                    var posNext = patrol[(index + 1) % patrol.Count];
                    yield return TurnToFacePos(posNext);
                    index = (index + 1) % patrol.Count;

                    // Pause for a bit between segments
                    for (float t = 0; t < PatrolPause && !Alerted(); t += Time.Delta)
                    {
                        yield return null;
                    }
                }
                else
                {
                    yield return WalkTo(patrol[index]);
                }
            }
        }
        /// <summary>
        /// Steps toward the target's current position each iteration until it dies or is within 1.5
        /// by Distance45. It then kills the target if still alive.
        /// </summary>
        public IEnumerator Chase()
        {
            State = GuardState.Chasing;

            while (Chasing.Alive && Point2.Distance45(Pos, Chasing.Pos) > 1.5f)
            {
                yield return StepTowards(Chasing.Pos, ChaseSpeed, true);
            }

            if (Chasing.Alive)
            {
                Chasing.Die();

                // Catching the specimen disconnects the level here; Player.Die disconnects on its own.
                if(Chasing is Specimen)
                {
                    Level.Disconnect();
                }

                Chasing = null;
            }
        }
        /// <summary>
        /// Raises OnDie only after the base death and the blood splatter.
        /// </summary>
        public override void Die()
        {
            base.Die();

            Level.BloodSplatter(Pos, 10);

            OnDie?.Invoke();
        }
        /// <summary>
        /// A guard that began asleep goes straight to Sleeping on its first call. Otherwise it
        /// walks back, turns back and waits TimeToFallAsleep, returning early whenever Alerted
        /// fires. Once asleep, it stays until alerted.
        /// </summary>
        public IEnumerator Sleep()
        {
            // Walk back to where we were
            if (!startAsleep)
            {
                State = GuardState.Walking;

                if (Pos != startPos)
                {
                    yield return WalkTo(startPos);
                }

                if (Alerted())
                {
                    yield break;
                }

                // Turn back toward where we were looking
                State = GuardState.Standing;

                if (Facing != startFacing)
                {
                    yield return TurnToFace(startFacing);
                }

                if (Alerted())
                {
                    yield break;
                }

                // Pause for some time before falling asleep
                for (var t = 0f; t < TimeToFallAsleep; t += Time.Delta)
                {
                    if (Alerted())
                    {
                        yield break;
                    }

                    yield return null;
                }
            }

            // Only the first sleep of a guard that began asleep skips the walk back.
            startAsleep = false;
            State = GuardState.Sleeping;

            while (!Alerted())
            {
                yield return null;
            }
        }
        /// <summary>
        /// Walks back to the spawn and turns to the spawn facing, returning early if alerted after
        /// the walk.
        /// </summary>
        public IEnumerator Stand()
        {
            // Walk back to where we were
            State = GuardState.Walking;

            if (Pos != startPos)
            {
                yield return WalkTo(startPos);
            }

            if (Alerted())
            {
                yield break;
            }

            // Turn back toward where we were looking
            State = GuardState.Standing;

            if (Facing != startFacing)
            {
                yield return TurnToFace(startFacing);
            }

            // Called for its side effect: TryChase can start a chase and a lockdown here. The
            // result is discarded because the routine ends either way.
            Alerted();
        }

        /// <summary>
        /// Waits up to 1 s, then walks toward the noise source until within 1 by DistanceXY. It
        /// then lingers up to 5 s before clearing Investigating. Any confirmed chase ends it early.
        /// </summary>
        public IEnumerator Investigate()
        {
            State = GuardState.Investigating;

            // Wait a moment in case there is something else louder
            float t = 0f;
            while(!TryChase() && t < 1f)
            {
                yield return null;
                t += Time.Delta;
            }

            // Only a chase started during the wait clears Investigating here, because TryChase
            // resets it.
            if(Investigating == null)
            {
                yield break;
            }

            // Walk to the noise
            var move = MoveTo(Investigating.Pos, WalkSpeed, false);

            while(move.IsRunning && Point2.DistanceXY(Pos, Investigating.Pos) > 1)
            {
                if(TryChase())
                {
                    move.Stop();
                    yield break;
                }

                yield return null;
            }

            // Stops the move in case the loop ended by getting within range while the move was
            // still running.
            move.Stop();

            // Wait a moment before giving up
            t = 0f;

            while(!TryChase() && t < 5f)
            {
                yield return null;
                t += Time.Delta;
            }

            // Give up
            Investigating = null;
        }

        // Chase an actor
        public void StartChasing(Actor actor)
        {
            if (Chasing == null)
            {
                Chasing = actor;
                actor.FleeFrom(this);
            }
        }

        // Can this guard see a position?
        public bool CanSeePos(Point2 pos)
        {
            // Requires the guard to be enabled, showing vision and awake, not just the tile lying
            // in the cone.
            return Enabled && ShowVision && State != GuardState.Sleeping && GetVision().Contains(pos);
        }

        // Check if we can see our target
        bool TryChaseInternal()
        {
            if (Chasing != null)
            {
                return true;
            }

            if (State == GuardState.Sleeping || player == null || !player.Alive || !player.CanBeSeen)
            {
                return false;
            }

            // Sharing the target's tile counts as sight even when the tile is outside the vision
            // cone.
            if (Pos == player.Pos || GetVision().Contains(player.Pos))
            {
                StartChasing(player);
                return true;
            }

            return false;
        }

        // If we can chase our target, start doing it
        public bool TryChase()
        {
            if (TryChaseInternal())
            {
                Investigating = null;
                Level.LockDown();
                return true;
            }

            return false;
        }

        public bool Alerted()
        {
          return TryChase() || Investigating != null;
        }

        // Hear a sound
        public bool HearSound(LevelSound sound, int volume)
        {
            if (Chasing == null && Investigating == null && sound.Source != null)
            {
                // Don't have multiple guards investigating the same noise
                var alreadyBeingInvestigated = false;
                Level.ForEach<Guard>(delegate(Guard g)
                {
                    if(g != this && g.Investigating == sound.Source)
                    {
                        alreadyBeingInvestigated = true;
                    }
                });

                if(!alreadyBeingInvestigated)
                {
                    SetInvestigate(sound.Source);
                    return true;
                }
            }

            return false;
        }

        public void SetInvestigate(Entity ent)
        {
            Investigating = ent;
        }

        // Ambush a location
        public CoroutineHandle Ambush(Point2 target)
        {
            var solidPred = new Predicate<Entity>(e => !(e is Actor) || e.ConnectsToWalls);
            var isSolid = new SolidFunc(p => Level.IsSolidConditional(p, solidPred));
            var getCost = new CostFunc(p => Level.IsHuntPath(p) ? 0.1f : 10f);
            var guards = Level.FindAll<Guard>(g => g != this && g.Enabled);

            return Run(Ambush());

            // Is another guard standing on this position?
            bool IsGuardAt(Point2 pos)
            {
                foreach(var guard in guards)
                {
                    if(guard.Pos == pos)
                    {
                        return true;
                    }
                }

                return false;
            }

            IEnumerator Ambush()
            {
                // Each blocked replan moves scale 0.05 toward 0.75, for example 1 → 0.95 → 0.9,
                // down to 0.75. Later step waits shrink by the same factor.
                var scale = 1f;
                var stepTime = 1f;

                while (Pos != target)
                {
                    // Fills path, whose first node the loop below skips.
                    Pathfinder.FindPath(Pos, target, path, isSolid, getCost);
                    var blocked = false;

                    for(var i = 1; i < path.Count; i++)
                    {
                        yield return TurnToFacePos(path[i]);
                        yield return stepTime * scale * Point2.Distance45(Pos, path[i]);

                        // Step a little faster and find a new path when walls are ahead
                        for(var j = i; j < i + 3 && j < path.Count; j++)
                        {
                            if(isSolid(path[j]))
                            {
                                scale = Calc.Approach(scale, 0.75f, 0.05f);
                                blocked = true;
                                break;
                            }
                        }

                        if(blocked)
                        {
                            break;
                        }

                        // Wait for other guards to get out of the way
                        while(IsGuardAt(path[i]))
                        {
                            yield return null;
                        }

                        Pos = path[i];
                    }

                    if(blocked)
                    {
                        continue;
                    }

                    // Reached only after walking the whole path; once the guard is on target, the
                    // outer loop ends.
                    yield return stepTime;

                    Level.Disconnect();
                }
            }
        }

        // Shoot a guard
        public override void Shot()
        {
            // Stops all routines first, so no chase or move continues on a dead guard.
            StopAll();
            Die();
        }
    }
}
