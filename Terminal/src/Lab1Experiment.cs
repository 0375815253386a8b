/*
 * Plays the opening experiment scene as one long scripted coroutine, then hands control to the
 * player for the exit. RunLevel drives the story through actor moves, delays, focus effects and
 * dialogue. It writes a few fields, namely beam length, the flicker and done flags and wave size,
 * that PostRender reads each frame to draw a beam between two emitters and a square wave around
 * the centre cell (13, 11). These fields are the only state the two methods share, so RunLevel
 * must reset them for the drawing to stop. Input is held off until the exit door has been enabled
 * near the end.
 */
using Gaia.Engine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Terminal
{
    public class Lab1Experiment : Level
    {
        /// <summary>
        /// Number of beam cells drawn out from each emitter; RunLevel grows it from 0 to 3 and sets
        /// it back to 0 once the beam is spent.
        /// </summary>
        int beamLength = 0;
        /// <summary>
        /// While set, PostRender swaps the beam to the specimen colour on flicker frames.
        /// </summary>
        bool beamFlicker = false;
        /// <summary>
        /// Once set, the emitters are drawn in wall colour instead of beam colour.
        /// </summary>
        bool beamDone = false;
        /// <summary>
        /// This emitter's beam runs down column 13 toward the centre; at beamLength 3 it fills rows
        /// 8 to 10.
        /// </summary>
        Point2 beamD = new Point2(13, 7);
        /// <summary>
        /// This emitter's beam runs up, filling rows 14 to 12 at length 3, so row 11 stays a gap
        /// that PostRender fills only on flicker frames.
        /// </summary>
        Point2 beamU = new Point2(13, 15);
        /// <summary>
        /// Distance from the centre to the square wave's edge; 0 means no wave is drawn.
        /// </summary>
        int waveSize = 0;

        public Lab1Experiment()
          : base("lab1_experiment")
        {
        }

        public override IEnumerator RunLevel()
        {
            AddWareCommands();
            Input.Disable();

            Player player = Find<Player>();
            Specimen specimen = Find<Specimen>();
            Hunter hunter = Find<Hunter>();
            Guard g1 = Guard.Find("G1");
            Guard g2 = Guard.Find("G2");
            Guard g3 = Guard.Find("G3");
            TallDoor doorX = TallDoor.Find("X");
            TallDoor doorY = TallDoor.Find("Y");
            Door doorA = Door.Find("A");
            Elevator fax1 = Find<Elevator>();
            // This takes any elevator other than fax1. The swap below then makes fax1 the leftmost
            // of the two, which the hunter leaves by, while the specimen leaves by elev2 and the
            // final Fax goes through it.
            Elevator elev2 = Find<Elevator>((Elevator e) => (e != fax1));
            if (fax1.X > elev2.X)
                Calc.Swap(ref fax1, ref elev2);

            // Quests wait for a GO cue until this is switched off before the exit quest.
            player.WaitForCue = true;

            // Start off enabled, without a flicker.
            ForEach<Symbolled>((s) => s.Enable(false));
            // Doors start disabled and guards stand still with no vision shown, so the scene plays
            // untouched; the hunter stays hidden until FlickerIn.
            ForEach<Door>((d) => d.Disable());
            ForEach<TallDoor>((d) => d.Disable());
            ForEach<Guard>((g) => { g.ShowVision = false; g.StopAll(); });
            hunter.Disable();

            // Only a region is revealed at first; the full reveal comes after the player has run
            // in.
            yield return RevealScan(3, 16, 20, 18);

            yield return SayDelayed("this is it, we found the lab!");
            yield return 0.5f;

            yield return player.RunTo(9, 17);
            yield return SayDelayed("there's $specimen{X}!!!");
            yield return 0.25f;

            yield return RevealAllScan();
            yield return SayDelayed("no no no no they're already starting");

            yield return 1.5f;

            fax1.Flicker(1);

            yield return FlickerIn(hunter);

            yield return 0.5f;

            doorX.SetOpen(true, false);

            yield return 0.75f;

            yield return hunter.WalkTo(5, 11);

            doorX.SetOpen(false, false);

            yield return 1.0f;

            yield return g1.RunTo(11, 11);
            yield return 0.75f;
            // The specimen and guard 1 shift one cell right together, and guard 1 steps back left
            // once the beam has fired.
            specimen.Pos += Point2.Right;
            g1.Pos += Point2.Right;
            // Only g3's move is waited on, so the three guards move at the same time with short
            // gaps between their starts.
            g2.MoveTo(new Point2(15, 7), 4.5f, true);
            yield return 0.25f;
            g1.MoveTo(new Point2(9, 11), 4.5f, true);
            yield return g3.MoveTo(new Point2(15, 15), 4.5f, true).Wait();
            yield return 1.0f;

            // Each pass focuses both emitters at once, since only the second Focus is yielded; the
            // second argument rises 3, 4, 5 over the three passes.
            for (int i = 0; i < 3; ++i)
            {
                Focus(beamD, 3 + i);
                yield return Focus(beamU, 3 + i);
            }

            beamFlicker = true;
            yield return 0.1f;

            // Grows the beam one cell per 0.1 delay; after three steps the two halves stop one
            // cell short of the centre.
            while (beamLength < 3)
            {
                yield return 0.1f;
                ++beamLength;
            }

            specimen.DoXAnim = true;

            g1.Pos += Point2.Left;

            // Three full waves, each expanding from 1 to 10 before it resets.
            for (int i = 0; i < 3; ++i)
                yield return WaveScan();

            // Flickers every cell of the beam column, rows 7 to 15 at x 13.
            for (int y = beamD.Y; y <= beamU.Y; ++y)
                Flicker(new Point2(beamD.X, y), 0.5f);

            yield return 0.5f;

            // Clearing the length and flicker stops the beam being drawn past the emitters, and
            // beamDone turns the emitters wall coloured. The specimen drops its X animation and
            // takes the wall colour until it is recoloured before the hunt.
            beamLength = 0;
            beamFlicker = false;
            beamDone = true;
            specimen.DoXAnim = false;
            specimen.Color = Colors.Wall;
            specimen.Char = Chars.Specimen;

            yield return WaveScan();

            g2.MoveTo(new Point2(17, 9), 4.5f, true);
            yield return 0.25f;
            yield return g3.MoveTo(new Point2(17, 13), 4.5f, true).Wait();
            yield return 1.0f;

            g1.SetEmote(Chars.EmoteQuestion, Colors.Alert);
            yield return 0.5f;
            yield return g1.WalkTo(g1.X + 2, g1.Y);
            yield return 1.0f;
            specimen.DoXAnim = true;
            specimen.Color = Colors.Specimen;
            yield return 0.5f;

            // The hunt runs as its own routine so this script can act while it goes. The script
            // polls each frame until g1 dies, then makes g2 and g3 flee and sends the player off,
            // and only then joins the hunt through Wait.
            var huntDown = Routines.Run(specimen.HuntDown(g1, g2, g3));
            while (g1.Alive)
                yield return null;

            player.SetEmote(Chars.EmoteExclaim, Colors.Error);
            yield return 0.75f;

            Flee(g2);
            yield return 0.25f;

            Say("NO!!");

            Flee(g3);
            player.MoveTo(17, 17, 3.5f, true);

            yield return huntDown.Wait();

            player.ClearEmote();

            yield return specimen.MoveTo(19, 11, 15, true).Wait();
            yield return 0.5f;

            // Door Y flickers and is then destroyed rather than opened, clearing the way for the
            // specimen's move to (21, 11).
            yield return doorY.Flicker(0.25f);
            doorY.Destroy();

            yield return 0.5f;

            yield return specimen.MoveTo(21, 11, 15, true).Wait();
            yield return 0.5f;

            yield return FlickerOut(specimen, elev2);

            yield return 1f;

            hunter.Pos += Point2.Left;

            yield return 0.5f;

            doorX.SetOpen(true, false);
            yield return 1.0f;
            yield return hunter.WalkTo(2, 11);
            yield return 0.5f;

            yield return FlickerOut(hunter, fax1);

            yield return 1.0f;

            doorA.Enable(true);

            yield return SayDelayed("open it open it OPEN IT");

            // Input returns and cues are cleared only now, so the exit quest to (17, 13) runs
            // without waiting for GO.
            Input.Enable();
            player.WaitForCue = false;

            yield return player.QuestTo(17, 13);

            yield return SayDelayed("they're gone");

            yield return SayDelayed("those fucking fools did it");

            yield return player.WalkTo(19, 11);

            yield return SayDelayed("we lost a beautiful soul and now we're all gonna fucking die");

            yield return 1.5f;

            yield return SayDelayed("it's all over");

            yield return 1.0f;

            yield return player.WalkTo(21, 11);

            yield return 1.0f;

            // Faxes through elev2, the right-hand elevator the specimen left by.
            Fax(elev2);

            IEnumerator FlickerIn(Actor actor)
            {
                yield return Focus(actor.Pos);
                actor.Enable(true);
            }

            // Raises waveSize from 1 to 10, one step per 1/30 delay, so each wave takes 10/30 in
            // all. It then sets waveSize back to 0 so PostRender stops drawing the ring.
            IEnumerator WaveScan()
            {
                while (waveSize < 10)
                {
                    ++waveSize;
                    yield return 1f / 30f;
                }
                waveSize = 0;
            }

            void Flee(Guard g)
            {
                // The guards were stopped at the start, not disabled; Enable keeps them enabled as
                // they flee.
                g.Enable();
                g.FleeFrom(specimen);
                g.SetEmote(Chars.EmoteExclaim, Colors.Error);
            }

            // Puts the actor on the elevator's cell first so the focus lands there, and disables
            // the actor only after the focus ends.
            IEnumerator FlickerOut(Actor actor, Elevator elev)
            {
                actor.Pos = elev.Pos;
                elev.Flicker(0.8f);

                yield return Focus(actor.Pos, 5);
                actor.Disable();
            }
        }

        public override void PostRender()
        {
            Point2 center = new Point2(13, 11);
            // A spent beam is drawn in wall colour, otherwise in beam colour.
            Color4 beamColor = beamDone ? Colors.Wall : Colors.Beam;

            // As a local function, BeamCol reads beamColor from the enclosing method, so it uses
            // the colour reassigned for the wave below. Cells off the map are skipped, which
            // matters at waveSize 10, where the ring spans x 3 to 23 and y 1 to 21.
            void BeamCol(int x, int y)
            {
                if (x < 0 || y < 0 || x >= Width || y >= Height)
                    return;
                View.SetColor(x, y, beamColor);
            }

            // On flicker frames the beam turns specimen coloured, and once it is fully grown the
            // empty centre cell gets the beam colour so the two halves join.
            if (beamFlicker && Time.Flicker(0.1f))
            {
                beamColor = Colors.Specimen;
                if (beamLength >= 3)
                    View.SetColor(center, Colors.Beam);
            }

            // The beam is hidden until the map is revealed at the upper emitter's cell.
            if (IsRevealed(beamD.X, beamD.Y))
            {
                View.Set(beamD, Chars.BeamD, beamColor);
                View.Set(beamU, Chars.BeamU, beamColor);
                for (int d = 1; d <= beamLength; ++d)
                {
                    View.Set(beamD.X, beamD.Y + d, Chars.Beam, beamColor);
                    View.Set(beamU.X, beamU.Y - d, Chars.Beam, beamColor);
                }
            }

            // Draws the top and bottom rows, then the left and right columns, of the square at
            // distance waveSize from the centre, so corner cells are set twice.
            if (waveSize > 0)
            {
                beamColor = Time.Flicker(0.1f) ? Colors.Beam : Colors.Specimen;
                for (int x = center.X - waveSize; x <= center.X + waveSize; ++x)
                {
                    BeamCol(x, center.Y - waveSize);
                    BeamCol(x, center.Y + waveSize);
                }
                for (int y = center.Y - waveSize; y <= center.Y + waveSize; ++y)
                {
                    BeamCol(center.X - waveSize, y);
                    BeamCol(center.X + waveSize, y);
                }
            }
        }
    }
}
