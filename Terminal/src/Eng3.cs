/*
 * Scripts the eng3 level as one coroutine: with input off, it disables every Symbolled object,
 * tall door Y and the Hunter, then plays the intro dialogue. Afterwards it turns the Hunter and
 * input back on, autosaves, starts the Specimen's quest and the Hunter's path, and polls each
 * frame until all terminals are hacked, when door Y is enabled.
 */
using Gaia.Engine;
using System.Collections;
using System.Collections.Generic;

namespace Terminal
{
    public class Eng3 : Level
    {
        public Eng3() : base("eng3") { }

        public override IEnumerator RunLevel()
        {
            AddEngCommands();

            Input.Disable();

            ForEach<Symbolled>(s => s.Enable(false));
            var doorY = TallDoor.Find("Y");
            doorY.SetEnabled(false, false);

            Hunter.Disable();

            Specimen.InitCarryPos();

            // Intro cinematic
            yield return RevealAllScan();
            yield return Flicker(Specimen.Pos + Point2.Down);
            yield return 1f;
            yield return SayDelayed("where are we");
            yield return 1f;
            Specimen.SetEmote(Chars.EmoteHeart, Colors.Specimen);
            yield return SpecSay("It's okay, love. Just relax.");
            yield return 1f;
            yield return SayDelayed("did it work");
            yield return 1f;
            yield return SayDelayed("is it really y");
            Specimen.ClearEmote();
            yield return 2f;
            yield return SpecSay("They passed out again.");
            yield return 1f;
            yield return SpecSay("Please, let's keep going.");
            yield return 1f;
            yield return Focus(Hunter.Pos);

            Hunter.Enable(true);
            Input.Enable();

            AutoSave();

            Specimen.Quest();
            Hunter.HuntPath();

            // Polled once per yielded null, so door Y stays disabled until every terminal is
            // hacked.
            while (!AllTerminalsHacked())
                yield return null;

            doorY.Enable(true);

            // RunLevel never returns; this loop keeps the coroutine alive after the door is
            // enabled, so leaving the level is up to something other than this method.
            while (true)
                yield return null;
        }
    }
}
