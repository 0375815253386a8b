/*
 * Runs a scripted level as one coroutine. It registers five commands, looks up the player,
 * terminals and doors by symbol, and plays dialogue with input switched off. Input comes back on,
 * with an autosave, before each point where the script waits on the player: two pings on terminal
 * 1, then a full reveal of the map. After a last block of dialogue, the player is moved to one
 * target cell, door D is closed and Fax is called. Each yield must finish before the next step
 * starts, so the order of the lines is the order of play.
 */
using System.Collections;

using Gaia.Engine;

namespace Terminal
{
    public class Brig2TwoHalls : Level
    {
        public Brig2TwoHalls() : base("brig2_two_halls") { }

        public override IEnumerator RunLevel()
        {
            Input.Add<Ping>();
            Input.Add<Scan>();
            Input.Add<Open>();
            Input.Add<Close>();
            Input.Add<Noise>();
            // The commands are registered before input is disabled, so they exist but stay
            // unusable until the first Input.Enable below.
            Input.Disable();

            Player player = Find<Player>();
            Terminal term1 = Terminal.Find("1");
            Terminal term2 = Terminal.Find("2");
            Terminal term3 = Terminal.Find("3");

            Door doorA = Door.Find("A");
            Door doorB = Door.Find("B");
            Door doorC = Door.Find("C");
            Door doorD = Door.Find("D");

            yield return RevealScan(11, 3, 15, 6);

            yield return SayDelayed("you still there?");

            yield return SayDelayed("oh god please say you're still there...");
            yield return 1f;

            // Focus runs first so terminal 1's flicker-on happens where the view is pointed.
            yield return Focus(term1.Pos);
            term1.Enable(true);

            Input.Enable();
            AutoSave();

            // The script blocks here until terminal "1" is pinged; nothing after this runs until
            // then.
            yield return WaitFor<Ping>("1");

            yield return SayDelayed("!!!");

            yield return SayDelayed("thank you for getting me out of there");
            yield return 1f;

            yield return SayDelayed("i'm sorry i didn't explain whats happening");

            yield return SayDelayed("but i have to keep moving, so PLEASE stay online!");
            AutoSave();

            yield return WaitFor<Ping>("1");

            yield return SayDelayed("amazing");

            yield return SayDelayed("have you scanned this area?");
            AutoSave();

            // After the reveal, input goes off again so the next dialogue cannot be interrupted by
            // commands.
            yield return WaitUntilAllRevealed();

            Input.Disable();
            // Identifiers appear, without a flicker, once the area is known.
            ForEach<Symbolled>(s => s.Enable(false));

            yield return SayDelayed("i need to get to the $elevator{FAX} again");

            yield return SayDelayed("as soon as you open the door, i'll make a break for it");

            yield return SayDelayed("try to keep the way clear");

            yield return SayDelayed("i'm trusting you. you're my only chance...");

            Input.Enable();
            AutoSave();
            // Input is re-enabled before this wait, so the player can act while the scripted run
            // to (11, 18) is pending.
            yield return player.QuestTo(11, 18);

            // Door D is closed only after QuestTo returns, then a 1f pause precedes Fax.
            doorD.SetOpen(false, false);
            yield return 1f;

            Fax();
            yield break;
        }
    }
}
