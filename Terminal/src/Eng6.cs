/*
 * Runs eng6 with Camo in the command set from the start, added before input is disabled so it is
 * usable once input returns. The level's elevator is disabled until every terminal is hacked, then
 * enabled and flickered.
 */
using Gaia.Engine;
using System.Collections;
using System.Collections.Generic;

namespace Terminal
{
    public class Eng6 : Level
    {
        public Eng6() : base("eng6") { }

        public override IEnumerator RunLevel()
        {
            AddEngCommands();

            Input.Add<Camo>();
            Input.Disable();

            ForEach<Symbolled>(s => s.Enable(false));
            var fax = Find<Elevator>();
            fax.Disable();

            // Intro cinematic
            yield return RevealAllScan();

            Input.Enable();

            Hunter.HuntPath();

            Specimen.QuestAroundVision = false;
            Specimen.Quest();    

            while (!AllTerminalsHacked())
                yield return null;

            fax.Enable();
            fax.Flicker(0.25f);

            while (true)
                yield return null;
        }
    }
}
