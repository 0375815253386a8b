/*
 * Scripts a level where doors B and C start disabled. Hacking terminal 1 enables door B, and the
 * cue is turned off for one short walk, then back on. Hacking terminal 2 enables door C, which is
 * shut once the player has passed through it. Door A is looked up but not changed.
 */
using Gaia.Engine;
using System.Collections;

namespace Terminal
{
    public class Ware4Circle : Level
    {
        public Ware4Circle() : base("ware4_circle") { }
        public override IEnumerator RunLevel()
        {
            AddQuarCommands2();
            Input.Disable();

            var player = Find<Player>();
            var term1 = Terminal.Find("1");
            var term2 = Terminal.Find("2");
            var doorA = Door.Find("A");
            var doorB = Door.Find("B");
            var doorC = WideDoor.Find("C");

            player.WaitForCue = true;
            ForEach<Symbolled>(s => s.Enable(false));

            doorB.Disable();
            doorC.Disable();

            yield return RevealAllScan();

            Input.Enable();

            yield return player.QuestTo(15, 15, 19, 11);

            yield return term1.Hack();

            doorB.Enable(true);
            // Only the walk to (21, 14) runs without waiting for a cue.
            player.WaitForCue = false;

            yield return player.QuestTo(21, 14);

            player.WaitForCue = true;

            // The save happens after the cue is back on, before the longer three-point route.
            AutoSave();

            yield return player.QuestTo(8, 15, 6, 13, 6, 5);

            yield return term2.Hack();

            doorC.Enable(true);

            AutoSave();
            yield return player.QuestTo(18, 5);

            doorC.SetOpen(false, false);

            yield return 1f;

            Fax();
        }
    }
}
