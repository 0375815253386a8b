/*
 * Runs eng5, where the player gains the Camo command partway through the level. Terminal 1 starts
 * disabled and door X starts off; the dialogue enables the terminal, hacks it by script, and only
 * then adds Camo to the input. The level waits for one use of Camo and for that camouflage to end
 * before its explanation, then gives control back.
 */
using Gaia.Engine;
using System.Collections;
using System.Collections.Generic;

namespace Terminal
{
    public class Eng5 : Level
    {
        public Eng5() : base("eng5") { }

        public override IEnumerator RunLevel()
        {
            AddEngCommands();

            Input.Disable();

            ForEach<Symbolled>(s => s.Enable(false));
            // Disabled here and enabled only at the point in the dialogue where it is hacked by
            // script.
            var term1 = Terminal.Find("1");
            term1.Disable();
            var door = Door.Find("A");
            door.FlipSymbolSide();
            TallDoor doorX = TallDoor.Find("X");
            doorX.SetEnabled(false, false);

            Specimen.InitCarryPos();

            // The hunt path starts before the reveal scan here, unlike eng3 and eng4, where it
            // starts after the intro.
            Hunter.HuntPath();

            yield return RevealAllScan();

            yield return SpecSay("Shit.");
            yield return SpecSay("We're cornered.");
            yield return 1f;
            yield return Flicker(Specimen.Pos + Point2.Down);
            yield return 1f;
            yield return SayDelayed("try the c");
            yield return 0.5f;
            yield return SayDelayed("the camo");
            yield return 2f;
            yield return SpecSay("Of course! You genius.");
            yield return SpecSay("They were developing it for V.3 security.");
            yield return 1f;
            term1.Enable(true);
            yield return SpecSay("I bet I can scrape the specs from here...");
            yield return 1f;
            yield return Focus(term1.Pos, 4);
            yield return 1f;
            yield return term1.Hack();
            yield return SpecSay("It worked!");
            yield return SpecSay("Try using $command{«CAMO»} now.");

            Input.Enable();
            Input.Add<Camo>();
            // Input is on only for this wait, so the player's first Camo ends it; input goes off
            // again at once, so the follow-up lines run with input off.
            yield return WaitFor<Camo>();
            Input.Disable();

            yield return SpecSay("Perfect.");

            // Holds the next lines until the camouflage started above has ended.
            while (Specimen.Camouflaged)
                yield return null;

            yield return SpecSay("They won't see us while $command{«CAMO»} is active.");
            yield return SpecSay("It's incomplete, so it won't last long. And it takes time to recharge.");
            yield return SpecSay("But it'll have to be enough.");

            Input.Enable();

            AutoSave();

            // Cleared before Quest, as in the later eng levels.
            Specimen.QuestAroundVision = false;
            Specimen.Quest();

            while (!AllTerminalsHacked())
                yield return null;

            doorX.Enable(true);

            while (true)
                yield return null;
        }
    }
}
