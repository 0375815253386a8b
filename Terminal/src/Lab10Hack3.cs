/*
 * Runs lab10_hack3 as a chain of HuntQuest steps: after the reveal scan, the player works through
 * terminals 1, 2 and 3, and each hack enables the next terminal, the last one opening door D.
 * After a final HuntQuest, door D is closed again and the level ends with Fax(). Guard G2's death
 * handler is registered before the chain starts.
 */
using System.Collections;
using System.Collections.Generic;
using Gaia.Engine;

namespace Terminal
{
    public class Lab10Hack3 : Level
    {
        public Lab10Hack3() : base("lab10_hack3") { }

        public override IEnumerator RunLevel()
        {
            AddLabCommands();

            Input.Disable();

            var player = Find<Player>();
            var specimen = Find<Specimen>();

            var doorB = Door.Find("B");
            var doorD = Door.Find("D");

            var term1 = Terminal.Find("1");
            var term2 = Terminal.Find("2");
            var term3 = Terminal.Find("3");

            var guard2 = Guard.Find("G2");
            guard2.OnDie += () => {
                // Killing guard G2 takes (12, 13) off the pursuer's hunt path.
                SetHuntPath(12, 13, false);
            };

            ForEach<Symbolled>(s => s.Enable(false));

            term1.FlipHacking = true;
            doorD.Disable();
            doorB.Disable();
            term2.Disable();
            term3.Disable();

            // The Specimen's hunt is started before the reveal scan, ahead of any player input.
            specimen.Hunt();

            term1.FlipHacking = true;
            term2.FlipHacking = true;

            // Intro cinematic
            yield return RevealAllScan();

            Input.Enable();

            // Each step waits for its HuntQuest to finish before hacking, so no terminal's hack
            // starts early.
            yield return player.HuntQuest(new int[] { 8, 17 });
            yield return term1.Hack();
            term2.Enable(true);

            yield return player.HuntQuest(false, new int[] { 16, 17 });
            yield return term2.Hack();
            term3.Enable(true);

            yield return player.HuntQuest(false, new int[] { 16, 6 });
            yield return term3.Hack();
            doorD.SetOpen(true, true);

            // Door D, opened by the third hack, is closed once this last quest returns.
            yield return player.HuntQuest(false, new int[] { 20, 8, 20, 10 });
            doorD.SetOpen(false, false);

            yield return 0.5f;
            Fax();
        }
    }
}
