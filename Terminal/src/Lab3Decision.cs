/*
 * Scripts the level where the player resolves to destroy the station. After the reveal, a quest
 * leads to terminal 1, and its hack enables exit X. A second quest then runs alongside dialogue.
 * The scene ends by closing X, two last lines and Fax.
 */
using Gaia.Engine;
using System.Collections;
using System.Collections.Generic;

namespace Terminal
{
    public class Lab3Decision : Level
    {
        public Lab3Decision()
          : base("lab3_decision")
        {
        }

        public override IEnumerator RunLevel()
        {
            AddWareCommands();
            Input.Disable();

            Player player = Find<Player>();
            Door doorA = Door.Find("A");
            WideDoor doorX = WideDoor.Find("X");
            Terminal term1 = Terminal.Find("1");

            // Start off enabled, without a flicker.
            ForEach<Symbolled>((s) => s.Enable(false));
            doorX.Disable();

            yield return RevealAllScan();

            Input.Enable();

            yield return SayDelayed("let's just");
            yield return 1f;
            yield return SayDelayed("we have to destroy the whole station");
            yield return 0.5f;

            // The numbers come in pairs, three points here: (12, 11), (14, 11) and (15, 10).
            yield return player.QuestTo(12, 11, 14, 11, 15, 10);

            yield return SayDelayed("X is just... too dangerous");
            yield return 0.5f;

            yield return SayDelayed("if they keep feeding");
            yield return SayDelayed("the destruction they could cause");
            yield return 1f;
            yield return SayDelayed("we can't let what's happened here leak out");
            yield return 0.5f;

            yield return term1.Hack();

            // Enabled with a flicker once the hack completes.
            doorX.Enable(true);

            yield return 1f;

            // Running the quest as its own routine lets the three lines below play while the
            // player moves through four points. handle.Wait then holds the script until the quest
            // ends, so X closes only after it.
            var handle = Routines.Run(player.QuestTo(6, 15, 18, 15, 19, 14, 19, 10));

            yield return 1f;

            yield return SayDelayed("if i can get to the engine, i can stop this");
            yield return SayDelayed("they've already taken the last person that matters away from me");
            yield return SayDelayed("so it's fitting i return the favor");

            yield return handle.Wait();

            doorX.SetOpen(false, false);

            yield return SayDelayed("and i guess we get to save everyone else");

            yield return 2f;

            yield return SayDelayed("good for us");

            yield return 1f;

            Fax();
        }
    }
}
