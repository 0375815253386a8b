/*
 * Holds an on/off switch state that swaps the entity's glyph and colour, optionally flickering its
 * tile.
 */
using Gaia.Engine;

namespace Terminal
{
  public class Button : Entity
  {
    public bool On { get; private set; }

    public string Num { get; private set; }

    public Button() : base(Chars.ButtonOff, Colors.ButtonOff)
    {
      ConnectsToWalls = true;
    }

    public override void LoadJson(JsonObject json)
    {
      // Any value other than exactly "true", including a missing key, loads as off.
      bool on = json.Get<string>("on") == "true";
      SetOn(on, false);
      Num = json.Get<string>("num");
    }

    public void SetOn(bool value, bool animate)
    {
      On = value;
      Char = On ? Chars.ButtonOn : Chars.ButtonOff;
      Color = On ? Colors.ButtonOn : Colors.ButtonOff;
      if (animate)
        Level.Flicker(Pos);
    }
  }
}
