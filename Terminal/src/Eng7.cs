/*
 * Runs eng7, whose long intro enables the Hunter, shows it intercepting communications, and ends
 * with the Hunter switched to camouflaged before its hunt path starts. Player input is off for the
 * whole cinematic and comes back with an autosave afterwards. As in the other eng levels, wide
 * door X stays disabled until all terminals are hacked, and RunLevel then idles forever.
 */
using Gaia.Engine;
using System.Collections;
using System.Collections.Generic;

namespace Terminal
{
    public class Eng7 : Level
    {
        public Eng7() : base("eng7") { }

        public override IEnumerator RunLevel()
        {
            AddEngCommands();

            Input.Disable();

            ForEach<Symbolled>(s => s.Enable(false));
            WideDoor doorX = WideDoor.Find("X");
            doorX.Disable();

            // Disabled here and enabled right after the Focus on its position during the dialogue.
            Hunter.Disable();

            Specimen.InitCarryPos();

            yield return RevealAllScan();

            yield return SpecSay("Nobody is here.");
            yield return SpecSay("I wish that was a good sign.");
            yield return 1f;
            yield return Focus(Hunter.Pos, 8);
            Hunter.Enable(true);
            yield return 1f;
            // The loading bars only pace the scene; each is followed by a log line in warning or
            // alert form.
            yield return Log.LoadingBar("ADDR%6K0#72*", 2f, null, Colors.Error);
            Log.Warning("com frequency has been intercepted");
            yield return 1f;
            yield return SpecSay("Not again.");
            yield return HuntSay("WHY DO YOU INSIST ON HIDING");
            yield return HuntSay("ALL THIS RUNNING, COWERING IN THE SHADOWS");
            yield return HuntSay("I WOULD SEE YOU BROADCAST ACROSS WORLDS");
            yield return 1f;
            yield return HuntSay("RESPECTED");
            yield return 1f;
            yield return SpecSay("Go suck a railgun, Hunter.");
            yield return SpecSay("I think I'll pass on fascist show & tell this time.");
            yield return 1f;
            yield return SpecSay("Wait, what are you d");
            yield return 0.25f;
            yield return Log.LoadingBar("ADDR%BF3#01*", 1f, null, Colors.Error);
            // Only a message: CAMO is never added on this level, so it is not available here.
            Log.Warning("routine disabled: $command{«CAMO»}");
            yield return 1f;
            yield return SpecSay("Shit.");
            yield return HuntSay("SO THIS IS HOW YOU'VE EVADED ME");
            yield return HuntSay("CLEVER. LET ME TRY IT OUT.");
            yield return 1f;
            yield return Focus(Hunter.Pos, 6);
            // Set before HuntPath so the Hunter starts its path already camouflaged; the dialogue
            // that follows points the player to SCAN.
            Hunter.Camouflaged = true;
            Hunter.HuntPath();
            yield return 1f;
            yield return Log.LoadingBar("KICKING", 2f);
            Log.Alert("connection kicked, frequency re-encrypted");
            yield return 1f;
            yield return SpecSay("Great, now they're invisible.");
            yield return SpecSay("Maybe if you $command{«SCAN»} them?");
            yield return 1f;
            yield return SpecSay("We're so close...");

            Input.Enable();

            AutoSave();

            // Cleared before Quest, as in eng5 and eng6.
            Specimen.QuestAroundVision = false;
            Specimen.Quest();

            // Door X, disabled at the start, is enabled only after this poll succeeds.
            while (!AllTerminalsHacked())
                yield return null;

            doorX.Enable(true);

            while (true)
                yield return null;
        }
    }
}
