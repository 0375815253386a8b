using System.Collections;
using Gaia.Engine;

namespace Terminal {
    /// <summary>
    /// RunLevel for level quar3_threeway
    /// </summary>
    public class Quar3Threeway : Level {

        /// <summary>
        /// The string is the level name the base class is built with.
        /// </summary>
        public Quar3Threeway() : base("quar3_threeway") {}

        public override IEnumerator RunLevel() {
            // add better commands
            AddQuarCommands();
            // get everyone in position
            Input.Disable();
            ForEach<Symbolled>(s => s.Enable(false));
            var player = Find<Player>();
            var terminal1 = Terminal.Find("1");
            var terminal2 = Terminal.Find("2");
            var terminal3 = Terminal.Find("3");
            var terminal4 = Terminal.Find("4");
            var doorA = Door.Find("A");
            var doorB = Door.Find("B");
            var doorC = Door.Find("C");
            var doorD = Door.Find("D");
            var doorE = WideDoor.Find("E");

            // hide some doors, whatever
            doorC.Disable();
            doorD.Disable();
            doorE.Disable();

            // cutscene
            yield return RevealAllScan();
            yield return SayDelayed("damnit");
            yield return SayDelayed("everything is so locked down");
            yield return SayDelayed("i can hack in, but my hands are gettin sweaty");
            // Input stays off until the opening dialogue is done.
            Input.Enable();

            // quest 1
            yield return player.QuestTo(6, 7, 12, 4);

            // close the door, flicker, hack
            doorB.SetOpen(false, false);
            // Each stage follows the same order: close the door behind the player, flicker the
            // terminal, hack it, then reveal the next door.
            yield return terminal2.Flicker();
            yield return terminal2.Hack();
            doorC.Enable(true);

            AutoSave();

            // quest 2
            yield return player.QuestTo(12, 7, 18, 7);

            // close the door, flicker, hack
            doorC.SetOpen(false, false);
            // Terminal 3 unlocks D, which the third quest needs.
            yield return terminal3.Flicker();
            yield return terminal3.Hack();
            doorD.Enable(true);

            // quest 3
            yield return player.QuestTo(17, 11);

            // The save sits between two quests, so a reload resumes mid-route, after D is enabled.
            AutoSave();

            yield return player.QuestTo(15, 11, 14, 16);

            // close the door, flicker, hack
            doorD.SetOpen(false, false);
            // Terminal 4 is set to flip hacking before its hack plays, unlike terminals 2 and 3.
            terminal4.FlipHacking = true;
            yield return terminal4.Flicker();
            yield return terminal4.Hack();
            doorE.Enable(true);
            // This route runs through E, so E is enabled just before it.
            yield return player.QuestTo(12, 15, 12, 13, 6, 16);

            // close the door
            doorE.SetOpen(false, false);
            yield return 1f;

            Fax();
        }
    }
}
