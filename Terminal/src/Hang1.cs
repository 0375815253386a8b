/*
 * Scripts hang1, the Hunter's final confrontation. The player gets Shoot, and the Hunter advances
 * in three stages; each stage runs HunterApproach, which stops early if the Hunter is shot, then
 * ShotByGun, which moves the Hunter two cells along the firing gun's direction and disables that
 * gun. After the third shot the Hunter is recolored as a wall, the Specimen stops carrying the
 * player, dashes through door X and comes back. DrawStranger marks the cell where PostRender draws
 * the Stranger meanwhile, and the level ends by faxing through the rightmost elevator.
 */
using Gaia.Engine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Terminal
{
    public class Hang1 : Level
    {
        public Hang1() : base("hang1") { }

        /// <summary>
        /// Null means nothing extra is drawn; while set, PostRender draws the Stranger at this cell
        /// on every render.
        /// </summary>
        public Point2? DrawStranger;

        public override IEnumerator RunLevel()
        {
            AddHangCommands();

            Input.Disable();

            ForEach<Symbolled>(s => s.Enable(false));

            TallDoor doorX = TallDoor.Find("X");
            doorX.Disable();

            Hunter.Disable();

            Specimen.InitCarryPos();

            yield return RevealAllScan();
            yield return SpecSay("We're nearly there.");
            yield return Specimen.RunTo(x: 20, y: 12);
            yield return 0.1f;
            // Puts the carried character on the cell below the Specimen once it has stopped at
            // (20, 12).
            Specimen.CarryPos = Specimen.Pos + Point2.Down;
            yield return SpecSay("It's disabled.");
            yield return SpecSay("They'll be here any second...");

            yield return 1f;

            yield return SpecSay("This will be crude, but I'm out of ideas.");
            yield return SpecSay("Can you try $command{«SHOOT»} on these tramsmitters?");

            // Shoot is added only now, and the script waits for its first use before the Hunter is
            // enabled.
            Input.Add<Shoot>();
            Input.Enable();
            yield return WaitFor<Shoot>();

            yield return 1f;
            yield return SpecSay("It worked! That might be enough.");
            yield return Focus(Hunter.Pos, 8);
            Hunter.Enable(true);
            yield return 1f;
            yield return Log.LoadingBar("ADDR%0B0#98*", 2f, null, Colors.Error);
            Log.Warning("com frequency has been intercepted");
            yield return 1f;
            yield return HuntSay("END OF THE ROAD, PET");

            AutoSave();

            yield return 2f;

            // Each approach either ends early because the Hunter was shot, or runs to its end and
            // disconnects; ShotByGun then needs a gun within one column of the Hunter.
            yield return HunterApproach(0.9f);
            yield return ShotByGun();

            yield return HuntSay("OH");
            yield return HuntSay("A NOBLE EFFORT");

            yield return 1f;
            yield return HunterApproach(0.75f);
            yield return ShotByGun();
            
            yield return HuntSay("SP");
            yield return HuntSay("S PARE ME THESE TTRICKKS");

            yield return HunterApproach(0.5f);
            yield return ShotByGun();
            
            yield return 1f;
            yield return HuntSay("I WILL K ILL YOU");
            yield return 0.5f;
            yield return HuntSay("L IKE I KILED THE OTH");
            yield return 1f;

            yield return Hunter.Flicker();
            Hunter.Color = Colors.Wall;

            yield return 1f;
            yield return SpecSay("I'm sorry.");
            yield return SpecSay("For making you do that.");
            yield return 1f;

            yield return SpecSay("The door is still locked down.");
            yield return Specimen.WalkTo(x: 17, y: 12);
            yield return 1f;

            // Draw stranger on the teleporter to say a final bye to the player
            DrawStranger = Specimen.Pos + Point2.Down;
            Specimen.CarryingPlayer = false;
            yield return 1f;
            yield return Specimen.RunTo(x: 13, y: 12);
            
            yield return Specimen.Flicker();
            yield return SpecSay("I hate doing this.");
            yield return SpecSay("But I cannot let us die here.");

            yield return 1f;

            yield return Focus(Specimen.Pos, 4);
            Specimen.DoXAnim = true;

            yield return 1f;
            // The speed of 20 makes this a dash, and getClosest ends it in front of doorX, which is
            // then destroyed.
            yield return Specimen.MoveTo(20, 12, 20f, true);
            doorX.Destroy();
            yield return Specimen.Flicker();

            yield return 2f;
            Specimen.DoXAnim = false;
            Specimen.Char = Chars.Specimen;
            yield return Specimen.Flicker();

            yield return 1f;
            yield return Specimen.RunTo(x: 17, y: 12);
            yield return 0.5f;

            // Clearing the field stops PostRender from drawing the Stranger.
            DrawStranger = null;

            Specimen.InitCarryPos();
            yield return 0.5f;
            yield return Specimen.RunTo(x: 22, y: 12);
            yield return 0.5f;

            // Sorted by X descending, so index 0 is the rightmost elevator; with elevators at X 5
            // and 22, the fax goes to the one at 22. At least one Elevator must exist or the index
            // throws.
            var fax_list = new List<Elevator>(FindAll<Elevator>());
            fax_list.Sort((a, b) => b.X.CompareTo(a.X));
            Fax(fax_list[0]);
        }

        IEnumerator ShotByGun()
        {
            // Picks a gun whose column is within one of the Hunter's; the result is used with no
            // null check, so a matching gun must exist.
            var gun = Find<Gun>(g => Math.Abs(g.X - Hunter.X) <= 1);
            // The Hunter is pushed two cells along gun.Dir with a short pause between, then
            // flickers; with Dir (1, 0) and the Hunter at (19, 12), it ends at (21, 12).
            Hunter.Pos += gun.Dir;
            yield return 0.05f;
            Hunter.Pos += gun.Dir;
            yield return Hunter.Flicker(0.25f);
            gun.Disable();
        }

        IEnumerator HunterApproach(float rate)
        {

            // mov is polled each frame; IsRunning turning false means the approach ran to its end
            // without a shot.
            var mov = Hunter.ApproachMenacingly(19, 12, rate);

            while(mov.IsRunning)
            {
                // WasShot is reset so the next HunterApproach does not end at once on a stale
                // flag; StopAll halts the approach before yield break returns to the caller, which
                // then runs ShotByGun.
                if (Hunter.WasShot)
                {
                    Hunter.StopAll();
                    Hunter.WasShot = false;
                    yield break;
                }
                yield return null;
            }

            // Reached only if the approach finished unshot: the Hunter speaks and Disconnect is
            // called.
            yield return HuntSay("NOW COME");
            yield return HuntSay("THERE IS WORK TO BE DONE");
            yield return 2f;

            Disconnect();
        }

        public override void PostRender()
        {
            if(DrawStranger.HasValue)
            {
                // Overwrites that cell of the View with the Stranger character in the carried
                // color.
                View.Set(DrawStranger.Value, Chars.Stranger, Colors.StrangerCarried);
            }

        }

    }
}
