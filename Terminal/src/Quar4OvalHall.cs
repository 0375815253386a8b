/*
 * Scripts the quar4_oval_hall level as one coroutine. Input starts disabled with only Ping added
 * here. After a partial scan, the player must ping "1" and then use Scan, each held by a blocking
 * WaitFor, before AddQuarCommands runs. Doors A, B, C and X begin hidden. A is enabled after the
 * scan dialogue, while B, C and X are each enabled right after a terminal hack, and each is later
 * closed with SetOpen(false, false). Three AutoSave calls split the quest chain, and Fax ends the
 * level.
 */
using System.Collections;
using Gaia.Engine;

namespace Terminal {
    /// <summary>
    /// RunLevel for level quar4_oval_hall
    /// </summary>
    public class Quar4OvalHall : Level {

        public Quar4OvalHall() : base("quar4_oval_hall") {}

        public override IEnumerator RunLevel() {
            // get everyone in position
            Input.Disable();
            Input.Add<Ping>();
            // Shows every symbol marker, without a flicker.
            ForEach<Symbolled>(s => s.Enable(false));
            var player = Find<Player>();
            var terminal1 = Terminal.Find("1");
            var terminal2 = Terminal.Find("2");
            var terminal3 = Terminal.Find("3");
            var terminal4 = Terminal.Find("4");
            var terminal5 = Terminal.Find("5");
            var doorA = Door.Find("A");
            var doorB = Door.Find("B");
            var doorC = Door.Find("C");
            var doorX = TallDoor.Find("X");

            doorA.Disable();
            doorB.Disable();
            doorC.Disable();
            doorX.Disable();

            // the ol' switcheroo
            yield return RevealScan(1,8, 4,12);
            Input.Enable();
            // Blocks until a Ping with the argument "1" is issued; input was enabled one line
            // earlier so the player can send it.
            yield return WaitFor<Ping>("1");
            yield return SayDelayed("oh sorry");
            yield return SayDelayed("im just...");
            yield return SayDelayed("i can't let this happen. i can't let them do what they did to the others...");
            yield return 1f;
            yield return SayDelayed("no");
            yield return SayDelayed("this is $specimen{X} we're talkin about");
            yield return SayDelayed("it'll be even worse");
            yield return 2f;
            yield return SayDelayed("sorry. we're almost there");
            yield return SayDelayed("can you scan?");
            // Scan is granted only at this point, and WaitFor<Scan> holds the dialogue until the
            // player runs it.
            Input.Add<Scan>();
            yield return WaitFor<Scan>();
            yield return SayDelayed("gah. it's worse than i thought");
            yield return SayDelayed("this place is SWARMING");
            // Door A uses Enable(false) like the markers above, while B, C and X are later enabled
            // with true.
            doorA.Enable(false);
            AddQuarCommands();
            AutoSave();

            // quest 1
            yield return player.QuestTo(5, 10, 18, 7);
            yield return terminal2.Flicker();
            yield return terminal2.Hack();
            doorB.Enable(true);

            // quest 2
            yield return player.QuestTo(6, 4);
            doorB.SetOpen(false, false);
            yield return terminal3.Flicker();
            yield return terminal3.Hack();
            doorC.Enable(true);

            yield return player.QuestTo(8, 5);

            AutoSave();

            // quest 3
            yield return player.QuestTo(3, 10);
            doorA.SetOpen(false, false);
            yield return player.QuestTo(18, 16);

            doorC.SetOpen(false, false);
            yield return terminal4.Flicker();
            yield return terminal4.Hack();
            
            doorX.Enable(true);
            yield return player.QuestTo(16, 15);

            AutoSave();
            
            yield return player.QuestTo(22, 10);
            doorX.SetOpen(false, false);
            yield return 1f;

            Fax();
        }
    }
}
