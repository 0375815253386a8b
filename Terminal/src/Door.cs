/*
 * Runs a door or vent that is solid only on its own tile while closed. SetOpen changes the glyph
 * by orientation and open state. Closing is refused while something else solid occupies the tile.
 * WaitUntilOpen and WaitUntilClosed poll once per frame, for use inside coroutines.
 */
using Gaia.Engine;
using System.Collections;

namespace Terminal
{
  public class Door : Symbolled, IOpenable
  {
    public bool Open { get; private set; }

    public bool Closed => !Open;

    public bool Vent { get; private set; }

    public Point2 Center => Pos;

    public Door()
    {
      ConnectsToWalls = true;
    }

    public void Destroy()
    {
      // Disables the door and forces it open without a flicker, so it no longer blocks, then
      // scatters junk at its tile.
      SetEnabled(false, false);
      SetOpen(true, false);
      Level.SpawnJunk(new Point2(X, Y), 4);
    }

    public bool Overlaps(int x, int y)
    {
      return X == x && Y == y;
    }

    public override bool IsSolid(int x, int y)
    {
      return !Open && Overlaps(x, y);
    }

    public static Door Find(string symbol)
    {
      var door = Game.Level.Find<Door>(d => d.Symbol == symbol);
      if (door == null)
        throw new System.Exception("Door not found: " + symbol);
      return door;
    }

    public override void Added()
    {
      base.Added();
      Color = Colors.Door;
      SetOpen(false, false);
    }

    public override void LoadJson(JsonObject json)
    {
      base.LoadJson(json);
      Vent = json.Get<string>("vent") == "true";
      bool open = json.Get<string>("open") == "true";
      SetOpen(open, false);
    }

    public bool SetOpen(bool value, bool flicker)
    {
      // The door is open and so not solid itself, so any solidity here comes from something else
      // in the doorway; closing is refused and false returned.
      if (Open && !value && Level.IsSolid(X, Y))
        return false;
      Open = value;
      if (value)
        Char = '\0';
      else if (Vent)
      {
        Char = Horiz ? Chars.VentX : Chars.VentY;
        Color = Colors.Vent;
      }
      else
        Char = Horiz ? Chars.DoorX : Chars.DoorY;
      if (flicker)
      {
        // Both the door tile and its symbol tile flicker.
        Level.Flicker(Pos);
        Level.Flicker(SymbolPos);
      }
      return true;
    }

    public bool SetOpen(bool value)
    { 
      return SetOpen(value, true);
    }

    public IEnumerator WaitUntilOpen() 
    { 
      while (!Open)
        yield return null;
    }

    public IEnumerator WaitUntilClosed()
    {
      while (Open)
        yield return null;
    }

    public override void Update()
    {
      
    }

    public override void RenderToView()
    {
      // A disabled door is drawn in wall colour, a vent in its own.
      Color = Enabled ? (Vent ? Colors.Vent : Colors.Door) : Colors.Wall;
      base.RenderToView();
    }
  }
}
