/*
 * A shorter eng4 script: with input off it disables Symbolled objects and wide door X and plays
 * only the reveal scan, then enables input, starts the quest and hunt path, and enables door X
 * once every terminal is hacked.
 */
using Gaia.Engine;
using System.Collections;
using System.Collections.Generic;

namespace Terminal
{
    public class Eng4 : Level
    {
        public Eng4() : base("eng4") { }

        public override IEnumerator RunLevel()
        {

            AddEngCommands();

            Input.Disable();

            ForEach<Symbolled>(s => s.Enable(false));
            WideDoor doorX = WideDoor.Find("X");
            doorX.SetEnabled(false, false);

            Specimen.InitCarryPos();

            // Intro cinematic
            yield return RevealAllScan();

            Input.Enable();

            Specimen.Quest();
            Hunter.HuntPath();

            while (!AllTerminalsHacked())
                yield return null;

            doorX.Enable(true);

            while (true)
                yield return null;
        }
    }
}
