/*
 * Runs a fixed camera actor that looks from the tile in front of it and cycles its facing through
 * a direction list on each Turn. A single behaviour routine polls vision every frame until the
 * player, or the specimen if there is no player, is seen. It then flashes for two seconds and
 * escalates. Turn resets visionPercent, and Update grows it back so the cone redraws outward.
 */
using Gaia.Engine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Terminal
{
	public class Camera : Actor
  {
    public bool ShowVision = true;

    /// <summary>
    /// Fraction of the sorted cone drawn; Update raises it by 4 per second, so a full redraw takes
    /// 0.25 after Turn.
    /// </summary>
    float visionPercent = 1;

    float alertTimer;

    int dirIndex;

    List<Point2> dirs = new List<Point2>();

    Color4 visionColor = Colors.CameraVision;

    public Camera() : base(Chars.Camera, Colors.Camera)
    {
      ConnectsToWalls = true;

      CanSeeSides = false;

      BlocksSound = true;
      BlocksVision = true;
    }

    /// <summary>
    /// Throws when no camera on the level has that symbol.
    /// </summary>
    public static Camera Find(string symbol)
    {
      var camera = Game.Level.Find<Camera>(t => t.Symbol == symbol);
      if (camera == null)
        throw new Exception("Camera not found: " + symbol);
      return camera;
    }

    public override void LoadJson(JsonObject json)
    {
      Point2 GetDir(string p, string missing = "right")
      {
        // An unrecognized string gives Zero, which the Facing setter ignores.
        switch (json.Get<string>(p, missing))
        {
          case "right": return Point2.Right;
          case "left": return Point2.Left;
          case "down": return Point2.Down;
          case "up": return Point2.Up;
        }
        return Point2.Zero;
      }

      base.LoadJson(json);

      // Two directions are always read, defaulting to right when missing; a missing third or
      // fourth is none.
      dirs.Add(GetDir("dir1"));
      dirs.Add(GetDir("dir2"));
      var dir3 = GetDir("dir3", "none");
      var dir4 = GetDir("dir4", "none");
      if (dir4 != Point2.Zero)
      {
        dirs.Add(dir3);
        dirs.Add(dir4);
      }
      else if (dir3 != Point2.Zero)
      {
        dirs.Add(dir3);
        // With only a third direction, the second is repeated so the sweep returns: right, left,
        // up becomes right, left, up, left.
        dirs.Add(dirs[dirs.Count - 2]);
      }

      Facing = dirs[0];
    }

    public override void Start()
    {
      Run(Behavior());
    }

    /// <summary>
    /// Vision is checked once per frame; the target must report CanBeSeen and stand on a seen tile.
    /// </summary>
    public IEnumerator Behavior()
    {
      Actor targ = Level.Player;
      if (targ == null)
        targ = Level.Specimen;

      while (true)
      {
        var vision = GetVision();

        if (targ.CanBeSeen && vision.Contains(targ.Pos))
        {
          targ.StopAll();
          Level.LockDown();
          Enable(true);
          Log.Add(Chars.ErrorPrefix, "WARNING: camera detected intruder", Colors.Camera);

          break;
        }

        yield return null;
      }

      // Alert phase: for two seconds of accumulated Time.Delta, camera and cone colours swap on
      // each 0.08 flicker.
      for (float t = 0; t < 2; t += Time.Delta)
      {
        alertTimer -= Time.Delta;
        if (Time.Flicker(0.08f))
        {
          Color = Colors.Camera;
          visionColor = Colors.CameraVision;
        }
        else
        {
          Color = Colors.CameraVision;
          visionColor = Colors.Camera;
        }
        yield return null;
      }


      Color = Colors.Camera;
      visionColor = Colors.CameraVision;
      bool found = false;

      // Escalation goes to a hunter if present, otherwise to every guard. With neither, the target
      // dies, and a dead specimen also disconnects the level.
      var hunter = Level.Find<Hunter>();
      if (hunter != null && targ != null)
      {
        hunter.Caught();
        found = true;
      }

      if (!found)
        foreach (var g in Level.FindAll<Guard>())
        {
          g.StartChasing(targ);
          found = true;
        }

      if (!found)
      {
        targ.Die();
        if (targ is Specimen)
          Level.Disconnect();
      }
    }

    public override void Update()
    {
      base.Update();

      if (visionPercent < 1)
        visionPercent = Calc.Approach(visionPercent, 1, 4 * Time.Delta);
    }

    /// <summary>
    /// Vision is measured from the tile in front, since the camera itself blocks vision.
    /// </summary>
    public override Point2 VisionStart => Pos + Facing;

    public override void RenderToView()
    {
      base.RenderToView();

      if (ShowVision)
        RenderVision(visionColor, visionPercent, true, true);
    }

    public bool Turn()
    {
      // Cycles dirIndex with wraparound: with 4 directions, index 3 goes to 0. Always returns
      // true.
      Flicker();
      visionPercent = 0;
      dirIndex = (dirIndex + 1) % dirs.Count;
      Facing = dirs[dirIndex];
      return true;
    }
  }
}
