/*
 * Scripts the quar5_specimen level, a mostly scripted scene in which guards and a hunter arrive
 * from the corridor, take the specimen and leave by the elevator. Two local coroutines, Arrive and
 * Depart, bring actors in at a fixed corridor tile and send them off at the elevator; the hidden
 * guard2, guard3 and hunter enter only through Arrive. Moves started without yield run alongside
 * the following steps. Input opens briefly for the door quest with Open, then again from the end
 * of the fight onward, ending in a choice loop where Go leads to Fax and Stop to a farewell and
 * Disconnect.
 */
using System.Linq;
using System.Collections;
using Gaia.Engine;
using static Terminal.Chars;
using static Terminal.Colors;

namespace Terminal {
    /// <summary>
    /// RunLevel for level quar5_specimen
    /// </summary>
    public class Quar5Specimen : Level {

        public Quar5Specimen() : base("quar5_specimen") {}

        public override IEnumerator RunLevel() {
            // get everyone in position
            Input.Disable();
            var player = Find<Player>();
            var specimen = Find<Specimen>();
            var elevator = Find<Elevator>();
            var terminal1 = Terminal.Find("1");
            var doorA = Door.Find("A");
            var doorB = Door.Find("B");
            var doorC = Door.Find("C");
            var guard1 = Guard.Find("G1");
            var guard2 = Guard.Find("G2");
            var guard3 = Guard.Find("G3");
            var hunter = Find<Hunter>();

            // bring an actor in from the corridor
            IEnumerator Arrive(Actor actor) {
                // Places the actor on the corridor tile (21,11) and moves focus there before
                // enabling it, so it appears where the view already is; the final WalkTo of the
                // script heads for the same tile.
                actor.SetPos(21, 11);
                yield return Focus(actor.Pos);
                actor.Enable(true);
            }

            // send an actor off in the elevator
            IEnumerator Depart(Actor actor) {
                // Snaps the actor onto the elevator; the elevator flicker is started without
                // yield, so it runs while focus moves, and the actor is hidden only after Focus
                // finishes.
                actor.Pos = elevator.Pos;
                elevator.Flicker(0.8f);
                yield return Focus(actor.Pos, 5);
                actor.Disable();
            }

            // Terminal 1 stays hidden until the dialogue below, and FlipHacking is set ahead of
            // its later Hack.
            terminal1.Disable();
            terminal1.FlipHacking = true;
            // The hunter and the two extra guards start hidden; each is shown only by Arrive.
            hunter.Disable();
            guard2.Disable();
            guard3.Disable();

            // map
            yield return RevealScan(2,9, 22,13);

            // player quest 1
            yield return player.RunTo(15, 12);
            yield return player.WalkTo(10, 12);
            yield return player.RunTo(5, 12);
            yield return 0.5f;

            // turn on the terminal and do some dialog
            terminal1.Enable(true);
            yield return SayDelayed("that was scary");
            yield return SayDelayed("these are the specimen cells");
            yield return SayDelayed("they should be in one of these");
            yield return SayDelayed("gimme a sec...");
            
            // cell scan
            yield return 2f;
            yield return RevealAllScan();
            player.SetEmote(EmoteExclaim, Alert);
            yield return SayDelayed("omg it's them");

            // player quest 2
            yield return player.RunTo(10, 10);
            player.ClearEmote();
            yield return 1f;

            // specimen quest 1
            specimen.SetEmote(EmoteQuestion, Colors.Specimen);
            yield return 2f;
            specimen.ClearEmote();
            yield return specimen.MoveTo(10, 8, 1f, getClosest: true).Wait();
            yield return 1f;
            player.SetEmote(EmoteHeart, Colors.Stranger);
            specimen.SetEmote(EmoteHeart, Colors.Specimen);
            yield return 3f;
            guard2.ShowVision = false;
            yield return Arrive(guard2);
            specimen.ClearEmote();
            player.SetEmote(EmoteExclaim, Alert);
            yield return 1f;
            yield return guard2.WalkTo(21, 10);
            // The player's retreat is started without waiting, so guard3 arrives and walks in
            // while the player moves; playerMove.Wait() at the end of this beat then blocks until
            // the retreat is done.
            var playerMove = player.MoveTo(new Point2(5, 12), 5.25f, getClosest: true);
            guard3.ShowVision = false;
            yield return Arrive(guard3);
            yield return 1f;
            yield return guard3.WalkTo(21, 12);
            guard2.MoveTo(18, 10, 2f, getClosest: true);
            yield return .25f;
            guard3.MoveTo(18, 12, 2f, getClosest: true);
            yield return playerMove.Wait();
            
            // player quest 3
            player.ClearEmote();
            // Say is not yielded, unlike SayDelayed elsewhere, so only the half-second pause
            // separates the line from the hack.
            Say("shit shit someone's coming");
            yield return .5f;
            yield return terminal1.Hack();
            doorA.Enable(true);

            // Input is open only for this quest, with Open added, and is disabled again right
            // after so the fight plays without commands.
            Input.Enable();
            Input.Add<Open>();
            yield return player.QuestTo(4, 10, 4, 7);
            Input.Disable();
            doorA.SetOpen(false, false);

            // fight
            yield return Arrive(hunter);
            yield return 1f;
            yield return hunter.WalkTo(15, 11);
            yield return .5f;
            hunter.SetEmote(EmoteQuestion, Colors.Hunter);
            player.MoveTo(5, 8, 2f, getClosest: true);
            yield return 1f;
            hunter.ClearEmote();
            yield return .5f;
            yield return hunter.WalkTo(13, 11);
            yield return 1f;
            yield return hunter.Flicker(0.5f);
            // Guard1 flickers at its position before being disabled, and the blood splatter reads
            // that same position afterwards.
            yield return Flicker(guard1.Pos, 0.1f);
            guard1.Disable();
            BloodSplatter(guard1.Pos, 10, 0f);
            yield return 1f;
            guard2.MoveTo(9, 10, 3.5f, getClosest: true);
            yield return .1f;
            yield return guard3.WalkTo(13, 10);
            yield return guard3.RunTo(11, 10);
            yield return hunter.WalkTo(10, 11);
            yield return hunter.WalkTo(10, 10);
            yield return specimen.RunTo(10, 6);
            yield return .5f;
            doorB.SetOpen(true, true);
            yield return .5f;
            yield return hunter.WalkTo(10, 7);
            yield return .5f;
            var hunterMove = hunter.MoveTo(10, 11, 2f, getClosest: true);

            // Each frame the specimen is set one tile Up from the hunter, so it is carried along;
            // the assignment after the loop repeats this once more, because the loop can end after
            // the hunter's last step without another update. For example, if the hunter finishes
            // at (10,11), the specimen ends at (10,11) + Point2.Up.
            while(hunterMove.IsRunning) {
                specimen.Pos = hunter.Pos + Point2.Up;
                yield return null;
            }
            specimen.Pos = hunter.Pos + Point2.Up;
            yield return .25f;
            // The specimen moves to the hunter's Right side before the second carry toward x = 20,
            // which uses the same loop-then-assign pattern.
            specimen.Pos = hunter.Pos + Point2.Right;
            yield return guard2.RunTo(9, 11);
            yield return guard2.RunTo(11, 12);
            yield return .25f;
            guard3.MoveTo(21, 10, 3.5f, getClosest: true);
            guard2.MoveTo(21, 12, 3.5f, getClosest: true);
            hunterMove = hunter.MoveTo(20, 11, 3.5f, getClosest: true);
            while(hunterMove.IsRunning) {
                specimen.Pos = hunter.Pos + Point2.Right;
                yield return null;
            }
            specimen.Pos = hunter.Pos + Point2.Right;
            yield return .5f;
            // Routines.Run starts the specimen's and guard2's departures without waiting, one
            // second apart, so they overlap; guard3's Depart is yielded, so the script waits for
            // it before the hunter steps Right and leaves last.
            Routines.Run(Depart(specimen));
            yield return 1f;
            Routines.Run(Depart(guard2));
            yield return 1f;
            yield return Depart(guard3);
            yield return .25f;
            hunter.Pos += Point2.Right;
            yield return .5f;
            yield return Depart(hunter);
            Input.Enable();
            yield return player.QuestTo(4, 8, 5, 12);
            yield return SayDelayed("nonono no NO");
            yield return SayDelayed("i'm too late");
            yield return 1f;
            yield return player.RunTo(12, 10);
            yield return .5f;
            yield return player.Flicker();
            yield return .5f;
            yield return SayDelayed("is this working?");
            yield return SayDelayed("i hijacked the com from the guard... or what's left of them");
            yield return SayDelayed("now can message you without being at a terminal");
            yield return .25f;
            yield return player.RunTo(12, 11);
            yield return SayDelayed("we m");
            yield return SayDelayed("we might still be able to save $specimen{X}");
            yield return SayDelayed("and stop the experiment");
            yield return SayDelayed("but i have to get to the laboratory");
            yield return .5f;
            yield return SayDelayed("this is not gonna be easy, but i can grant you more commands");
            yield return SayDelayed("you can use  $command{«GO»} to tell me when to go");
            Input.Add<Go>();
            yield return SayDelayed("and $command{«STOP»} to tell me when to stop");
            Input.Add<Stop>();
            yield return SayDelayed("i know i'm asking lots of you...");
            yield return SayDelayed("but i made a promise to $specimen{X} and");
            yield return SayDelayed("and i cant let this happen. they deserve better");
            yield return 1f;
            yield return SayDelayed("so give me a $command{«GO»} if you want to stick this through");
            // The save lands after Go and Stop are granted and right before the choice loop.
            AutoSave();
            // Input.Command is polled once per frame: any command other than Go or Stop keeps the
            // loop waiting, Go leaves it, and Stop plays the farewell and calls Disconnect.
            while(!(Input.Command is Go)) {
                if(Input.Command is Stop) {
                    yield return SayDelayed("i see");
                    yield return SayDelayed("you've done more than enough");
                    yield return SayDelayed("thank you");
                    yield return 1f;
                    yield return SayDelayed("i'll see the rest of this through on my own");
                    yield return SayDelayed("safe travels, stranger");
                    yield return 3f;
                    Disconnect();
                }
                yield return null;
            }
            yield return SayDelayed("ok");
            yield return SayDelayed("i don't know who you are");
            yield return SayDelayed("but i trust you. lets fuckin do this");
            yield return player.WalkTo(21, 11);
            yield return 1f;
            
            Fax();
        }
    }
}
