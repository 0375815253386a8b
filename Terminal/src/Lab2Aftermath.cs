/*
 * Scripts the scene after the failed experiment, where the player stands alone with a still guard
 * and must scan before the story moves on. Input is enabled only for that scan window. It is off
 * again through the dialogue, the specimen's return and its attack on the guard, and back on for
 * the exit quest. The run ends by shutting door X and calling Fax.
 */
using Gaia.Engine;
using System.Collections;
using System.Collections.Generic;

namespace Terminal
{
    public class Lab2Aftermath : Level
    {
        public Lab2Aftermath()
          : base("lab2_aftermath")
        {
        }

        public override IEnumerator RunLevel()
        {
            AddWareCommands();
            Input.Disable();

            Player player = Find<Player>();
            Specimen specimen = Find<Specimen>();
            Guard guard = Find<Guard>();
            TallDoor doorX = TallDoor.Find("X");

            // Start off enabled, without a flicker.
            ForEach<Symbolled>((s) => s.Enable(false));
            // Doors and the exit are disabled and the specimen is hidden, while the guard is
            // stopped with no vision shown, so nothing moves during the opening.
            ForEach<Door>((d) => d.Disable());
            doorX.Disable();
            specimen.Disable();
            guard.StopAll();
            guard.ShowVision = false;

            // Remain still for a moment.
            yield return 1.0f;

            yield return SayDelayed("...");
            yield return 1.0f;
            Input.Enable();

            // Input is live only between these two waits and is switched off again as soon as both
            // finish.
            yield return WaitFor<Scan>();
            yield return WaitForScan();
            Input.Disable();

            yield return SayDelayed("oh");
            yield return SayDelayed("sorry");
            yield return player.WalkTo(5, 15);

            yield return SayDelayed("i just");
            yield return player.WalkTo(7, 15);
            yield return SayDelayed("we failed...");
            yield return SayDelayed("X is gone, and i don't know what to do");

            yield return player.WalkTo(15, 15);
            yield return 1.0f;
            yield return Focus(specimen.Pos);
            // Enabled without a flicker; the Flicker on its cell below marks it.
            specimen.Enable(false);
            specimen.DoXAnim = true;
            guard.SetEmote(Chars.EmoteQuestion, Colors.Alert);
            yield return Flicker(specimen.Pos, 0.25f);
            player.SetEmote(Chars.EmoteExclaim, Colors.Error);
            yield return 1.0f;

            // Unlike the experiment level, the hunt is yielded directly here, so the script goes
            // on only once it is over.
            yield return specimen.HuntDown(guard);
            Say("SHIT shit shit");
            Input.Enable();

            doorX.Enable(true);
            player.WaitForCue = false;

            yield return player.QuestTo(21, 15);

            doorX.SetOpen(false, false);
            yield return 0.75f;
            // Clears the exclamation set when the specimen appeared.
            player.ClearEmote();
            Fax();
        }
    }
}
