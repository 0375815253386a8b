using System.Collections;
using Gaia.Engine;

namespace Terminal {
    /// <summary>
    /// RunLevel for level quar2_two_cameras
    /// </summary>
    public class Quar2TwoCameras : Level {

        /// <summary>
        /// The string is the level name the base class is built with.
        /// </summary>
        public Quar2TwoCameras() : base("quar2_two_cameras") {}

        public override IEnumerator RunLevel() {
            // add better commands
            AddQuarCommands();
            // get everyone in position
            Input.Disable();
            // Shows every symbol marker, without a flicker.
            ForEach<Symbolled>(s => s.Enable(false));
            var player = Find<Player>();
            var terminal1 = Terminal.Find("1");
            var terminal2 = Terminal.Find("2");
            var doorA = Door.Find("A");
            var doorB = Door.Find("B");
            var doorC = Door.Find("C");
            var doorD = Door.Find("D");
            var doorX = TallDoor.Find("X");
            var doorY = TallDoor.Find("Y");
            var button = Find<Button>();

            // Both tall doors stay hidden until their trigger later in the level has run.
            doorX.Disable();
            doorY.Disable();

            // cutscene
            yield return RevealAllScan();
            yield return SayDelayed("security is really tight");
            yield return SayDelayed("we're close");
            yield return .5f;
            yield return SayDelayed("i can't");
            yield return SayDelayed("i cant believe i'm doing this");
            yield return SayDelayed("they're going to kill me");
            yield return 1f;
            yield return SayDelayed("sorry");
            yield return SayDelayed("lets keep going");
            // Input opens only after the dialogue finishes; this level never disables it again.
            Input.Enable();

            AutoSave();

            // quest 1
            yield return player.QuestTo(15, 3);

            // close the door, flicker, hack
            doorB.SetOpen(false, false);
            // Door B has just been shut behind the player; the flicker marks terminal 2 as the
            // thing being hacked.
            yield return terminal2.Flicker(0.5f);
            yield return terminal2.Hack();
            // X is enabled only after the hack completes, so the hack is what opens the path.
            doorX.Enable(true);
            yield return .5f;

            // Saved after each stage, so a reload restarts at the most recent puzzle.
            AutoSave();

            // quest 2
            yield return player.QuestTo(3, 11);

            // close the door, push the button, and enable the next door
            doorX.SetOpen(false, false);
            yield return 1f;
            // The button turns on only after door X has closed behind the player.
            button.SetOn(true, true);
            yield return .5f;
            // Y appears only once the button is on.
            doorY.Enable(true);
            yield return 1f;

            AutoSave();
            // The route leads through Y, so Y must already be enabled here.
            yield return player.QuestTo(3, 16, 9, 16, 21, 9);
            // Closes Y behind the player before the level ends.
            doorY.SetOpen(false, false);
            yield return 1f;

            // Ends the level only after the closing pause.
            Fax();
        }
    }
}
