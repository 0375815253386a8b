/*
 * Scripts a two-guard level. Terminal 1 is set with FlipHacking, and terminal 2 and door A start
 * disabled. Hacking terminal 1 enables terminal 2, and hacking terminal 2 enables and opens door
 * A. One leg runs without a cue, then the cue is restored for the final route, and the door is
 * closed at the end.
 */
using Gaia.Engine;
using System.Collections;

namespace Terminal
{
    public class Ware7TwoGuards : Level
    {
        public Ware7TwoGuards() : base("ware7_two_guards") { }

        public override IEnumerator RunLevel()
        {
            AddWareCommands();
            Input.Disable();

            var player = Find<Player>();
            var term1 = Terminal.Find("1");
            var term2 = Terminal.Find("2");
            var doorA = WideDoor.Find("A");

            player.WaitForCue = true;
            ForEach<Symbolled>(s => s.Enable(false));

            // Only terminal 1 in this level has FlipHacking set.
            term1.FlipHacking = true;
            term2.Disable();
            doorA.Disable();

            yield return RevealAllScan();

            Input.Enable();

            yield return player.QuestTo(5, 16);

            yield return term1.Hack();
            term2.Enable(true);

            yield return player.QuestTo(11, 12);
            yield return player.QuestTo(9, 8);

            yield return term2.Hack();
            // Enabled without a flicker and then opened with one.
            doorA.Enable(false);
            doorA.SetOpen(true, true);
            // The return to (11, 12) needs no cue. The cue is turned back on before the final
            // walk.
            player.WaitForCue = false;

            yield return player.QuestTo(11, 12);

            player.WaitForCue = true;

            yield return player.QuestTo(17, 18);

            doorA.SetOpen(false, false);

            yield return 0.75f;

            Fax();
        }
    }
}
