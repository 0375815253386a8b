/*
 * Scripts a level that registers only Ping and Scan. It then enables every Symbolled silently, but
 * keeps doors A and X off until their moments. Dialogue plays with input disabled, and input
 * returns when the script waits for a full reveal. Door X and the button are each focused and
 * flickered. AddBrigCommands then extends the command set and door A is switched on before a
 * scripted run through three coordinate pairs. Once that run returns, the script turns the button
 * on, enables door X, closes door C, makes a final run to (12, 7) and calls Fax.
 */
using System.Collections;

using Gaia.Engine;

namespace Terminal
{
    public class Brig3UseSound : Level
    {
        public Brig3UseSound() : base("brig3_use_sound") { }

        public override IEnumerator RunLevel()
        {
            Input.Add<Ping>();
            Input.Add<Scan>();
            // Only two commands exist at this point; the rest arrive through AddBrigCommands
            // later, after the player has seen the door and the panel.
            Input.Disable();

            Player player = Find<Player>();

            Terminal term1 = Terminal.Find("1");
            Terminal term2 = Terminal.Find("2");

            Door doorA = Door.Find("A");
            Door doorB = Door.Find("B");
            Door doorC = Door.Find("C");

            WideDoor doorX = WideDoor.Find("X");

            Button button = Find<Button>();

            // Everything starts enabled without a flicker, except doors A and X, which are disabled
            // and only come back when the script reaches them.
            ForEach<Symbolled>(s => s.Enable(false));
            doorA.Disable();
            doorX.Disable();

            // Reveals the area given by these four numbers before any dialogue, so the first lines
            // are spoken over a visible map.
            yield return RevealScan(4, 7, 8, 9);

            yield return SayDelayed("ok so");

            yield return SayDelayed("there are experiments happening here");
            yield return SayDelayed("real secret. fucked up, torturous stuff.");
            yield return 1f;

            yield return SayDelayed("i cant even");
            yield return 1f;

            yield return SayDelayed("they're just");
            yield return SayDelayed("there's one more experiment theyre gonna do");
            yield return SayDelayed("and i can't let it happen");
            yield return 1f;

            yield return SayDelayed("if they succeed, it won't just be this station in peril");
            yield return 1f;

            yield return SayDelayed("anyway, the next $elevator{FAX} should be up ahead");

            Input.Enable();
            AutoSave();
            yield return WaitUntilAllRevealed();

            yield return SayDelayed("but it's been locked off");
            yield return 1f;

            yield return Focus(doorX.Center);
            // Flicker returns its time argument, so yielding it waits out the same 1f the flicker
            // lasts.
            yield return doorX.Flicker(1f);

            yield return SayDelayed("i need a $buttonoff{" + Chars.ButtonOff + " service panel} to unlock it");
            yield return 0.5f;

            yield return Focus(button.Pos);
            yield return Flicker(button.Pos, 1f);

            yield return SayDelayed("you've gotten me this far. guide the way!");
            AddBrigCommands();

            // Door A becomes usable only now, after the extra commands are added and just before
            // the player is sent on the route.
            doorA.Enable(true);
            AutoSave();
            // QuestTo receives three coordinate pairs here, (6, 10), (18, 10) and (18, 8), and the
            // script resumes only when it returns.
            yield return player.QuestTo(6, 10, 18, 10, 18, 8);

            yield return 1f;

            // The button is switched on, with flicker, only after the route completes; door X is
            // enabled half a step later.
            button.SetOn(true, true);
            yield return 0.5f;

            doorX.Enable(true);
            // Door C is shut after X opens up, and the last QuestTo targets (12, 7).
            doorC.SetOpen(false, false);
            yield return 1f;

            AutoSave();
            yield return player.QuestTo(12, 7);

            yield return 0.5f;

            Fax();
        }
    }
}
