/*
 * Scripts the first laser level as one coroutine. It starts with the lasers hidden and terminal 1
 * switched off, reveals the map and plays dialogue while the player walks. It then enables input
 * and waits for a SCAN. After that scan it switches off every Symbolled object and door X and
 * shows the lasers, then waits for an OFF. Finally it guides the player to the terminal,
 * re-enables door X after the hack, and closes it behind the player before Fax.
 */
using Gaia.Engine;
using System.Collections;

namespace Terminal
{
    public class Ware1Laser : Level
    {
        public Ware1Laser() : base("ware1_laser") { }
        public override IEnumerator RunLevel()
        {
            AddQuarCommands2();
            Input.Disable();

            var player = Find<Player>();
            var term1 = Terminal.Find("1");
            var doorX = TallDoor.Find("X");
            var laserS = Laser.Find("S");
            var laserT = Laser.Find("T");
            var laserU = Laser.Find("U");

            // Set before any quest. The dialogue later asks for GO as the player's cue.
            player.WaitForCue = true;
            term1.Enable(false);
            // The three lasers stay hidden until the first SCAN command, which unhides them before
            // the scan result is awaited.
            laserS.Hidden = true;
            laserT.Hidden = true;
            laserU.Hidden = true;

            // Input is still disabled here, so no command can interrupt the scripted walk and
            // dialogue.
            yield return RevealAllScan();

            player.SetEmote(Chars.EmoteQuestion, Colors.Alert);
            yield return SayDelayed("...");
            yield return SayDelayed("it's too quiet");
            player.ClearEmote();

            yield return SayDelayed("why are there are no guards?");

            yield return player.WalkTo(6, 15);

            yield return 0.25f;
            player.SetEmote(Chars.EmoteExclaim, Colors.Alert);
            yield return SayDelayed("of course!");
            player.ClearEmote();
            yield return SayDelayed("let me make a quick configuration...");

            yield return 0.5f;
            yield return player.Flicker();
            yield return 0.5f;

            yield return SayDelayed("can you try a $command{«SCAN»}?");

            // Input is enabled only once the dialogue asks for a SCAN.
            Input.Enable();
            yield return WaitFor<Scan>();

            // This runs after the SCAN command but before WaitForScan, so the scan already shows
            // the lasers and the switched-off objects.
            ForEach<Symbolled>(s => s.Enable(false));
            doorX.Disable();
            laserS.Hidden = false;
            laserT.Hidden = false;
            laserU.Hidden = false;

            yield return WaitForScan();

            yield return SayDelayed("hmm, i can't see shit");

            yield return SayDelayed("there are trips installed on the station");

            yield return SayDelayed("but they're invisible to the naked eye");

            yield return 1f;

            yield return SayDelayed("they probably appear as red $laseron1{lasers}");

            yield return 1f;

            yield return SayDelayed("i'm giving you two more commands...");

            yield return SayDelayed("use $command{«ON»} and $command{«OFF»} to toggle trips");

            yield return SayDelayed("you can probably only turn off one at a time");

            // AddQuarCommands2 has already registered ON and OFF, so these two calls add nothing;
            // the level waits for one OFF before continuing.
            Input.Add<TurnOn>();
            Input.Add<TurnOff>();

            yield return WaitFor<TurnOff>();

            yield return 0.5f;

            yield return SayDelayed("as i thought");
            yield return SayDelayed("fuck. we have to do this a bit differently");

            yield return 0.5f;

            yield return SayDelayed("when the coast is clear, tell me to $command{«GO»}");
            yield return SayDelayed("i can't see the trips, so you'll have to disable them");
            yield return 1f;
            yield return SayDelayed("i'll wait for your cue");

            // Saves once the tutorial part is over and before the first cue-gated quest.
            AutoSave();

            // Passes three coordinate pairs, ending at terminal 1.
            yield return player.QuestTo(11, 15, 12, 9, 8, 6);

            yield return term1.Flicker(0.5f);
            yield return term1.Hack();

            // Door X, switched off after the scan, only comes back once terminal 1 has been
            // hacked.
            doorX.SetEnabled(true, true);

            yield return player.RunTo(9, 7);

            AutoSave();
            yield return player.QuestTo(20, 7);

            // Closes door X without a flicker once the player reaches the last point.
            doorX.SetOpen(false, false);

            yield return 1f;

            Fax();
        }
    }
}
