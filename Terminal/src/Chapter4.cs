/*
 * Six lab levels each script one room through a RunLevel coroutine that the Level base class
 * drives. Every script registers the lab commands and turns input off, looks up its actors, doors
 * and terminals by type or label, enables all Symbolled objects without a flicker, sets the
 * specimen hunting and waits for the full reveal scan. Input comes back on only after that, and
 * after any opening dialogue. Progress then rests on yielding to the player's quests and, in some
 * levels, a terminal hack, with AutoSave calls placed around them. Each level ends by shutting a
 * door behind the player, pausing briefly and calling Fax.
 */
using Gaia.Engine;
using System.Collections;

namespace Terminal
{
    public class Lab4Hunt : Level
    {
        public Lab4Hunt()
          : base("lab4_hunt")
        {
        }

        public override IEnumerator RunLevel()
        {
            // Input stays off through the reveal and the dialogue, so player commands cannot cut
            // into the scripted opening; it is switched back on just before the quest.
            AddLabCommands();
            Input.Disable();

            Player player = Find<Player>();
            Specimen specimen = Find<Specimen>();
            TallDoor doorX = TallDoor.Find("X");

            // Start off enabled, without a flicker.
            ForEach<Symbolled>((s) => s.Enable(false));

            // Quests here wait for a GO cue, which matches the STOP and GO reminder said just
            // before input returns.
            player.WaitForCue = true;

            // The hunt is started before the reveal is yielded, so the specimen is already hunting
            // when the map appears.
            specimen.Hunt();

            yield return RevealAllScan();

            yield return SayDelayed("oh shit");

            yield return 2.0f;

            yield return SayDelayed("they");
            yield return SayDelayed("they need to hunt. to grow.");

            yield return 1f;

            yield return SayDelayed("lets try to keep out of sight");
            yield return SayDelayed("remember, $command{«STOP»} and $command{«GO»}");

            Input.Enable();

            AutoSave();
            yield return player.HuntQuest();

            // The exit closes once the quest finishes, and the 0.75 delay lets that show before
            // Fax is called.
            doorX.SetOpen(false, false);
            yield return 0.75f;
            Fax();
        }
    }

    public class Lab5Hunt2 : Level
    {
        public Lab5Hunt2()
          : base("lab5_hunt2")
        {
        }

        public override IEnumerator RunLevel()
        {
            AddLabCommands();
            Input.Disable();

            Player player = Find<Player>();
            Specimen specimen = Find<Specimen>();
            Door doorB = Door.Find("B");
            WideDoor doorX = WideDoor.Find("X");
            Terminal term1 = Terminal.Find("1");

            // Start off enabled, without a flicker.
            ForEach<Symbolled>((s) => s.Enable(false));
            // The exit stays disabled until the terminal hack below completes.
            doorX.Disable();

            player.WaitForCue = true;

            specimen.Hunt();

            yield return RevealAllScan();

            Input.Enable();

            // HuntQuest takes its numbers in pairs, in the same form as the single x, y given to
            // QuestTo and WalkTo, so this quest runs through (4, 13), (12, 13) and (12, 10).
            yield return player.HuntQuest(4, 13, 12, 13, 12, 10);

            // Closes door B behind the player so the specimen cannot follow into the terminal room.
            doorB.SetOpen(false, false);

            // This save is taken after door B has been shut, so it holds the closed-door state.
            AutoSave();

            yield return term1.Hack();

            // Enabled with a flicker, unlike the silent enable at the start, so the exit shows up
            // as the hack ends.
            doorX.Enable(true);

            // A second save is made only if door B is still shut once the hack ends; if it was
            // opened in the meantime, the save made before the hack stays the latest one.
            if (doorB.Closed)
                AutoSave();

            // A single pair leads the player on to the exit.
            yield return player.HuntQuest(12, 17);

            doorX.SetOpen(false, false);
            yield return 0.75f;
            Fax();
        }
    }

    public class Lab6StopGo : Level
    {
        public Lab6StopGo()
          : base("lab6_stopgo")
        {
        }

        public override IEnumerator RunLevel()
        {
            AddLabCommands();
            Input.Disable();

            Player player = Find<Player>();
            Specimen specimen = Find<Specimen>();
            Guard guard = Find<Guard>();
            WideDoor doorX = WideDoor.Find("X");
            Door doorA = Door.Find("A");

            // Start off enabled, without a flicker.
            ForEach<Symbolled>((s) => s.Enable(false));
            // Door A serves as the closing door in this level instead of X.
            doorA.Disable();

            specimen.Hunt();

            yield return RevealAllScan();

            yield return SayDelayed("WHY did it have to be X");

            yield return 1f;

            yield return SayDelayed("this is all my fault");

            Input.Enable();

            AutoSave();
            yield return player.HuntQuest();

            doorA.SetOpen(false, false);

            yield return 0.5f;
            Fax();
        }
    }

    public class Lab7Distract : Level
    {
        public Lab7Distract()
          : base("lab7_distract")
        {
        }

        public override IEnumerator RunLevel()
        {
            AddLabCommands();
            Input.Disable();

            Player player = Find<Player>();
            Specimen specimen = Find<Specimen>();
            Door doorC = Door.Find("C");
            WideDoor doorX = WideDoor.Find("X");
            Terminal term3 = Terminal.Find("3");

            // Start off enabled, without a flicker.
            ForEach<Symbolled>((s) => s.Enable(false));
            // As in the second hunt level, the exit waits for the terminal hack.
            doorX.Disable();
            // Set before the level starts so term3's hacking readout is drawn below it.
            term3.FlipHacking = true;

            player.WaitForCue = true;

            specimen.Hunt();

            yield return RevealAllScan();

            yield return SayDelayed("they're getting stronger");

            yield return 1f;

            yield return SayDelayed("this place is already doomed");
            yield return SayDelayed("blowing it to fucking pieces will be an act of mercy");

            Input.Enable();

            AutoSave();
            // Three point pairs again: (6, 11), (18, 13), (18, 16).
            yield return player.HuntQuest(6, 11, 18, 13, 18, 16);

            // Door C plays the part that door B plays in the second hunt level, and the same
            // conditional save follows the hack.
            doorC.SetOpen(false, false);

            AutoSave();

            yield return term3.Hack();

            doorX.Enable(true);

            if (doorC.Closed)
                AutoSave();

            yield return player.HuntQuest(18, 8);

            doorX.SetOpen(false, false);
            yield return 0.75f;
            Fax();
        }
    }

    public class Lab8Divert : Level
    {
        public Lab8Divert()
            : base("lab8_divert")
        {
        }

        public override IEnumerator RunLevel()
        {
            AddLabCommands();
            Input.Disable();

            Player player = Find<Player>();
            Specimen specimen = Find<Specimen>();
            TallDoor doorX = TallDoor.Find("X");
            Terminal term1 = Terminal.Find("1");

            // Start off enabled, without a flicker.
            ForEach<Symbolled>((s) => s.Enable(false));
            // The hacking readout is drawn below the terminal here too, as on the distract level.
            term1.FlipHacking = true;
            // Exit X stays disabled until terminal 1 has been hacked.
            doorX.Disable();

            specimen.Hunt();

            yield return RevealAllScan();

            Input.Enable();

            // One point pair, (16, 15), brings the player to the terminal.
            yield return player.HuntQuest(16, 15);

            yield return term1.Hack();

            // Enabled without a flicker and opened at once, so the exit is open as soon as the hack
            // finishes.
            doorX.Enable(false);
            doorX.SetOpen(true, true);

            // WaitForCue is cleared before the final QuestTo, as the experiment level does before
            // its exit quest.
            player.WaitForCue = false;

            yield return player.QuestTo(21, 14);

            doorX.SetOpen(false, false);

            yield return 0.75f;
            Fax();
        }
    }

    public class Lab9Doors : Level
    {
        public Lab9Doors()
          : base("lab9_doors")
        {
        }

        public override IEnumerator RunLevel()
        {
            AddLabCommands();
            Input.Disable();

            Player player = Find<Player>();
            Specimen specimen = Find<Specimen>();
            Door doorD = Door.Find("D");

            // Start off enabled, without a flicker.
            ForEach<Symbolled>((s) => s.Enable(false));
            // Door D is disabled at the start and is only closed once the quest ends.
            doorD.Disable();

            specimen.Hunt();

            yield return RevealAllScan();

            Input.Enable();

            yield return player.HuntQuest();

            doorD.SetOpen(false, false);

            yield return 0.5f;
            Fax();
        }
    }
}
