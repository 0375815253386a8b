/*
 * Scripts hang2, a defence wave: the Specimen runs to (12, 17) and hacks terminal 1 in the
 * background while guards appear one by one at elevators and ambush that cell. Elevators are split
 * by height into left, centre and right groups, and the right group stays disabled until the hack
 * finishes. The level ends only once the hack is done and no guard is alive; the Specimen then
 * runs to the first right elevator and is faxed through it.
 */
using Gaia.Engine;
using System.Collections;
using System.Collections.Generic;

namespace Terminal
{
    public class Hang2 : Level
    {
        public Hang2() : base("hang2") { }

        public override IEnumerator RunLevel()
        {
            AddHangCommands();

            Input.Disable();

            ForEach<Symbolled>(s => s.Enable(false));

            // Every guard starts disabled with its vision hidden; the spawn loop below enables
            // each one in turn.
            var guards = new List<Guard>(FindAll<Guard>());
            foreach (var g in guards)
            {
                g.ShowVision = false;
                g.Disable();
            }

            var elevators = new List<Elevator>(FindAll<Elevator>());
            elevators.Sort((a, b) => a.X.CompareTo(b.X));

            var left_elevators = new List<Elevator>();
            var right_elevators = new List<Elevator>();
            var center_elevators = new List<Elevator>();

            foreach (var e in elevators)
            {
                // Groups by Y: below 8 is left, above 14 is right, 8 to 14 is centre; for example,
                // Y 5 goes left, Y 10 goes centre and Y 20 goes right. Each group keeps the X
                // order from the sort.
                if (e.Y < 8)
                    left_elevators.Add(e);
                else if (e.Y > 14)
                    right_elevators.Add(e);
                else
                    center_elevators.Add(e);
            }

            var term1 = Terminal.Find("1");
            term1.Symbol = null;

            right_elevators.ForEach((f) => f.Disable());

            // Intro cinematic
            Specimen.InitCarryPos();
            yield return RevealAllScan();
            yield return SpecSay("We're here!");
            yield return Specimen.RunTo(x: 12, y: 11);
            var door = Door.Find("B");
            // Door B is shut once the Specimen has passed (12, 11) and before it reaches (12, 17).
            door.SetOpen(false, false);
            yield return Specimen.RunTo(x: 12, y: 17);
            yield return SpecSay("I just need to hack into the escape pods.");
            yield return SpecSay("Please buy us time.");

            Input.Enable();

            AutoSave();

            yield return 1f;

            // Run starts the hack as a separate routine, so the guard spawns below go on while it
            // progresses; it is awaited only after the loop.
            var terminal_hack = Routines.Run(term1.Hack());

            // Twelve spawn slots: left needs at least three elevators and centre at least two, or
            // these indexes throw.
            var enemy_positions = new List<Elevator>();
            enemy_positions.Add(left_elevators[0]);
            enemy_positions.Add(left_elevators[2]);
            enemy_positions.Add(left_elevators[1]);
            enemy_positions.Add(center_elevators[0]);
            enemy_positions.Add(center_elevators[1]);

            enemy_positions.Add(left_elevators[0]);
            enemy_positions.Add(left_elevators[2]);
            enemy_positions.Add(left_elevators[1]);
            enemy_positions.Add(center_elevators[0]);
            enemy_positions.Add(center_elevators[1]);

            enemy_positions.Add(center_elevators[0]);
            enemy_positions.Add(center_elevators[1]);

            for (int i = 0; i < guards.Count; i++)
            {
                var g = guards[i];
                // Guard i uses slot i % 12, so a thirteenth guard reuses slot 0.
                g.Pos = enemy_positions[i % enemy_positions.Count].Pos;

                yield return Focus(g.Pos, 3);

                g.Enable(true);

                yield return 0.25f;

                g.Ambush(new Point2(x: 12, y: 16));

                // The gap shrinks by a quarter per guard: 6 after guard 0, 5 after guard 4, 3
                // after guard 12.
                yield return 6f - i * 0.25f;
            }

            yield return terminal_hack.Wait();

            right_elevators.ForEach((f) =>
            {
                f.Enable();
                f.Flicker();
            });

            // Checked each frame; an empty guard list counts as none alive.
            while (Guards_Alive(ref guards))
            {
                yield return null;
            }

            yield return SpecSay("I got it!");

            yield return 0.25f;

            // right_elevators[0] is the right-group elevator with the smallest X; the Specimen
            // stops one Point2.Up from it.
            yield return Specimen.RunTo(right_elevators[0].Pos + Point2.Up);

            yield return 0.25f;

            Fax(right_elevators[0]);
        }

        static bool Guards_Alive(ref List<Guard> guards)
        {
            foreach (var guard in guards)
            {
                if (guard.Alive)
                    return true;
            }

            return false;
        }
    }
}
