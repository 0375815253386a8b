/*
 * Scripts the large quarantine room as a fixed chain of four terminal hacks followed by an exit
 * through wide door "A". Each terminal is enabled only after the previous one has been hacked, and
 * the door only after the fourth. The player is led between terminals by QuestTo calls with
 * coordinate pairs, and each leg waits for the player's cue.
 */
using System.Collections;

namespace Terminal
{
    public class Quar10BigRoom : Level
    {
        public Quar10BigRoom() : base("quar10_big_room")
        {
        }

        public override IEnumerator RunLevel()
        {
            // Adds this level's command set before input is disabled for the reveal.
            AddQuarCommands2();
            Input.Disable();

            var player = Find<Player>();
            var term1 = Terminal.Find("1");
            var term2 = Terminal.Find("2");
            var term3 = Terminal.Find("3");
            var term4 = Terminal.Find("4");

            var doorA = WideDoor.Find("A");

            // The player waits for a GO command before following each quest path.
            player.WaitForCue = true;

            // Everything symbolled starts disabled; the calls below then disable the door and
            // terminals 2 to 4 explicitly, and they are enabled again in sequence.
            ForEach<Symbolled>((s) => s.Enable(false));

            doorA.Disable();
            term2.Disable();
            term3.Disable();
            term4.Disable();

            // Set on terminal 1 only; the other terminals keep their default.
            term1.FlipHacking = true;

            yield return RevealAllScan();

            Input.Enable();

            yield return player.QuestTo(11, 15);
            yield return term1.Hack();

            term2.Enable(true);
            yield return player.QuestTo(17, 15, 17, 10);
            yield return term2.Hack();

            term3.Enable(true);
            yield return player.QuestTo(17, 5, 13, 5);
            yield return term3.Hack();

            term4.Enable(true);
            yield return player.QuestTo(7, 5, 7, 10);
            yield return term4.Hack();

            doorA.Enable(true);
            yield return player.QuestTo(7, 15, 20, 15, 20, 17);
            // Runs once the final path ends past the door.
            doorA.SetOpen(false, false);

            yield return 0.75f;
            Fax();
        }
    }
}
