/*
 * Scripts a camera level where door A starts disabled. Hacking terminal 1 enables the door and
 * opens it without a flicker. The player then crosses in two legs, and the door is shut behind
 * them before Fax.
 */
using Gaia.Engine;
using System.Collections;

namespace Terminal
{
    public class Ware8Camera : Level
    {
        public Ware8Camera() : base("ware8_camera") { }

        public override IEnumerator RunLevel()
        {
            AddWareCommands();
            Input.Disable();

            var player = Find<Player>();
            var term1 = Terminal.Find("1");
            var doorA = TallDoor.Find("A");

            player.WaitForCue = true;
            ForEach<Symbolled>(s => s.Enable(false));

            doorA.Disable();

            yield return RevealAllScan();

            Input.Enable();

            yield return player.QuestTo(6, 16, 5, 11);

            yield return term1.Hack();

            doorA.Enable(true);
            // The door is opened here, so the player does not have to open it.
            doorA.SetOpen(true, false);

            yield return player.QuestTo(6, 6);
            yield return player.QuestTo(20, 6);

            doorA.SetOpen(false, false);

            yield return 0.75f;

            Fax();
        }
    }
}
