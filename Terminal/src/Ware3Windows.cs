/*
 * Scripts a level where terminal 2 and door A start disabled. Hacking terminal 1 enables terminal
 * 2, and hacking terminal 2 enables and opens door A. The player then walks the last leg without
 * waiting for a cue, and the door is closed behind them before Fax.
 */
using Gaia.Engine;
using System.Collections;

namespace Terminal
{
    public class Ware3Windows : Level
    {
        public Ware3Windows() : base("ware3_windows") { }

        public override IEnumerator RunLevel()
        {
            AddQuarCommands2();
            Input.Disable();

            var player = Find<Player>();
            var term1 = Terminal.Find("1");
            var term2 = Terminal.Find("2");
            var doorA = TallDoor.Find("A");

            player.WaitForCue = true;
            ForEach<Symbolled>(s => s.Enable(false));

            doorA.Disable();
            // Terminal 2 stays off until terminal 1 has been hacked.
            term2.Disable();

            yield return RevealAllScan();

            yield return SayDelayed("oh wow, SOMEONE is on the alert");

            yield return SayDelayed("i guess word spread about what happens when you're caught slacking off");

            yield return SayDelayed("...$hunter{Hunter} is merciless");

            Input.Enable();

            AutoSave();

            yield return player.QuestTo(20, 14, 20, 9);

            yield return term1.Hack();
            term2.Enable(true);

            yield return player.QuestTo(7, 9);

            yield return term2.Hack();

            doorA.Enable(true);
            // The door is opened here rather than by the player, and the cue is dropped so the
            // last walk needs no GO.
            doorA.SetOpen(true, true);
            player.WaitForCue = false;

            yield return player.QuestTo(3, 10);

            // Closed with the flicker flag set, unlike the laser levels' closing doors.
            doorA.SetOpen(false, true);

            yield return 0.75f;

            Fax();
        }
    }
}
