/*
 * Scripts a level with a chain of two terminals. Hacking terminal 1 enables terminal 2, and
 * hacking terminal 2 enables door A. The player's last route then leads through the door to the
 * end, and Fax follows a short pause.
 */
using Gaia.Engine;
using System.Collections;

namespace Terminal
{
    public class Ware6Circle : Level
    {
        public Ware6Circle() : base("ware6_circle") { }

        public override IEnumerator RunLevel()
        {
            AddWareCommands();
            Input.Disable();

            var player = Find<Player>();
            var doorA = WideDoor.Find("A");
            var term1 = Terminal.Find("1");
            var term2 = Terminal.Find("2");

            player.WaitForCue = true;
            ForEach<Symbolled>(s => s.Enable(false));

            // Terminal 2 and door A stay off until the hack before each of them.
            term2.Disable();
            doorA.Disable();

            yield return RevealAllScan();

            Input.Enable();

            yield return player.QuestTo(7, 16);

            yield return term1.Hack();
            term2.Enable(true);

            yield return player.QuestTo(8, 5);

            yield return term2.Hack();
            doorA.Enable(true);

            yield return player.QuestTo(18, 7, 18, 10);

            yield return 0.5f;

            Fax();
        }
    }
}
