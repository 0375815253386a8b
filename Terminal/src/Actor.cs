/*
 * Gives an actor grid movement, facing, coroutine behaviours and a vision cone. Moves either take
 * one step with StepTowards or run as a MoveTo routine that keeps replanning with the Pathfinder,
 * using SolidFunc and CostFunc, which are filled in on first use. Routines run on a private runner
 * that only advances while the actor is enabled. Vision is a cone of tiles in front of
 * VisionStart, filtered by LineOfSight and cached until the origin or facing changes. It can be
 * sorted by distance and drawn partially for a growing effect.
 */
using Gaia.Engine;
using System;
using System.Collections;
using System.Collections.Generic;
using static Gaia.Engine.Calc;

namespace Terminal
{
  /// <summary>
  /// Base for anything that walks, turns and sees. Starts enabled, without a flicker; while it is
  /// disabled its coroutines don't tick.
  /// </summary>
  public class Actor : Symbolled
  {
    /// <summary>
    /// Decides which tiles pathing treats as blocked; if left null, the first path call sets it to
    /// Level.IsSolidUnsafe.
    /// </summary>
    public SolidFunc SolidFunc;

    /// <summary>
    /// Extra per-tile cost passed to the pathfinder; if left null, it becomes zero everywhere on
    /// first use.
    /// </summary>
    public CostFunc CostFunc;

    public bool Alive = true;

    public bool CanSeeSides = true;

    Point2 facing = Point2.Down;
    CoroutineRunner routines = new CoroutineRunner();

    /// <summary>
    /// Shared scratch route: every StepTowards call and each pass of a MoveTo routine refills it,
    /// so simultaneous movement calls overwrite each other's path.
    /// </summary>
    protected List<Point2> path = new List<Point2>();

    public int RoutineCount => routines.Count;

    public Point2 FrontPos => Pos + Facing;

    /// <summary>
    /// Origin and facing the vision list was last built for; GetVision skips rebuilding while both
    /// still match.
    /// </summary>
    Point2 visionPos;

    Point2 visionFacing;

    /// <summary>
    /// Buffer returned by GetVision(); callers get this same instance every time.
    /// </summary>
    List<Point2> vision = new List<Point2>();

    public Actor(char chr, Color4 color) : base(chr, color)
    {
      Enable(false);
      BlocksSound = false;
      BlocksVision = false;
    }

    /// <summary>
    /// A disabled actor never blocks a tile, whatever the base reports.
    /// </summary>
    public override bool IsSolid(int x, int y)
    {
      return Enabled && base.IsSolid(x, y);
    }

    public virtual Point2 VisionStart => Pos;

    /// <summary>
    /// Resets every level actor's cached vision origin to zero; GetVision rebuilds whenever its
    /// current origin differs from that cache.
    /// </summary>
    public static void InvalidateVision()
    {
      Game.Level.ForEach<Actor>(a => a.visionPos = Point2.Zero);
    }

    public char Emote { get; private set; }

    public Color4 EmoteColor { get; private set; }

    public Point2 Facing
    {
      set
      {
        // Zero and unchanged values are ignored. A diagonal is cut to one axis at random, so
        // (1,-1) becomes (0,-1) or (1,0).
        if (facing != value && value != Point2.Zero)
        {
          if (value.X != 0 && value.Y != 0)
            if (Rand.Bool())
              value.X = 0;
            else
              value.Y = 0;
          facing = value;
        }
      }
      get => facing;
    }

    public virtual bool CanBeSeen => true;

    public override void Update()
    {
      if (Enabled)
        routines.Update(Time.Delta);
    }

    public void StopAll()
    {
      routines.StopAll();
    }

    public CoroutineHandle Run(IEnumerator routine)
    {
      return routines.Run(routine);
    }

    public virtual void FleeFrom(Entity chaser) { }

    /// <summary>
    /// Besides clearing Alive, disabling makes IsSolid report false and stops Update from ticking
    /// its routines.
    /// </summary>
    public virtual void Die()
    {
      Alive = false;
      Disable();
    }

    void InitPathFuncs()
    {
      if (SolidFunc == null)
        SolidFunc = Level.IsSolidUnsafe;
      if (CostFunc == null)
        CostFunc = p => 0;
    }

    /// <summary>
    /// Takes one tile along a freshly planned path and returns that step's duration as distance
    /// over speed; a step of distance 1 at speed 4 returns 0.25. Returns 0 when no step is taken.
    /// </summary>
    public float StepTowards(Point2 goal, float speed, bool getClosest)
    {
      InitPathFuncs();

      // With getClosest, a failed search still goes on, using whatever route FindPath left in
      // path.
      if (!Pathfinder.FindPath(Pos, goal, path, SolidFunc, CostFunc) && !getClosest)
        return 0;
      // path[1] is the next tile, so fewer than two entries means there is nothing to walk; a next
      // tile that SolidFunc reports blocked is refused too.
      if (path.Count < 2 || SolidFunc(path[1]))
        return 0;

      // Facing is turned toward the final goal, not toward the next tile.
      Facing = FacingForPos(goal);
      float dist = Point2.Distance45(Pos, path[1]);
      Pos = path[1];
      return (1 / speed) * dist;
    }

    /// <summary>
    /// Same single step as the timed overload, but it only reports whether the actor moved.
    /// </summary>
    public bool StepTowards(Point2 goal, bool getClosest = false)
    { 
      InitPathFuncs();

      if (!Pathfinder.FindPath(Pos, goal, path, SolidFunc, CostFunc) && !getClosest)
        return false;
      if (path.Count < 2 || SolidFunc(path[1]))
        return false;

      Facing = FacingForPos(goal);
      Pos = path[1];
      return true;
    }

    public CoroutineHandle MoveTo(Point2 goal, float speed, bool getClosest = false)
    {
      return MoveTo(goal, speed, getClosest, null);
    }

    /// <summary>
    /// If the goal is solid and all four neighbours are solid too, the goal is left unchanged.
    /// </summary>
    public CoroutineHandle MoveTo(Point2 goal, float speed, bool getClosest, Predicate<Point2> dontStep)
    {
      InitPathFuncs();

      if (SolidFunc(goal))
      { 
        // if the goal itself is solid, aim for an adjacent point that's unblocked
        if (!SolidFunc(goal + Point2.Right))
          goal = goal + Point2.Right;
        else if (!SolidFunc(goal + Point2.Left))
          goal = goal + Point2.Left;
        else if (!SolidFunc(goal + Point2.Down))
          goal = goal + Point2.Down;
        else if (!SolidFunc(goal + Point2.Up))
          goal = goal + Point2.Up;
      }

      return Run(Behavior(speed, this, goal, getClosest, dontStep));

      // Each outer pass replans from where the actor now stands, so a route that becomes blocked
      // part way is recomputed rather than dropped.
      IEnumerator Behavior(float speed, Actor actor, Point2 goal, bool getClosest, Predicate<Point2> dontStep)
      {
        float delay = 1 / speed;

        while (actor.Pos != goal)
        {
          if (!Pathfinder.FindPath(actor.Pos, goal, actor.path, actor.SolidFunc, actor.CostFunc) && !getClosest)
          {
            yield break;
          }

          // Nothing to walk: wait one frame and end the routine.
          if (actor.path.Count < 2)
          {
            yield return null;
            yield break;
          }

          // Walks from index 1; a tile that has become solid breaks out of the walk so the route
          // is replanned.
          for (int i = 1; i < actor.path.Count; i++)
          {
            if (actor.SolidFunc(actor.path[i]))
              break;
            // The wait comes before the move and is scaled by the step's Distance45, so a step of
            // length 2 at speed 4 waits 0.5.
            if (actor.Pos != actor.path[i])
              yield return delay * Point2.Distance45(actor.Pos, actor.path[i]);
            else
              yield return delay;
            // dontStep is tested after the wait. A vetoed tile costs one more frame, then the
            // route is replanned from the current tile.
            if (dontStep != null && dontStep(actor.path[i]))
            {
              yield return null;
              break;
            }
            actor.Facing = actor.FacingForPos(actor.path[i]);
            actor.Pos = actor.path[i];
          }
        }
      }
    }

    public CoroutineHandle MoveTo(int x, int y, float speed, bool getClosest = false)
    {
      return MoveTo(new Point2(x, y), speed, getClosest);
    }

    public CoroutineHandle MoveTo(int x, int y, float speed, bool getClosest, Predicate<Point2> dontStep)
    {
      return MoveTo(new Point2(x, y), speed, getClosest, dontStep);
    }

    public CoroutineHandle TurnToFace(Point2 face, float delay = 0.25f)
    { 
      // Already facing that way returns a default handle and starts nothing.
      if (Facing == face)
        return default;
      return Run(Behavior(this, face, delay));

      IEnumerator Behavior(Actor actor, Point2 face, float delay)
      { 
        // Turns by RightPerp when the target is opposite or to the right, otherwise by LeftPerp.
        // Facing Down with face Up takes two RightPerp quarter turns, 0.5 at the default delay.
        bool right = actor.Facing == -face || face == actor.Facing.RightPerp;
        while (actor.Facing != face)
        {
          yield return delay;
          actor.Facing = right ? actor.Facing.RightPerp : actor.Facing.LeftPerp;
        }
      }
    }

    /// <summary>
    /// Picks the larger axis of the offset: from (0,0) toward (3,-1) it gives (1,0). Standing on
    /// the position keeps the current facing.
    /// </summary>
    protected Point2 FacingForPos(Point2 pos)
    { 
      if (Pos == pos)
        return Facing;
      Point2 delta = pos - Pos;
      int absX = Math.Abs(delta.X);
      int absY = Math.Abs(delta.Y);
      Point2 h = new Point2(Sign(delta.X), 0);
      Point2 v = new Point2(0, Sign(delta.Y));
      
      if (absX > absY)
        return h;
      if (absY > absX)
        return v;

      // on an exact diagonal we're taking a random choice of horizontal or vertical
      return Rand.Bool() ? h : v;
    }

    public CoroutineHandle TurnToFacePos(Point2 pos, float delay = 0.25f)
    {
      return TurnToFace(FacingForPos(pos), delay);
    }

    public virtual void GetVision(List<Point2> vision)
    {
      Point2 origin = VisionStart;

      // Rebuilt only on a change of origin or facing; otherwise the passed list is left untouched,
      // so callers must keep passing the same list.
      if (origin != visionPos || Facing != visionFacing)
      {
        vision.Clear();
        visionPos = origin;
        visionFacing = Facing;
        // The actor's own tile is always included, even when VisionStart lies elsewhere.
        vision.Add(Pos);

        if (CanSeeSides)
        {
          if (!Level.BlocksVision(origin + Facing.LeftPerp))
            vision.Add(origin + Facing.LeftPerp);
          if (!Level.BlocksVision(origin + Facing.RightPerp))
            vision.Add(origin + Facing.RightPerp);
        }

        // A tile counts if it is within Distance45 6 of the origin, within maxAngle of the facing,
        // and passes LineOfSight.
        int size = 6;
        float maxAngle = 0.8028514f;
        Vector2 faceV = Facing;

        var p = new Point2();

        // Scan box is centred on Pos, not origin; the distance test uses origin.
        for (p.X = X - size; p.X <= X + size; p.X++)
          for (p.Y = Y - size; p.Y <= Y + size; p.Y++)
            if (Point2.Distance45(origin, p) <= size && Pos != p && 
              Vector2.AngleBetween(faceV, p - origin) <= maxAngle && LineOfSight(p))
              vision.Add(p);
      }
    }

    public List<Point2> GetVision()
    {
      GetVision(vision);
      return vision;
    }

    /// <summary>
    /// Created once; it reads Pos when called, so it stays correct as the actor moves.
    /// </summary>
    Comparison<Point2> distSorter;

    /// <summary>
    /// Sorts the cached list in place, so later GetVision calls also return it in this order.
    /// </summary>
    public List<Point2> GetVisionSortedByDist()
    {
      if (distSorter == null)
        distSorter = (a, b) =>
        {
          float distA = Point2.Distance45(Pos, a);
          float distB = Point2.Distance45(Pos, b);
          return distA.CompareTo(distB);
        };
      var vis = GetVision();
      vis.Sort(distSorter);
      return vis;
    }

    /// <summary>
    /// Steps a ray one cell at a time, with per-axis remainders fed by the normalized direction.
    /// Toward (2,1) from (0,0) it steps X to (1,0), then X to (2,0) and Y to (2,1) in one pass.
    /// (1,0) must be clear, but (2,0) does not matter because the target was reached first.
    /// </summary>
    protected bool LineOfSight(Point2 targ)
    {
      Point2 origin = VisionStart;
      if (origin == targ)
        return true;

      var dir = Vector2.Normalize(targ - origin);
      int sx = SignInt(dir.X);
      int sy = SignInt(dir.Y);
      dir = Vector2.Abs(dir);
      Vector2 rem = Vector2.Zero;

      var scan = origin;
      while (true)
      {
        bool steppedX = false;
        bool steppedY = false;
        bool cantSeeX = false;
        bool cantSeeY = false;

        rem.X += dir.X;
        if (rem.X >= 1)
        {
          steppedX = true;
          rem.X--;
          scan.X += sx;
          // The target returns true before its own blocking is tested, so a wall tile itself can
          // be seen.
          if (scan == targ)
            return true;
          cantSeeX = Level.BlocksVision(scan);
        }

        rem.Y += dir.Y;
        if (rem.Y >= 1)
        {
          steppedY = true;
          rem.Y--;
          scan.Y += sy;
          if (scan == targ)
            return true;
          cantSeeY = Level.BlocksVision(scan);
        }

        // When both axes advance in one pass, a block in either intermediate cell stops the ray;
        // otherwise only the cell just entered counts.
        if (steppedX)
        {
          if (steppedY)
          {
            if (cantSeeX || cantSeeY)
              break;
          }
          else
          {
            if (cantSeeX)
              break;
          }
        }
        else
        {
          if (steppedY)
          {
            if (cantSeeY)
              break;
          }
        }
      }

      return false;
    }

    public void RenderVision(Color4 col, float percent = 1f, bool sort = false, bool overwriteColor = false)
    {
      List<Point2> vis = sort ? GetVisionSortedByDist() : GetVision();

      // The count is truncated: 10 tiles at 0.45 draw 4. With sort, the nearest tiles come first,
      // so raising percent grows the cone outward.
      int count = (int)(vis.Count * percent);

      Color4 wallColor = Colors.Wall;

      for (int i = 0; i < count; i++)
      {
        Point2 p = vis[i];

        // An empty tile gets the vision glyph. A tile already marked by another cone becomes
        // Vision2, with its colour replaced only if overwriteColor is set. Quest or wall-coloured
        // tiles only take the colour.
        if (View.Tiles[p.X, p.Y].Glyph == null)
          View.Set(p, Chars.Vision, col);
        else if (View.Tiles[p.X, p.Y].Glyph.Char == Chars.Vision)
        {
          View.SetChar(p, Chars.Vision2);
          if (overwriteColor)
            View.SetColor(p, col);
        }
        else if (View.Tiles[p.X, p.Y].Glyph.Char == Chars.Quest || View.Tiles[p.X, p.Y].Color == wallColor)
          View.SetColor(p, col);
      }
    }

    public void SetEmote(char chr, Color4 col)
    {
      Emote = chr;
      EmoteColor = col;
    }

    public void ClearEmote()
    {
      // '\0' is the value RenderEmote treats as no emote.
      Emote = '\0';
    }

    public void RenderEmote()
    {
      // Drawn only during the on phases of Time.Flicker(0.25f), so the emote blinks over the
      // actor.
      if (Emote > '\0' && Time.Flicker(0.25f))
        View.Set(Pos, Emote, EmoteColor);
    }

    public virtual void Shot() { }
  }
}
