/*
 * Scripts the opening brig level as one coroutine, mixing timed pauses, log output, camera focus
 * and dialogue with waits on player actions. Entities are looked up by symbol, some at the start
 * and others only when the story reaches them. The command set grows in step with the story: Ping,
 * Scan, Open, Close and then Noise. Around most prompts the script enables input, waits for the
 * matching command, door state or route, and then disables input again. AutoSave is called just
 * before each QuestTo hand-off, and the level ends by calling Fax.
 */
using System.Collections;

using Gaia.Engine;

namespace Terminal
{
    /// <summary>
    /// Tutorial level introducing each command in turn; input is kept disabled between steps so
    /// only the prompted command can advance the script.
    /// </summary>
    public class Brig1Start : Level
    {
        public Brig1Start() : base("brig1_start") { }

        public override IEnumerator RunLevel()
        {
            // Terminal.Find throws when no terminal carries the symbol, so a map without terminal
            // 1 or 2 stops the level here.
            Player player = Find<Player>();
            Terminal term1 = Terminal.Find("1");
            Terminal term2 = Terminal.Find("2");
            Door doorA = Door.Find("A");

            Elevator elevator = Find<Elevator>();
            // The elevator stays off until terminal 4 turns it online later in this level.
            elevator.Disable();

            // Input is off from the start, so nothing can be typed until the first PING prompt
            // enables it.
            Input.Disable();

            yield return 1f;

            // Skipping jumps past the opening hints and the Enter prompt, but the decryption
            // sequence still runs.
            if (!Game.Skipping)
            {
                Log.Add(Chars.MessagePrefix, "While playing, you can hold $command{TAB} to run the game at 5X normal speed", Color4.White);
                yield return 3f;

                Log.Add(Chars.MessagePrefix, "If the game is too dark, use $command{SHIFT + RIGHT} to increase brightness", Color4.White);
                yield return 3f;

                // The script then polls the keyboard every frame until Enter is pressed; there is
                // no timeout.
                Log.Add(Chars.MessagePrefix, "Press $command{ENTER} to continue", Color4.White);
                while (!Keyboard.Pressed(KeyCode.Enter)) yield return null;

                Log.TimeoutAll(0.5f);
                yield return 3f;

                Log.Alert("Unknown signal received, identifying encryption...");
                yield return 1f;
            }

            // Yielding the loading bar makes the script wait for it to finish, and it runs whether
            // or not skipping is on.
            yield return Log.LoadingBar("Identifying", 2f);

            Log.Alert("Encryption identified, beginning decryption...");
            yield return 1f;

            yield return Log.LoadingBar("Decrypting", 4f);

            Log.Alert("Decryption complete");
            yield return 1f;

            Log.Add(Chars.ErrorPrefix, "packet_type: DISTRESS", Colors.Error);
            yield return 2f;

            Log.Alert("Forwarding signal to terminal input stream");
            Log.TimeoutAll(3f);
            yield return 4f;

            // Say is not yielded, unlike SayDelayed, so the script moves straight on to enabling
            // terminal 1 and input while the line is shown.
            Say("hello, if you're recieving this message, please $command{«PING 1»} back");

            // The terminal, input and the Ping command are all set up before the wait below, so
            // PING is the only command available at this point.
            term1.Enable();
            Input.Enable();
            Input.Add<Ping>();

            // The argument names the terminal being waited for, so this step advances only on a
            // ping to terminal 1.
            yield return WaitFor<Ping>("1");
            // Input is turned off right after the ping, so further commands do nothing during the
            // dialogue that follows.
            Input.Disable();
            yield return 1f;

            yield return SayDelayed("omg no way");

            yield return SayDelayed("please PLEASE do not disconnect");

            yield return SayDelayed("i'm in danger and i need your help. please");
            yield return 1f;

            yield return SayDelayed("if that's ok... please $command{«PING 1»} again");
            // Ping was already registered above, so only input needs turning back on here.
            Input.Enable();

            yield return WaitFor<Ping>("1");
            Input.Disable();
            yield return 1f;

            yield return SayDelayed("holy shit thank you THANK YOU");

            yield return SayDelayed("you're my last chance");
            yield return 1f;

            yield return SayDelayed("ok ok");
            yield return SayDelayed("i'm going to connect you to a live feed...");

            yield return 2f;

            yield return Log.LoadingBar("Connecting", 5f);
            Log.Alert("Stream connection successful");

            yield return 1f;
            yield return SayDelayed("i think that worked!??");

            yield return SayDelayed("can you try a $command{«SCAN»} command?");
            Input.Enable();
            Input.Add<Scan>();

            // Scan takes no terminal id, so any scan advances.
            yield return WaitFor<Scan>();
            Input.Disable();
            // The first scan reveals only the starting cell block, after clearing any earlier
            // reveals.
            UnRevealAll();
            // Only the cells between (2, 5) and (10, 9) are revealed, and WaitForScan holds the
            // dialogue until the scan has finished.
            RevealFromTo(2, 5, 10, 9);
            yield return WaitForScan();

            yield return 1f;

            Say("any luck? you should see a terminal marked $terminal{«1»}");

            yield return 2f;
            // The camera moves to terminal 1 before it flickers, so the flicker happens on screen.
            yield return Focus(term1.Pos);

            yield return term1.Flicker(1f);

            yield return SayDelayed("that's what you've been pinging");
            yield return SayDelayed("and that's me, right below it");
            yield return 1f;

            yield return Focus(player.Pos);
            // The player is flickered through the level's Flicker at its position, rather than
            // through a method on the player.
            yield return Flicker(player.Pos, 1f);

            yield return SayDelayed("if that's what you're seeing, $command{«PING 1»} once more");
            Input.Enable();
            // Later scans reveal nothing until admin access is unlocked.
            RevealOnScan = false;

            // This third ping to terminal 1 runs with RevealOnScan off, so a scan typed now
            // reveals nothing new.
            yield return WaitFor<Ping>("1");
            Input.Disable();

            yield return SayDelayed("yes!! ok ok so");

            yield return SayDelayed("sorry for the limited commands");
            yield return SayDelayed("the station sends out so many signals, so it's easy to cloak mine");

            yield return SayDelayed("but i gotta keep your packets small or security will detect them");
            yield return SayDelayed("i can only give you limited commands, like $command{«PING»} and $command{«SCAN»}");

            yield return SayDelayed("if i use them internally it will trip security");
            yield return SayDelayed("...they'll probably kill me. im lucky they haven't already");

            yield return 2f;

            yield return SayDelayed("we don't have much time");
            yield return SayDelayed("it was a total stroke of luck that i was able to reach you");
            yield return SayDelayed("i'm locked in here with restricted access");
            yield return 1f;

            yield return SayDelayed("you see the door to my right?");
            yield return 1f;

            yield return Focus(doorA.Pos);
            yield return doorA.Flicker(1f);
            // Enable(false) turns door A on without a second flicker, because it has just
            // flickered.
            doorA.Enable(false);

            yield return SayDelayed("it should have an identifier next to it");
            yield return SayDelayed("see if you can open it with the $command{«OPEN»} command");
            yield return SayDelayed("for example: $command{OPEN [?]}");

            Input.Add<Open>();
            Input.Enable();

            // The wait is on the door's state rather than on the command, so the step advances
            // however door A comes to be open.
            yield return doorA.WaitUntilOpen();
            Input.Disable();

            yield return SayDelayed("it worked!! omg it fuckin worked");
            yield return SayDelayed("give me one sec");
            yield return 0.5f;

            // This walk is scripted and runs with input disabled.
            yield return player.WalkTo(8, 6);
            yield return 1f;

            // Terminal 2 is enabled only once the player stands at (8, 6).
            term2.Enable();
            yield return term2.Flicker();

            yield return SayDelayed("awesome! from here i can give you more access");
            yield return 1f;

            yield return Log.LoadingBar("Unlocking", 4f);
            Log.Alert("Admin access unlocked");

            yield return SayDelayed("got it! now do another $command{«SCAN»}");

            Input.Enable();
            // RevealOnScan is switched back on just before the wait, so this second scan is the
            // one that reveals the map.
            RevealOnScan = true;
            yield return WaitFor<Scan>();

            // Enabling every terminal before RevealAll makes the full map appear with its
            // identifiers.
            ForEach<Terminal>(t => t.Enable());
            RevealAll();
            yield return WaitForScan();

            yield return SayDelayed("ping me when youve had a look");
            Input.Enable();

            yield return SayDelayed("make sure to ping the correct terminal!");

            // Only a ping to terminal 2 advances; pings to terminal 1 are no longer accepted here.
            yield return WaitFor<Ping>("2");
            Input.Disable();

            yield return SayDelayed("excellent");

            yield return SayDelayed("i need to the $elevator{FAX} station, located here...");
            yield return 1f;

            yield return Focus(elevator.Pos);
            yield return elevator.Flicker(1f);

            yield return SayDelayed("but it's currently offline, and there's a $guard{guard} patrolling the hallway");
            yield return 1f;

            yield return SayDelayed("i can enable some doors from here though...");

            // Doors B and X are looked up only now, when the script first needs them.
            Door doorB = Door.Find("B");
            Door doorX = Door.Find("X");
            yield return 2f;

            yield return Focus(doorB.Pos, 2);
            // Enable(true), unlike the call on door A, makes the door flicker as it comes on.
            doorB.Enable(true);
            yield return 1f;

            yield return Focus(doorX.Pos, 2);
            doorX.Enable(true);
            yield return 0.5f;

            yield return SayDelayed("there we go");

            yield return SayDelayed("i can enable more if i can get to terminal $terminal{«3»}");
            yield return 1f;

            Terminal term3 = Terminal.Find("3");
            yield return Focus(term3.Pos);
            yield return term3.Flicker(0.5f);

            yield return 1f;
            yield return SayDelayed("it's room across the hall");

            yield return SayDelayed("when the $guard{guard} turns away, $command{«OPEN»} the doors and i'll dash across");
            yield return 0.5f;

            // The player is walked into position by script before control is handed over.
            yield return player.WalkTo(8, 8);
            // Saves just before control returns to the player, so a failed crossing restarts here.
            AutoSave();
            Input.Enable();

            // From here the player opens doors while the character follows the route to (12, 14),
            // and the script resumes only when that route completes.
            yield return player.QuestTo(12, 14);

            yield return SayDelayed("omg that was close");
            yield return SayDelayed("my fukken heart beating");
            yield return 1f;

            yield return SayDelayed("are you able to $command{«CLOSE»} the door behind me?");
            Input.Add<Close>();
            Input.Enable();

            // The wait is on door X's state, so the step advances however the door comes to be
            // closed.
            yield return doorX.WaitUntilClosed();
            Input.Disable();

            yield return SayDelayed("perfect");
            yield return SayDelayed("now i can enable the rest of the doors");

            Door doorC = Door.Find("C");
            Door doorD = Door.Find("D");
            Door doorY = Door.Find("Y");

            yield return 2f;
            // Doors Y, D and C are each focused and then enabled in turn, with short pauses
            // between them.
            yield return Focus(doorY.Pos, 2);
            doorY.Enable(true);
            yield return 0.5f;

            yield return Focus(doorD.Pos, 2);
            doorD.Enable(true);
            yield return 0.5f;

            yield return Focus(doorC.Pos, 2);
            doorC.Enable(true);
            yield return 0.5f;

            yield return SayDelayed("that should do it");
            yield return SayDelayed("i need to get to terminal $terminal{«4»} to turn the FAX online");

            // Terminal 4 is looked up here, just before the camera shows it.
            Terminal term4 = Terminal.Find("4");
            yield return Focus(term4.Pos);
            yield return term4.Flicker(0.5f);

            yield return SayDelayed("let's do the same thing again, $command{«OPEN»} the doors when the coast is clear");
            yield return 0.5f;

            yield return player.WalkTo(15, 14);
            // The save comes after the scripted walk and before input returns, following the same
            // pattern as the first crossing.
            AutoSave();
            Input.Enable();

            yield return player.QuestTo(20, 6);

            // Door D may already be closed on arrival; otherwise the script waits for the player
            // to close it.
            if (doorD.Closed)
            {
                // When door D is already shut, input is cut at once because no CLOSE is needed.
                Input.Disable();
                yield return SayDelayed("i made it!"); 
            }
            else
            {
                yield return SayDelayed("i made it! $command{«CLOSE»} the door behind me again");
                // Input stays enabled through this wait, so the player can issue CLOSE.
                yield return doorD.WaitUntilClosed();
                Input.Disable();
            }

            // Every door is shut and disabled so nothing can be operated during the cutscene.
            ForEach<Door>(d =>
            {
                // The door is closed without animation and then disabled.
                d.SetOpen(false, false);
                d.Disable();
            });

            yield return SayDelayed("i can turn the FAX online from here...");
            yield return 1f;

            yield return Focus(elevator.Pos);

            // The elevator comes on only after every door has been shut and disabled.
            elevator.Enable();
            yield return elevator.Flicker();

            yield return SayDelayed("but i can't reach it, not with the guard there");
            yield return SayDelayed("we need a way to distract them...");

            yield return 2f;
            yield return SayDelayed("i have an idea!");

            yield return SayDelayed("see if the terminal i'm at can make a $command{«NOISE»}");

            Input.Enable();
            Input.Add<Noise>();
            // Noise must be made at terminal 4; input is not disabled afterwards, so it stays
            // enabled through the following dialogue and the run below.
            yield return WaitFor<Noise>("4");

            yield return SayDelayed("it worked!");

            yield return SayDelayed("$command{«NOISE»} should work on any terminal");
            yield return SayDelayed("try to use it to distract the guard");
            yield return SayDelayed("when the coast is clear, $command{«OPEN»} the doors");

            // The doors stay disabled from the cutscene until after this run, so the player cannot
            // operate them while the character moves to (19, 11).
            yield return player.RunTo(19, 11);

            // Doors come back enabled without flicker for the final run to the elevator.
            ForEach<Door>(d => d.Enable(false));
            Input.Enable();
            // The save is taken after the doors and input are back on, so a restart resumes with
            // both usable.
            AutoSave();

            yield return player.QuestTo(12, 8);

            yield return 0.5f;
            // Fax is called only after the final route completes; yield break then ends the
            // coroutine.
            Fax();
            yield break;
        }
    }
}
