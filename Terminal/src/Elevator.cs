/*
 * Runs an elevator tile with two side tiles that are drawn, flickered and coloured together.
 * Disable shows them all in wall colour.
 */
using Gaia.Engine;

namespace Terminal
{
  public class Elevator : Entity
  {
    /// <summary>
    /// Its own flag, as Entity has no enabled state; only changes colour here.
    /// </summary>
    public bool Enabled { get; private set; }

    public Point2 Left { get; private set; }

    public Point2 Right { get; private set; }

    public Elevator() : base(Chars.ElevatorCenter, Colors.Elevator)
    {
      Enabled = true;
      ConnectsToWalls = true;
    }

    public void Enable()
    {
      Enabled = true;
      Color = Colors.Elevator;
    }

    public void Disable()
    {
      Enabled = false;
      Color = Colors.Wall;
    }

    public override void Start()
    {
      // A wall beside it means the elevator sits in a horizontal wall, so its sides run left and
      // right; otherwise they run up and down.
      if (Level.IsWall(Pos + Point2.Left) || Level.IsWall(Pos + Point2.Right))
      {
        Left = Pos + Point2.Left;
        Right = Pos + Point2.Right;
      }
      else
      {
        Left = Pos + Point2.Up;
        Right = Pos + Point2.Down;
      }
    }

    public override void RenderToView()
    {
      base.RenderToView();
      View.Set(Left, Chars.ElevatorSide, Color);
      View.Set(Right, Chars.ElevatorSide, Color);
    }

    public void Ping()
    {
      Level.Flicker(Pos);
      Level.Flicker(Left);
      Level.Flicker(Right);
    }

    /// <summary>
    /// Flickers all three tiles for the given time and returns that time, which a routine can yield
    /// as its wait.
    /// </summary>
    public float Flicker(float time)
    {
      Level.Flicker(Pos, time);
      Level.Flicker(Left, time);
      Level.Flicker(Right, time);
      return time;
    }

    public float Flicker()
    {
      return Flicker(0.1f);
    }
  }
}
