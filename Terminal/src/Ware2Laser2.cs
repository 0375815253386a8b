/*
 * Scripts a two-door laser level. Every Symbolled object starts switched off, laser V's symbol is
 * moved to its other side, and both wide doors are disabled. Hacking terminal 2 enables door A,
 * and hacking terminal 3 enables door B. Each door is closed once the player has gone through it,
 * with a save before each leg, then Fax ends the level.
 */
using Gaia.Engine;
using System.Collections;

namespace Terminal
{
    public class Ware2Laser2 : Level
    {
        public Ware2Laser2() : base("ware2_laser2") { }
        public override IEnumerator RunLevel()
        {
            AddQuarCommands2();
            Input.Disable();

            var player = Find<Player>();
            var term1 = Terminal.Find("1");
            var term2 = Terminal.Find("2");
            var term3 = Terminal.Find("3");
            var doorA = WideDoor.Find("A");
            var doorB = WideDoor.Find("B");
            var laserS = Laser.Find("S");
            var laserT = Laser.Find("T");
            var laserU = Laser.Find("U");
            var laserV = Laser.Find("V");

            player.WaitForCue = true;
            ForEach<Symbolled>(s => s.Enable(false));

            // Only laser V has its symbol side flipped.
            laserV.FlipSymbolSide();
            doorA.Disable();
            doorB.Disable();

            yield return RevealAllScan();

            Input.Enable();

            AutoSave();

            yield return player.QuestTo(19, 11);

            yield return term2.Flicker();
            yield return term2.Hack();

            doorA.SetEnabled(true, true);

            AutoSave();

            yield return player.QuestTo(12, 4);

            // Door A is shut before terminal 3 is used, so the way back is closed.
            doorA.SetOpen(false, false);

            yield return term3.Flicker();
            yield return term3.Hack();

            doorB.SetEnabled(true, true);

            AutoSave();

            yield return player.QuestTo(12, 18);

            doorB.SetOpen(false, false);

            yield return 1f;

            Fax();
        }
    }
}
