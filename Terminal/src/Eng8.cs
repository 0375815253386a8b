/*
 * Scripts the eng8 level as one coroutine. It sets up commands and disables input, symbols, door Y
 * and the Hunter, then plays a cutscene in which the Hunter appears, turns camouflaged and starts
 * pathing. Only after that does it hand control back to the player and start the Specimen's quest.
 * It then polls each frame until AllTerminalsHacked reports true, re-enables door Y, and keeps
 * yielding forever.
 */
using Gaia.Engine;
using System.Collections;
using System.Collections.Generic;

namespace Terminal
{
    public class Eng8 : Level
    {
        public Eng8() : base("eng8") { }

        public override IEnumerator RunLevel()
        {
            AddEngCommands();

            // Scan and Rescan are removed after AddEngCommands, so the Hunter can no longer be
            // revealed.
            Input.Remove<Scan>();
            Input.Remove<Rescan>();

            // Input stays disabled through the whole cutscene below and is re-enabled only after
            // the Hunter has started pathing.
            Input.Disable();

            ForEach<Symbolled>(s => s.Enable(false));

            WideDoor doorY = WideDoor.Find("Y");
            // The exit door is disabled until all terminals are hacked.
            doorY.Disable();

            Hunter.Disable();

            Specimen.InitCarryPos();

            yield return RevealAllScan();

            yield return Focus(Hunter.Pos, 8);
            Hunter.Enable(true);
            yield return 1f;
            yield return Log.LoadingBar("ADDR%0B0#98*", 2f, null, Colors.Error);
            Log.Warning("com frequency has been intercepted");
            yield return 1f;
            yield return HuntSay("ENOUGH OF THESE GAMES");
            yield return 1f;
            yield return Log.LoadingBar("ADDR%NX6#33*", 1f, null, Colors.Error);
            Log.Warning("routine disabled: $command{«SCAN»}");
            yield return 1f;
            yield return HuntSay("YOU REFUSE TO SEE THE FUTURE I PROMISE");
            yield return HuntSay("SO NEITHER SHALL YOU SEE ME");
            yield return 1f;

            // Camouflage is set before HuntPath starts, so the Hunter is already invisible when it
            // begins moving.
            Hunter.Camouflaged = true;

            yield return SpecSay("Spare me the poetry, you corrupt fuck.");
            yield return 1f;
            yield return Log.LoadingBar("KICKING", 2f);
            Log.Alert("connection kicked, frequency re-encrypted");
            yield return 1f;
            yield return SpecSay("Maybe I can't see them...");
            // The Hunter now pauses 1 second, not DefaultHuntPause, before each leg of its path.
            Hunter.HuntPause = 1f;
            Hunter.HuntPath();
            yield return 1f;
            yield return SpecSay("but I can listen.");
            yield return 1f;

            Input.Enable();

            AutoSave();

            Specimen.QuestAroundVision = false;
            Specimen.Quest();

            // A null yield polls once per frame with no timeout, so door Y stays disabled for as
            // long as the check fails.
            while (!AllTerminalsHacked())
                yield return null;

            doorY.Enable(true);

            // This endless loop keeps RunLevel from ever completing after the door is enabled.
            while (true)
                yield return null;
        }
    }
}
