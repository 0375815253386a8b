/*
 * Drives the specimen creature through a set of modes, each run as one coroutine at a time:
 * patrolling hunt nodes, investigating terminal sounds, chasing down an actor it has spotted, and
 * questing while carrying the player toward a pinged terminal or fax elevator. Update polls
 * vision, Ping input, blood and carry position each frame, and swaps coroutines with StopAll and
 * Run when a mode changes. The Hunting, Investigating and Questing flags, the shared path and
 * pathIndex, and the camouflage timer are read by RenderToView to draw arrows, vision and the CAMO
 * bar. Start fills doorLookup, which the cost functions and door kicking rely on, and LoadNodes
 * must supply huntNodes before Hunt runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Gaia.Engine;

namespace Terminal {
	public class Specimen : Actor, ISoundListener {

		public const float WalkSpeed = 2f;
		public const float RunSpeed = 3.5f;
		public const float HuntDownSpeed = 15f;
		public const float HuntSpeed = 20f;
		/// <summary>
		/// Bounds both the square GetVision scans and the square searched around each door centre
		/// in Start.
		/// </summary>
		public const int VisionRadius = 5;
		public const float DefaultHuntPauseTime = 2f;
		public float HuntPauseTime = DefaultHuntPauseTime;
		public const float QuestSpeed = 4f;
		public const float CamoActiveTime = 5f;
		/// <summary>
		/// Recharge takes 5 * 0.8 = 4 seconds, so a full camouflage cycle is 5 seconds active plus
		/// 4 recharging.
		/// </summary>
		public const float CamoResetTime = CamoActiveTime * 0.8f;

		/// <summary>
		/// Frames are played in order and reshuffled after each full pass, so the glyph sequence
		/// varies.
		/// </summary>
		private char[] xAnim = Chars.SpecimenAnim.ToCharArray();
		public bool DoXAnim;
		public bool ShowVision;
		private float xAnimTimer;
		private int xAnimFrame;
		/// <summary>
		/// Last cell that received blood; Point2.Zero is treated as no drop made yet.
		/// </summary>
		private Point2 bloodPos;
		private int bloodInd;
		/// <summary>
		/// Remaining blood drops; HuntDown adds 5 per kill and Update spends one per newly entered
		/// cell while DoXAnim is on.
		/// </summary>
		private int bloodTrail;
		/// <summary>
		/// Patrol targets from LoadNodes, with the spawn position appended.
		/// </summary>
		private List<Point2> huntNodes;
		private int huntIndex;
		/// <summary>
		/// Index in path of the next cell to enter; rendering skips cells before it.
		/// </summary>
		private int pathIndex;
		/// <summary>
		/// Counts up to HuntPauseTime while a path exists, driving the fade-in of the hunt arrows.
		/// </summary>
		private float pathAlphaTimer;
		/// <summary>
		/// Built lazily in Hunt; a spotted actor is removed, so each actor is hunted at most once.
		/// </summary>
		private List<Actor> huntable;
		public bool Hunting { get; private set; }
		public bool Investigating { get; private set; }
		public bool Questing { get; private set; }
		public bool Camouflaged { get; private set; }
		public bool CamoResetting { get; private set; }
		public float CamoTimer { get; private set; }
		public float CamoActivePercent => CamoTimer / CamoActiveTime;
		public float CamoResetPercent => CamoTimer / CamoResetTime;

		/// <summary>
		/// Maps every cell a door overlaps to that door, for the cost functions and door kicking.
		/// </summary>
		private Dictionary<Point2, IOpenable> doorLookup = new Dictionary<Point2, IOpenable>();
		private SolidFunc isSolid;
		private CostFunc getCost;
		public bool QuestAroundVision = true;
		public bool CarryingPlayer;
		public Point2 CarryPos;
		private Terminal pingedTerminal;
		private Elevator pingedFax;

		public override bool CanBeSeen => !Camouflaged;

		/// <summary>
		/// Solidity ignores doors and actors that do not connect to walls, so paths can pass
		/// through them. Cost is 20 for a closed door cell, 0.1 on a hunt path and 10 elsewhere:
		/// five hunt-path cells (0.5) beat a single plain cell (10).
		/// </summary>
		public Specimen() : base(Chars.Specimen, Colors.Specimen) {
			SortPriority = 3;
			var solidPred = new Predicate<Entity>(e => {
				if (e is IOpenable)
					return false;
				if (e is Actor && !e.ConnectsToWalls)
					return false;
				return true;
			});
			isSolid = p => Level.IsSolidConditional(p, solidPred);
			getCost = p => {
				return doorLookup.TryGetValue(p, out IOpenable door) && !door.Open ? HuntSpeed : Level.IsHuntPath(p) ? 0.1f : 10f;
			};
		}

		/// <summary>
		/// Only door cells inside a (2*VisionRadius+1)-wide square around each door centre get
		/// recorded.
		/// </summary>
		public override void Start() {
			base.Start();
			// Precalculate the doors to add to doorLookup. 
			var doors = Level.FindAll<IOpenable>();
			foreach (var door in doors) {
				var c = door.Center;
				for (var x = c.X - VisionRadius; x <= c.X + VisionRadius; x++)
					for (var y = c.Y - VisionRadius; y <= c.Y + VisionRadius; y++)
						if (door.Overlaps(x, y))
							doorLookup[new Point2(x, y)] = door;
			}
		}

		public override void LoadJson(JsonObject json) {
			base.LoadJson(json);
			// A missing pauseTime parses as "0", and any non-positive value falls back to the
			// 2-second default.
			HuntPauseTime = float.Parse(json.Get<string>("pauseTime", "0"));
			if (HuntPauseTime <= 0)
				HuntPauseTime = DefaultHuntPauseTime;
		}

		/// <summary>
		/// The caller's list is modified in place; adding the spawn cell makes the patrol return to
		/// its start.
		/// </summary>
		public override void LoadNodes(List<Point2> nodes) {
			huntNodes = nodes;
			huntNodes.Add(Pos);
		}

		public override bool IsSolid(int x, int y) => false;

		public override void Update() {
			// Captured before base.Update so the cell just left can become the carried player's
			// position.
			var pos = Pos;
			base.Update();
			if (path.Count > 1)
				pathAlphaTimer = Calc.Approach(pathAlphaTimer, HuntPauseTime, Time.Delta);
			if (DoXAnim) {
				xAnimTimer -= Time.Delta;
				// Looping lets several 1/15-second frames advance when one frame's delta covers
				// more than one.
				while (xAnimTimer <= 0f) {
					xAnimTimer += (1f / 15f);
					Char = xAnim[xAnimFrame++];
					if (xAnimFrame == xAnim.Length) {
						xAnimFrame = 0;
						xAnim.Shuffle();
					}
				}
				if (bloodTrail > 0) {
					// One drop per cell entered; the Zero check lets the first drop happen even if
					// the specimen has not moved.
					if (Pos != bloodPos || bloodPos == Point2.Zero) {
						bloodPos = Pos;
						Level.AddBlood(Pos, Chars.Blood[bloodInd++]);
						if (bloodInd == Chars.Blood.Length) bloodInd = 0;
						bloodTrail--;
					}
				}
			}
			// On seeing any huntable actor the current coroutine is replaced by Sequence; the
			// break follows the list removal.
			if (Hunting || Investigating) {
				var vis = GetVision();
				for (var i = 0; i < huntable.Count; i++) {
					if (vis.Contains(huntable[i].Pos)) {
						var actor = huntable[i];
						huntable.Remove(actor);
						Hunting = false;
						Investigating = false;
						StopAll();
						Run(Sequence(actor));
						break;
					}
				}
			}
			if (CarryingPlayer) {
				// The carried player trails one cell behind, taking the cell the specimen just
				// left.
				if (pos != Pos)
					CarryPos = pos;
				// If the trailing cell turned solid, a fresh free neighbour is chosen.
				if (Level.IsSolid(CarryPos))
					InitCarryPos();
			}
			// "FAX" targets the elevator and any other parameter is matched to a terminal symbol;
			// each choice clears the other, and an unmatched symbol keeps the current target.
			if (Questing && Game.Input.Command is Ping) {
				if (Game.Input.Param == "FAX") {
					if (pingedFax == null) {
						pingedFax = Level.Find<Elevator>();
						pingedTerminal = null;
					}
				} else {
					var term = Level.Find<Terminal>(t => t.Symbol == Game.Input.Param);
					if (term != null) {
						pingedTerminal = term;
						pingedFax = null;
					}
				}
			}
			// Active camouflage counts down from 5 to 0, then recharge counts up from 0 to 4; Camo
			// refuses during both phases.
			if (Camouflaged) {
				CamoTimer -= Time.Delta;
				if (CamoTimer <= 0) {
					CamoTimer = 0;
					Camouflaged = false;
					CamoResetting = true;
				}
			} else {
				if (CamoResetting) {
					CamoTimer += Time.Delta;
					if (CamoTimer >= CamoResetTime) {
						CamoTimer = CamoResetTime;
						CamoResetting = false;
					}
				}
			}
			// Alerts for one second (flickering vision only for the player), then the target flees
			// unless it is a sleeping guard, is killed, and patrol resumes unless the victim was
			// the player.
			IEnumerator Sequence(Actor target) {
				if (target is Player)
					Level.LockDown();
				target.StopAll();
				SetEmote(Chars.EmoteQuestion, Colors.Alert);
				for (var t = 0f; t < 1f; t += Time.Delta) {
					if (target is Player)
						ShowVision = Time.Flicker(0.1f);
					yield return null;
				}
				ShowVision = true;
				target.SetEmote(Chars.EmoteExclaim, Colors.Alert);
				var flee = true;
				if (target is Guard guard && guard.State == GuardState.Sleeping)
					flee = false;
				if (flee)
					target.FleeFrom(this);
				yield return HuntDown(target);
				ClearEmote();
				if (!(target is Player))
					Hunt();
			}
		}

		/// <summary>
		/// Draws on the bottom row: whole cells use the last CamoBar glyph and the leftover
		/// fraction picks a partial glyph. With width 75 and percent 0.5, 37.5 gives 37 full cells,
		/// and 0.5 times the glyph count picks the middle glyph.
		/// </summary>
		void DrawBar(float percent, Color4 col) {
			var y = Level.Height - 1;
			View.Text(0, y, "CAMO", col);
			var x = 5;
			var chars = Chars.CamoBar.Length;
			var width = Level.Width - x;
			var fullBlocks = (int)(percent * width);
			for (var i = 0; i < fullBlocks; i++) {
				View.Set(x++, y, Chars.CamoBar[chars - 1], col);
			}
			chars = (int)((percent * width - fullBlocks) * chars);
			View.Set(x, y, Chars.CamoBar[chars], col);
		}

		public override void RenderToView() {
			if (!Enabled)
				return;
			if (Questing && Level.Faxing)
				return;
			// Camouflaged, the specimen and carried player alternate between half and quarter
			// brightness.
			var colorMult = Camouflaged ? (Time.Flicker(0.05f) ? 0.5f : 0.25f) : 1f;
			if (Char > '\0')
				View.Set(Pos.X, Pos.Y, Char, Color * colorMult);
			if (ShowVision)
				RenderVision(Colors.SpecimenVision, 1f, false, true);
			if (Hunting) {
				// Path opacity goes from 0 to 1 over half a second before the pause ends,
				// between HuntPauseTime-1 and HuntPauseTime-0.5.
				var alpha = Calc.MapClamp(pathAlphaTimer, HuntPauseTime - 1f, HuntPauseTime - 0.5f);
				// With the default pause of 2, arrows stay hidden for the first second, then fade
				// fully in by 1.5 seconds.
				if (pathIndex < path.Count && pathAlphaTimer > 0 && alpha > 0) {
					var pathCol = Colors.SpecimenPath * Calc.Clamp(alpha, 0, 1f);
					// Index 0 is the current cell; arrows point toward the next cell and the final
					// cell gets a target mark, drawn only over empty or vision tiles.
					for (var i = 1; i < path.Count; i++) {
						if (i >= pathIndex) {
							var glyph = View.Tiles[path[i].X, path[i].Y].Glyph;
							if (glyph == null || glyph.Char == Chars.Vision || glyph.Char == Chars.Vision2) {
								if (i < path.Count - 1) {
									var ch = Chars.Arrow(path[i + 1] - path[i]);
									if (ch > '\0')
										View.Set(path[i], ch, pathCol);
								} else {
									View.Set(path[i], Chars.Target, pathCol);
								}
							}
						}
					}
				}
			}
			RenderEmote();
			// Carrying. 
			if (CarryingPlayer && CarryPos != Pos && CarryPos != Point2.Zero)
				View.Set(CarryPos, Chars.Stranger, Colors.StrangerCarried * colorMult);
			// Questing. 
			if (Questing && path.Count > 1) {
				// The quest path is shown at full strength with no fade, with a target mark until
				// the specimen arrives.
				for (var i = pathIndex; i < path.Count - 1; i++) {
					var glyph = View.Tiles[path[i].X, path[i].Y].Glyph;
					if (glyph == null || glyph.Char == Chars.Vision || glyph.Char == Chars.Vision2) {
						var ch = Chars.Arrow(path[i + 1] - path[i]);
						if (ch > '\0')
							View.Set(path[i], ch, Colors.SpecimenPath);
					}
				}
				if (Pos != path.Last())
					View.Set(path.Last(), Chars.Target, Colors.SpecimenPath);
			}
			// At most one bar is shown: draining while active, filling while recharging.
			if (Camouflaged)
				DrawBar(CamoActivePercent, Colors.Camo);
			else {
				if (CamoResetting)
					DrawBar(CamoResetPercent, Colors.CamoCharge);
			}
		}

		/// <summary>
		/// Coroutine wrappers that wait for movement or turning to finish at the class speed
		/// constants.
		/// </summary>
		public IEnumerator WalkTo(int x, int y) => MoveTo(new Point2(x, y), WalkSpeed).Wait();
		public IEnumerator RunTo(int x, int y) => MoveTo(new Point2(x, y), RunSpeed).Wait();
		public IEnumerator RunTo(Point2 p) => RunTo(p.X, p.Y);
		public IEnumerator TurnTo(Point2 dir, float delay) => TurnToFace(dir, delay).Wait();
		public IEnumerator TurnTo(Point2 dir) => TurnToFace(dir, 0.25f).Wait();
		public IEnumerator ZoomTo(int x, int y) => MoveTo(new Point2(x, y), HuntSpeed).Wait();

		/// <summary>
		/// The exclaim emote is shown only if no emote was already set; then both specimen and door
		/// flicker before the door is destroyed.
		/// </summary>
		IEnumerator DestroyDoor(IOpenable door) {
			var hadEmote = Emote;
			if (hadEmote == '\0')
				SetEmote(Chars.EmoteExclaim, Colors.Error);
			yield return 1f;
			if (hadEmote == '\0') // Might have changed by then. 
				ClearEmote();
			yield return Flicker(0.5f);
			yield return (door as Symbolled).Flicker(0.5f);
			door.Destroy();
			yield return 0.5f;
		}

		/// <summary>
		/// Zero cost makes each step head straight for the target. The wait scales by Distance45
		/// between old and new cell, and the step reaching the target has no wait.
		/// </summary>
		public IEnumerator HuntDown(params Actor[] actors) {
			SolidFunc = isSolid;
			CostFunc = p => 0f; // Go straight for the actors, through doors. 
			float delayPer = 1f / HuntDownSpeed;
			foreach (var actor in actors) {
				while (Pos != actor.Pos) {
					var prevPos = Pos;
					StepTowards(actor.Pos);
					// Kick down doors. 
					if (doorLookup.TryGetValue(Pos, out IOpenable door) && !door.Open) {
						// The specimen waits on its previous cell while the door is destroyed,
						// then re-enters the door cell.
						var newPos = Pos;
						Pos = prevPos;
						yield return DestroyDoor(door);
						Pos = newPos;
					}
					if (Pos != actor.Pos)
						yield return delayPer * Point2.Distance45(Pos, prevPos);
				}
				// The player is disabled and splattered one second before dying.
				if (actor is Player) {
					actor.Disable();
					Level.BloodSplatter(actor.Pos, 10, dur: 0f);
					yield return 1f;
				}
				actor.Die();
				bloodTrail += 5;
				yield return 1.5f;
			}
		}

		/// <summary>
		/// Neighbours are tried left, down, up, right; if all four are solid, CarryPos stays
		/// unchanged.
		/// </summary>
		public void InitCarryPos() {
			CarryingPlayer = true;
			if (!Level.IsSolid(Pos + Point2.Left))
				CarryPos = Pos + Point2.Left;
			else if (!Level.IsSolid(Pos + Point2.Down))
				CarryPos = Pos + Point2.Down;
			else if (!Level.IsSolid(Pos + Point2.Up))
				CarryPos = Pos + Point2.Up;
			else if (!Level.IsSolid(Pos + Point2.Right))
				CarryPos = Pos + Point2.Right;
		}

		/// <summary>
		/// Closed doors and non-hunt cells cost 5 and 10, vision cells 5 when QuestAroundVision is
		/// set. With a hunter present a hunt-path cell costs 1 - distance/100: 0.9 at 10 cells and
		/// 0.99 adjacent. Without one it costs 0.1.
		/// </summary>
		public void Quest() {
			var solidPred = new Predicate<Entity>(e => {
				if (e is IOpenable)
					return false;
				if (e is Actor && !e.ConnectsToWalls)
					return false;
				return true;
			});
			isSolid = p => Level.IsSolidConditional(p, solidPred);
			getCost = p => {
				if (doorLookup.TryGetValue(p, out IOpenable door) && !door.Open)
					return 5f;
				if (!Level.IsHuntPath(p))
					return 10f;
				var glyph = View.Tiles[p.X, p.Y].Glyph;
				if (QuestAroundVision && glyph != null && glyph.Char == Chars.Vision)
					return 5f;
				// With a hunter present, the cost drops toward 1 minus distance/100, so cells are
				// cheaper the farther they are from the hunter.
				if (Level.Hunter != null)
					return 1f - Point2.Distance45(p, Level.Hunter.Pos) / 100f;
				return 0.1f;
			};
			Predicate<Point2> blockedByDoor = p => doorLookup.TryGetValue(p, out IOpenable door) && !door.Open;
			path.Clear();
			ShowVision = false;
			Questing = true;
			CarryingPlayer = true;
			// A Zero CarryPos is treated as unset.
			if (CarryPos == Point2.Zero)
				InitCarryPos();
			StopAll();
			Run(Quest());
			IEnumerator Quest() {
				Questing = true;
				CarryingPlayer = true;
				Terminal targetTerminal = null;
				Elevator targetFax = null;
				var questTarget = Point2.Zero;
				path.Clear();
				pathIndex = 0;
				var stepDelay = 1f / QuestSpeed;
				// Repaths only when the pinged target differs from the current one, and returns
				// true so an ongoing hack can be aborted. The goal is the first non-wall neighbour
				// of the target, tried right, left, down, up.
				bool getNextPath() {
					if (pingedTerminal != targetTerminal || pingedFax != targetFax) {
						targetTerminal = pingedTerminal;
						targetFax = pingedFax;
						questTarget = Point2.Zero;
						var point = targetTerminal != null ? targetTerminal.Pos : targetFax.Pos;
						tryQuestTarget(point + Point2.Right);
						tryQuestTarget(point + Point2.Left);
						tryQuestTarget(point + Point2.Down);
						tryQuestTarget(point + Point2.Up);
						Pathfinder.FindPath(Pos, questTarget, path, isSolid, getCost);
						pathIndex = 1; // Step past the buggy current position. 
						return true;
					}
					return false;
				}
				void tryQuestTarget(Point2 p) {
					if (questTarget == Point2.Zero && !Level.IsWall(p) && !Level.IsWallOrPerimeter(p))
						questTarget = p;
				}
				IEnumerator hack() {
					yield return targetTerminal.Flicker();
					yield return targetTerminal.Hack();
				}
				while (true) {
					getNextPath();
					// Already adjacent to a terminal needing a hack means no step is taken before
					// hacking.
					bool hacking = false;
					if (targetTerminal != null && targetTerminal.Enabled && targetTerminal.RequiresHacking
							&& Point2.DistanceXY(Pos, targetTerminal.Pos) == 1) {
						hacking = true;
					}
					var idle = false;
					var blocked = false;
					var retargeted = true;
					// Each pass takes one step or runs one hack; it repeats only when a new ping
					// interrupts a hack.
					while (retargeted) {
						retargeted = false;
						if (!hacking && (path.Count <= 0 || pathIndex >= path.Count)) {
							idle = true;
							break;
						}
						if (!hacking) {
							yield return stepDelay * Point2.Distance45(Pos, path[pathIndex]);
							// A closed door on the next cell ends this pass without moving, and
							// the outer loop tries again.
							if (blockedByDoor(path[pathIndex])) {
								blocked = true;
								break;
							}
							Pos = path[pathIndex++];
						}
						if (targetTerminal != null && targetTerminal.Enabled && targetTerminal.RequiresHacking
								&& Point2.DistanceXY(Pos, targetTerminal.Pos) == 1) {
							// In range, so hack. 
							var term = targetTerminal;
							var hackRoutine = Run(hack());
							while (hackRoutine.IsRunning) {
								if (getNextPath()) {
									term.StopHacking();
									hackRoutine.Stop();
									retargeted = true;
									break;
								}
								yield return null;
							}
						}
					}
					if (idle) {
						yield return null;
						continue;
					}
					if (blocked)
						continue;
					// Fax powerups. 
					if (targetFax != null && targetFax.Enabled && Point2.DistanceXY(Pos, targetFax.Pos) == 1) {
						// In range, so fax in the new hunter. 
						yield return stepDelay;
						Level.Fax(targetFax);
					}
				}
			}
		}

		public void Hunt() {
			ShowVision = true;
			// ??= keeps the list across calls, so actors already removed stay removed.
			huntable ??= new List<Actor>(Level.FindAll<Actor>(a => a.Enabled && (a is Guard || a is Player)));
			Run(Hunt());
			IEnumerator Hunt() {
				DoXAnim = true;
				Hunting = true;
				float moveDelay = 1f / HuntSpeed;
				huntIndex = 0;
				// Starts at the node whose path has the lowest summed cell cost, then visits nodes
				// in order and wraps: with 3 nodes starting at 2, the order is 2, 0, 1.
				var bestCost = float.MaxValue;
				for (var i = 0; i < huntNodes.Count; i++) {
					if (Pathfinder.FindPath(Pos, huntNodes[i], path, isSolid, getCost)) {
						var cost = 0f;
						path.ForEach(p => cost += getCost(p));
						if (cost < bestCost) {
							huntIndex = i;
							bestCost = cost;
						}
					}
				}
				path.Clear();
				while (true) {
					var targ = huntNodes[huntIndex];
					if (Pos != targ) {
						var newTarget = true;
						while (newTarget) {
							newTarget = false;
							pathAlphaTimer = 0f;
							// Retries once per second until a path exists.
							while (!Pathfinder.FindPath(Pos, targ, path, isSolid, getCost))
								yield return 1f;
							if (path.Count > 1) {
								pathIndex = 1; // Just started, so step past the buggy current pos.
								pathAlphaTimer = 0f;
								// Waits out the pause while the arrows fade in, then moves one
								// cell per 1/20 second.
								yield return HuntPauseTime;
								while (pathIndex < path.Count) {
									yield return moveDelay;
									var nextPos = path[pathIndex];
									// A closed door is kicked down and then entered; any other
									// solid cell forces a fresh path to the same node.
									if (doorLookup.TryGetValue(nextPos, out IOpenable door) && !door.Open) {
										yield return DestroyDoor(door);
									} else if (isSolid(nextPos)) {
										newTarget = true; // Door appeared ahead. 
										break;
									}
									Pos = nextPos;
									pathIndex++;
								}
								// The path is cleared only after the node is reached.
								if (!newTarget) {
									path.Clear();
									pathIndex = 0;
								}
							}
						}
					}
					huntIndex = (huntIndex + 1) % huntNodes.Count;
					yield return null;
				}
			}
		}

		/// <summary>
		/// Only terminal sounds heard while hunting are handled; returning true marks the sound as
		/// taken. The specimen runs to the terminal, destroys it if within 2 cells, then resumes
		/// hunting.
		/// </summary>
		public bool HearSound(LevelSound sound, int volume) {
			if (!(sound.Source is Terminal term) || !Hunting)
				return false;
			Hunting = false;
			Investigating = true;
			StopAll();
			Run(Investigate());
			IEnumerator Investigate() {
				SetEmote(Chars.EmoteQuestion, Colors.Alert);
				yield return 1f;
				// Quick way to get around the player. 
				SolidFunc = isSolid;
				CostFunc = getCost;
				yield return MoveTo(term.Pos, HuntSpeed).Wait();
				if (Point2.DistanceXY(Pos, term.Pos) <= 2) {
					SetEmote(Chars.EmoteExclaim, Colors.Error);
					yield return 1f;
					ClearEmote();
					yield return Flicker(0.5f);
					term.Disable();
					yield return term.Flicker(0.5f);
					term.Destroy();
					ClearEmote();
					yield return 0.5f;
				}
				ClearEmote();
				Investigating = false;
				Hunt();
			}
			return true;
		}

		/// <summary>
		/// The +0.1 lets cells at exactly the radius count: (5,0) and (4,3) give 25 &lt; 25.1 and
		/// are seen, while (4,4) gives 32 and is not. The own cell is skipped and line of sight is
		/// required.
		/// </summary>
		public override void GetVision(List<Point2> vision) {
			vision.Clear();
			var visionRadius2 = VisionRadius * VisionRadius + 0.1f;
			var origin = (Vector2)Pos;
			for (var x = X - VisionRadius; x <= X + VisionRadius; x++) {
				for (var y = Y - VisionRadius; y <= Y + VisionRadius; y++) {
					var pos = new Point2(x, y);
					if (Pos != pos && Vector2.DistanceSquared(origin, (Vector2)pos) < visionRadius2 && LineOfSight(pos))
						vision.Add(pos);
				}
			}
		}

		public override void Die() {
			base.Die();
		}

		/// <summary>
		/// Returns false without effect during the active or recharge phase, otherwise starts 5
		/// seconds of camouflage.
		/// </summary>
		public bool Camo() {
			if (Camouflaged || CamoResetting)
				return false;
			Camouflaged = true;
			CamoTimer = CamoActiveTime;
			return true;
		}
	}
}
