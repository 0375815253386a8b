/*
 * The player's actor: it walks scripted quest routes through waypoints, can be held and released
 * by Go/Stop cues, and steps away from chasers on its own. QuestTo pathfinds each waypoint
 * segment, joins them into questPath with a matching arrow glyph per tile in questChars, then
 * walks that path on a nested CoroutineRunner. Each step waits while the tile is solid or seen by
 * a guard. Update handles fleeing and then clears the go/stop flags, so each cue lasts until the
 * end of the next enabled Update. RenderQuest draws a moving run of arrows along the path that
 * remains, plus a flickering target marker.
 */
using Gaia.Engine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Terminal
{
	public class Player : Actor
	{
		public bool Fleeing { get { return beingChasedBy.Count > 0; } }
		public Point2[] Nodes { get; private set; }

		public const float
				WalkSpeed = 2f,
				DefaultRunSpeed = 3.5f,
				HuntRunSpeed = 4f;
		public float RunSpeed = DefaultRunSpeed;
		float fleeTimer;
		List<Entity> beingChasedBy = new List<Entity>();
		List<Point2> segmentPath = new List<Point2>();
		List<Point2> questPath = new List<Point2>();
		List<char> questChars = new List<char>();
		Point2 questTarget;
		int questIndex;
		public bool WaitForCue = false;
		bool toldToGo = false;
		bool toldToStop = false;
		/// <summary>
		/// Stays null when the level had no guards at Start, so every use checks for null first.
		/// </summary>
		Predicate<Point2> visibleByGuard;

		public Player() : base(Chars.Stranger, Colors.Stranger)
		{
			SortPriority = -1;

			BlocksVision = false;
			BlocksSound = false;
		}

		public override void LoadNodes(List<Point2> nodes)
		{
			Nodes = nodes.ToArray();
		}

		public override void Start()
		{
			base.Start();

			var guards = new List<Guard>(Level.FindAll<Guard>());
			if(guards.Count > 0)
			{
				// Captures the guard list found at Start, so guards added to the level later are
				// not checked.
				visibleByGuard = (p) =>
				{
					foreach(Guard guard in guards)
					{
						if(guard.CanSeePos(p))
							return true;
					}

					return false;
				};
			}
		}

		public void SetTarget(int x, int y)
		{
			questTarget = new Point2(x, y);
		}

		public void ClearQuest()
		{
			questTarget = Point2.Zero;
			questPath.Clear();
			questChars.Clear();
			questIndex = 0;
		}

		public IEnumerator HuntQuest(bool waitForCue)
		{
			WaitForCue = waitForCue;
			RunSpeed = HuntRunSpeed;
			return QuestTo(0f, Nodes);
		}

		public IEnumerator HuntQuest()
		{
			return HuntQuest(true);
		}

		public IEnumerator HuntQuest(bool waitForCue, params int[] points)
		{
			// Reads the ints as x,y pairs: (3,4,7,8) gives Nodes {(3,4),(7,8)}.
			Nodes = new Point2[points.Length / 2];
			for(int i = 0; i < points.Length; i += 2)
			{
				Nodes[i / 2] = new Point2(points[i], points[i + 1]);
			}

			return HuntQuest(waitForCue);
		}

		public IEnumerator HuntQuest(params int[] points)
		{
			Nodes = new Point2[points.Length / 2];
			for(int i = 0; i < points.Length; i += 2)
			{
				Nodes[i / 2] = new Point2(points[i], points[i + 1]);
			}

			return HuntQuest(true);
		}

		public IEnumerator QuestTo(float startPause, int x, int y)
		{
			return QuestTo(startPause, new Point2(x, y));
		}

		public IEnumerator QuestTo(float startPause, int x1, int y1, int x2, int y2)
		{
			return QuestTo(startPause, new Point2(x1, y1), new Point2(x2, y2));
		}

		public IEnumerator QuestTo(float startPause, int x1, int y1, int x2, int y2, int x3, int y3)
		{
			return QuestTo(startPause, new Point2(x1, y1), new Point2(x2, y2), new Point2(x3, y3));
		}

		public IEnumerator QuestTo(int x, int y)
		{
			return QuestTo(0f, new Point2(x, y));
		}

		public IEnumerator QuestTo(int x1, int y1, int x2, int y2)
		{
			return QuestTo(0f, new Point2(x1, y1), new Point2(x2, y2));
		}

		public IEnumerator QuestTo(int x1, int y1, int x2, int y2, int x3, int y3)
		{
			return QuestTo(0f, new Point2(x1, y1), new Point2(x2, y2), new Point2(x3, y3));
		}

		public IEnumerator QuestTo(params int[] targets)
		{
			Point2[] pointTargets = new Point2[targets.Length / 2];
			for(int i = 0; i < targets.Length; i += 2)
			{
				pointTargets[i / 2] = new Point2(targets[i], targets[i + 1]);
			}

			return QuestTo(0f, pointTargets);
		}

		public IEnumerator QuestTo(float startPause, params Point2[] targets)
		{
			// The quest ends only once Pos equals this last waypoint.
			questTarget = targets.Last();

			// Enabled openables and actors that do not connect to walls count as passable, so a
			// path may run through them; FollowQuestPath then waits until such a tile is free.
			Predicate<Entity> solidPred = (e) =>
			{
				if(e is IOpenable && (e as IOpenable).Enabled)
					return false;

				if(e is Actor && !e.ConnectsToWalls)
					return false;

				return true;
			};

			SolidFunc isSolid = (p) => Level.IsSolidConditional(p, solidPred);

			CostFunc getCost = (p) =>
			{
				return 0f;
			};

			// Seconds per unit of Distance45, so a diagonal step waits longer than a straight one.
			float delay = 0.2857143f;

			CoroutineRunner moveRunner = new CoroutineRunner();

			IEnumerator WaitUntilToldToGo()
			{
				while(!toldToGo)
				{
					yield return null;
				}
			}

			IEnumerator FollowQuestPath()
			{
				for(int i = 0; i < questPath.Count; i++)
				{
					questIndex = i;

					while(Level.IsSolidUnsafe(questPath[i]))
					{
						yield return null;
					}

					// The pause comes before the move, so the tile is checked again afterwards,
					// because it may have become blocked or come into a guard's view.
					yield return delay * Point2.Distance45(Pos, questPath[i]);

					while(Level.IsSolidUnsafe(questPath[i]) || visibleByGuard != null && visibleByGuard(questPath[i]))
					{
						yield return null;
					}

					Pos = questPath[i];
				}
			}

			IEnumerator MoveToTargets()
			{
				while(Pos != questTarget)
				{
					Point2 start = Pos;
					questPath.Clear();
					for(int i = 0; i < targets.Length; i++)
					{
						// If any segment has fewer than two points, the whole route is dropped,
						// the coroutine waits one second, and planning restarts from the current
						// Pos; i = -1 becomes 0 after the loop increment.
						Pathfinder.FindPath(start, targets[i], segmentPath, isSolid, getCost);
						if(segmentPath.Count < 2)
						{
							questPath.Clear();
							yield return 1f;
							start = Pos;
							i = -1;
							continue;
						}

						// The first point is the segment's start, which is already the previous
						// segment's end or the current Pos.
						segmentPath.RemoveAt(0);
						questPath.AddRange(segmentPath);
						start = segmentPath.Last();
					}

					questChars.Clear();
					// questChars[i] points from tile i toward tile i+1, and the last tile gets the
					// target glyph, so both lists have the same length.
					for(int i = 0; i < questPath.Count - 1; i++)
					{
						questChars.Add(Chars.Arrow(questPath[i + 1] - questPath[i]));
					}
					questChars.Add(Chars.Target);

					// startPause is captured and counted down to zero, so replanning later does
					// not pause again.
					while(startPause > 0f)
					{
						startPause -= Time.Delta;
						yield return null;
					}

					if(WaitForCue)
						yield return WaitUntilToldToGo();

					moveRunner.Run(FollowQuestPath());
					// While a Stop cue suspends this coroutine, moveRunner is not updated, so
					// walking stops mid-path until Go.
					while(moveRunner.Update(Time.Delta))
					{
						if(WaitForCue && toldToStop)
							yield return WaitUntilToldToGo();
						else
							yield return null;
					}

					// If Pos is still not questTarget after the path runs out, the outer loop
					// plans a new route.
					yield return null;
				}

				ClearQuest();
			}

			// Cancels any running quest or move first, so only one route drives the player.
			StopAll();
			return Run(MoveToTargets()).Wait();
		}

		public IEnumerator WalkTo(int x, int y)
		{
			return MoveTo(x, y, WalkSpeed, true, visibleByGuard).Wait();
		}

		public IEnumerator RunTo(int x, int y)
		{
			return MoveTo(x, y, DefaultRunSpeed, true, visibleByGuard).Wait();
		}

		public override void FleeFrom(Entity chaser)
		{
			// Only the first chaser stops current activity; later chasers are just added.
			if(beingChasedBy.Count == 0)
				StopAll();

			beingChasedBy.Add(chaser);
		}

		public override void Die()
		{
			base.Die();
			Level.Disconnect();
		}

		public void Go()
		{
			Level.Flicker(Pos);
			toldToGo = true;
		}

		public void Stop()
		{
			Level.Flicker(Pos);
			toldToStop = true;
		}

		public override void Update()
		{
			if(!Enabled)
				return;

			base.Update();

			if(Fleeing)
			{
				const float stepDuration = 0.2857143f;

				fleeTimer -= Time.Delta;
				// The loop can take several steps in one frame when Delta is large. Each pass
				// picks, from the 3x3 block around the player, the cell whose nearest chaser is
				// farthest away, but only if that distance is over 1.5. Ties keep the first cell
				// found.
				while(fleeTimer <= 0f)
				{
					Point2 dest = Pos;
					float maxDistToSeeker = 1.5f;

					Point2 check;
					for(check.X = X - 1; check.X <= X + 1; check.X++)
						for(check.Y = Y - 1; check.Y <= Y + 1; check.Y++)
							if(Pos == check || !Level.IsSolid(check))
							{
								float minDistToSeeker = Single.MaxValue;
								foreach(Entity seeker in beingChasedBy)
									minDistToSeeker = Math.Min(minDistToSeeker, Point2.DistanceXY(check, seeker.Pos));

								if(minDistToSeeker > maxDistToSeeker)
								{
									maxDistToSeeker = minDistToSeeker;
									dest = check;
								}
							}

					if(Pos != dest)
					{
						// A diagonal step adds more time than a straight one.
						fleeTimer += stepDuration * Point2.Distance45(dest, Pos);
						Pos = dest;
					}
					else
						fleeTimer += stepDuration;
				}
			}

			// These flags are cleared on every enabled frame, which makes Go and Stop one-frame
			// pulses.
			toldToGo = false;
			toldToStop = false;
		}

		public void RenderQuest()
		{
			if(!Level.LockedDown && questPath.Count > 0)
			{
				const float runLength = 4f;
				// t moves ten path tiles per second and wraps around the path length.
				float t = (Time.Total * 10f) % questPath.Count;

				for(int i = 0; i < 5; i++)
				{
					// The colour goes from dark at i = 0 to fully light at i = 4.
					Color4 col = Color4.Lerp(Colors.QuestArrowDark, Colors.QuestArrowLight, i / runLength);
					int drawIndex = (i + (int)t) % questPath.Count;
					// Tiles already passed, before questIndex, and tiles that already show a glyph
					// are skipped.
					if(drawIndex >= questIndex)
					{
						Point2 pos = questPath[drawIndex];
						if(View.Tiles[pos.X, pos.Y].Glyph == null)
							View.Set(pos, questChars[drawIndex], col);
					}
				}
			}

			// Point2.Zero means there is no target, so a target at (0,0) is never drawn.
			if(questTarget != Point2.Zero && Time.Flicker(0.4f, 0.1f))
				View.Set(questTarget, Chars.Target, Colors.Target);
		}

		public override void RenderToView()
		{
			if(!Enabled)
				return;

			base.RenderToView();

			RenderEmote();
		}
	}
}
