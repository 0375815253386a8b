/*
 * Scripts the quar1_camera level as one coroutine. It adds the commands, hides door X and plays a
 * scan-and-dialogue intro that points out security camera Q. It then grants Turn and hands control
 * to the player. Progress is gated by two player.QuestTo calls, each preceded by AutoSave. Between
 * them door D closes, the button turns on, door X appears and the guard wakes. Input stays
 * disabled through the intro and is enabled only once Turn has been added, and Fax ends the level.
 */
using System.Collections;
using Gaia.Engine;

namespace Terminal {
    /// <summary>
    /// RunLevel for level quar1_camera
    /// </summary>
    public class Quar1Camera : Level {

        public Quar1Camera() : base("quar1_camera") {}

        public override IEnumerator RunLevel() {
            // add better commands
            AddBrigCommands();
            // get everyone in position
            Input.Disable();
            // Shows every symbol marker, without a flicker, before the reveal scans below.
            ForEach<Symbolled>(s => s.Enable(false));
            var player = Find<Player>();
            var terminal1 = Terminal.Find("1");
            var doorA = Door.Find("A");
            var doorB = Door.Find("B");
            var doorC = Door.Find("C");
            var doorD = Door.Find("D");
            var doorX = WideDoor.Find("X");
            var camQ = Camera.Find("Q");
            var button = Find<Button>();

            doorX.Disable();

            // cutscene

            yield return RevealScan(5,7,9,10);
            yield return SayDelayed("we made it");
            yield return SayDelayed("i dunno where they're keeping $specimen{X}, though");
            yield return SayDelayed("we'll have to look around");
            yield return 1f;

            // cctv
            yield return RevealAllScan();
            yield return 1f;
            yield return SayDelayed("wow");
            yield return SayDelayed("glad i double-checked the scan!");
            yield return SayDelayed("you see that there?");
            yield return 1f;
            // Focus moves to the camera's position before it flickers, so the flicker plays where
            // the view already is.
            yield return Focus(camQ.Pos);
            yield return camQ.Flicker(1f);
            yield return SayDelayed($"it's a security $camera{{{Chars.Camera} camera}}");
            yield return SayDelayed("if it spots me, it'll alert everyone from here to alpha centauri");
            yield return SayDelayed("see if you can $command{«TURN»} it so i can squeeze by");
            // Turn is added while input is still disabled, so it is already available when the
            // player first gets control.
            Input.Add<Turn>();
            Input.Enable();
            yield return .5f;

            AutoSave();

            // quest
            yield return player.QuestTo(18, 15, 15, 4);

            // doot dooooooot
            doorD.SetOpen(false, false);
            yield return 1f;
            button.SetOn(true, true);
            yield return .5f;
            doorX.Enable(true);
            yield return 1f;
            // The guard wakes only after door X has been shown, and before the second AutoSave.
            Find<Guard>().WakeUp();

            AutoSave();

            yield return player.QuestTo(18, 15, 7, 15);
            
            yield return .5f;

            Fax();
        }
    }
}
