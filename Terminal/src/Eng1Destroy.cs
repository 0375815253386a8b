/*
 * Runs the engine-core scene as one long coroutine plus per-frame drawing. RunLevel plays the
 * farewell, then polls Input.Command each frame. GO hands control to BlowUp, which hacks the
 * terminal, fills the screen with junk spreading from the player and disconnects. Two STOPs lead
 * instead to the reversal scene, which ends with the specimen carrying the player. Both paths
 * share the animation fields: scripts set only target speeds, Update moves the speeds and steps
 * the arrows, and PostRender draws pulses, arrows, overlay and wave ring.
 */
using System.Collections;
using Gaia.Engine;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Terminal
{
	public class Eng1Destroy : Level
	{
		/// <summary>
		/// Stepped in Update once per 1/arrowSpeed and used by modulo to index the arrow and
		/// diamond tables. It is reset to 0 whenever arrowSpeed is 0.
		/// </summary>
		int arrowOffset = 0;
		float arrowTimer = 0;
		/// <summary>
		/// Scripts write only the *Target fields. Update moves arrowSpeed and pulseSpeed toward
		/// them with Calc.Approach.
		/// </summary>
		float arrowSpeed = 0;
		float arrowSpeedTarget = 0;
		float pulseTimer = 0;
		float pulseSpeed = 0;
		float pulseSpeedTarget = 0;
		/// <summary>
		/// Radius of the beam ring drawn by RenderWave. Wave steps it from 1 to 12, and 0 means no
		/// ring.
		/// </summary>
		int waveSize = 0;
		/// <summary>
		/// Junk glyphs written by BlowUp. They are copied over the view only while drawOverlay is
		/// true.
		/// </summary>
		ViewTile[,] overlay;
		bool drawOverlay = false;

		/// <summary>
		/// Assigned at the start of RunLevel. BlowUp and PostRender both read it.
		/// </summary>
		Terminal term;

		public Eng1Destroy() : base("eng1_destroy")
		{
			// MaxW by MaxH matches the grid the BlowUp loops fill and the overlay draw loop reads.
			overlay = new ViewTile[MaxW, MaxH];
		}

		public override IEnumerator RunLevel()
		{
			AddEngCommands();
			Input.Disable();
			term = Find<Terminal>();
			ForEach(s => s.Enable(false));

			// Disabled after the ForEach enable pass, so the specimen and the terminal stay hidden
			// until their scenes re-enable them.
			Specimen.Disable();
			term.Disable();

			yield return RevealAllScan();
			yield return SayDelayed("this is it");
			yield return SayDelayed("the engine's core");
			yield return 0.5f;

			yield return Player.QuestTo(11, 17, 12, 16);
			yield return SayDelayed("from here i");
			yield return SayDelayed("i can trigger a chain reaction");
			yield return SayDelayed("it will destroy the station");
			yield return SayDelayed("and everything... everyone inside");
			yield return 0.5f;

			yield return Player.QuestTo(12, 12);
			yield return SayDelayed("if X gets free of here");
			yield return SayDelayed("theyll keep feeding. and feeding and feeding");
			yield return SayDelayed("and grow into a weapon nothing can stop");
			yield return 0.5f;

			yield return Player.WalkTo(12, 11);
			yield return SayDelayed("they'll be here soon");
			yield return SayDelayed("i have to trigger it now");
			yield return 1f;

			yield return SayDelayed("i guess this is goodbye, stranger");
			yield return SayDelayed("whoever, wherever you are");
			yield return SayDelayed("i wish you the best, in a galaxy free of the nightmares this place would see made");
			yield return 2f;
			yield return SayDelayed("as for me... after what i've done");
			yield return SayDelayed("this fate is better than i deserve");
			yield return 1f;
			yield return SayDelayed("thank you for getting me this far");
			yield return SayDelayed("lets do this");
			yield return SayDelayed("on your $command{«GO»}, i'll trigger it");
			yield return 1f;

			Input.Enable();
			AutoSave();
			// Polled once per frame through the yield null below. GO starts BlowUp, and STOP
			// leaves this loop after the plea; input is switched off before either reply plays.
			while (true)
			{
				if (Input.Command is Go)
				{
					Input.Disable();
					yield return BlowUp();
				}

				if (Input.Command is Stop)
				{
					Input.Disable();
					yield return SayDelayed("stop?");
					yield return SayDelayed("what... no i");
					yield return SayDelayed("i have to destroy it");
					yield return SayDelayed("please give me the $command{«GO»}, before i lose my nerve");
					break;
				}

				yield return null;
			}

			Input.Enable();
			// Second chance: GO still triggers BlowUp, while a second STOP breaks out to the
			// reversal path below.
			while (true)
			{
				if (Input.Command is Go)
				{
					Input.Disable();
					yield return BlowUp();
				}

				if (Input.Command is Stop)
				{
					break;
				}

				yield return null;
			}
			Input.Disable();
			yield return SayDelayed("i CAN'T stop");
			yield return SayDelayed("i HAVE to destroy this place!!");
			yield return 1f;

			yield return SayDelayed("there's no other way to stop this");
			yield return SayDelayed("the amount of energy it would take to reverse the experiment");
			yield return SayDelayed("there's no way i could");
			yield return 2f;
			yield return SayDelayed("wait");
			yield return SayDelayed("energy. i just");
			yield return 1f;
			yield return SayDelayed("oh my god");
			yield return SayDelayed("the fucking engine core");
			yield return SayDelayed("biggest source of energy on the station, right fucking in front of me");
			yield return 2f;

			term.Enable();

			yield return SayDelayed("if i route this correctly, i could reverse the transformation");
			yield return 1f;
			yield return SayDelayed("but they'll have to be close");
			yield return 1f;
			yield return SayDelayed("very close");
			yield return 2f;
			yield return SayDelayed("ill be the bait");
			yield return 2f;

			yield return Focus(Specimen.Pos);
			Specimen.Enable();
			Specimen.DoXAnim = true;
			yield return 0.25f;

			yield return SayDelayed("they're here!!");

			// Unlike in BlowUp, the hack is started with Routines.Run instead of being yielded. It
			// therefore runs alongside the specimen's approach below rather than holding up the
			// script.
			term.HackTime = 5;
			Routines.Run(term.Hack());

			yield return Specimen.ZoomTo(15, 17);
			Specimen.SetEmote(Chars.EmoteExclaim, Colors.Error);
			yield return 2f;
			yield return Specimen.ZoomTo(12, 17);
			yield return 1.5f;
			Specimen.ClearEmote();
			yield return Specimen.ZoomTo(12, 12);
			// The specimen reaching the player's tile (12,12) is shown by a flicker, blood at the
			// player's position and the carried colour.
			Player.Flicker();
			BloodSplatter(Player.Pos, 8, 0);
			Player.Color = Colors.StrangerCarried;

			// Only the targets are set here. Update ramps the arrows toward speed 5 and the pulse
			// toward 1 during the following five-second wait.
			arrowSpeedTarget = 5;
			pulseSpeedTarget = 1;

			yield return 5f;
			Specimen.Pos += Point2.Down;
			// One slow wave, 12 ring steps at 0.05 each (0.6 in total), followed by five fast
			// waves of 12 × 0.01 = 0.12 each.
			yield return Wave(0.05f);
			yield return 1f;
			yield return Wave(0.01f);
			yield return Wave(0.01f);
			yield return Wave(0.01f);
			yield return Wave(0.01f);
			yield return Wave(0.01f);

			// Zeroing the targets lets Update wind the arrows down. arrowOffset resets once
			// arrowSpeed reaches 0.
			arrowSpeedTarget = 0;
			pulseSpeedTarget = 0;

			yield return Focus(Specimen.Pos, 8);
			Specimen.DoXAnim = false;
			Specimen.Color = Colors.Wall;
			Specimen.Char = Chars.Specimen;
			yield return 5f;
			Specimen.Flicker();
			Specimen.Color = Colors.Specimen;
			yield return 1f;
			Specimen.SetEmote(Chars.EmoteQuestion, Colors.Alert);
			yield return 2f;
			Specimen.ClearEmote();
			yield return 1f;
			yield return Specimen.RunTo(12,12);
			yield return 1f;
			Specimen.SetEmote(Chars.EmoteHeart, Colors.Specimen);
			yield return 2f;
			Specimen.ClearEmote();
			yield return 1f;

			Player.Disable();
			Specimen.Pos = Player.Pos;
			Specimen.InitCarryPos();
			yield return 2f;

			yield return SpecSay("Hello?");
			yield return SpecSay("I hope I didn't destroy the com.");
			yield return 1f;
			yield return SpecSay("I know you're at the other end of this.");
			yield return SpecSay("You've been helping my $stranger{partner}. Thank you.");
			yield return 1f;
			yield return SpecSay("They're... they're hurt. Badly.");
			yield return SpecSay("It's my fault.");
			yield return 1f;
			yield return SpecSay("Please help me. Please help us.");
			yield return SpecSay("If you're there, give me a signal.");

			Input.Enable();
			// Any command counts as the signal; the loop only checks that Input.Command is
			// non-null, once per frame.
			while (Input.Command == null)
			{
				yield return null;
			}

			yield return SpecSay("You are there!");
			yield return SpecSay("Do you think we can escape this place?");
			yield return 1f;
			yield return SpecSay("I suppose if we made it to the hangar bay, we could.");
			yield return SpecSay("I can carry them. Please guide me.");
			yield return 1f;
			yield return Specimen.RunTo(12, 13);
			yield return SpecSay("I can pick up on the $terminal{terminal}'s frequencies.");
			yield return SpecSay("Just $command{«PING»} one and I'll go to it.");
			yield return SpecSay("You can also $command{«PING FAX»} and I will try to use it.");

			Specimen.Quest();
			// RunLevel never returns from here; it yields null every frame.
			while (true)
			{
				yield return null;
			}
		}

		/// <summary>
		/// Destruction path. It shows the terminal and hacks it with HackTime 3, this time waiting
		/// for the hack to finish. It then runs the same arrow, pulse and wave build-up as the
		/// reversal scene, covers the screen and calls Disconnect.
		/// </summary>
		IEnumerator BlowUp()
		{
			yield return 1f;
			term.Enable();
			yield return 1f;

			term.HackTime = 3;
			yield return term.Hack();

			arrowSpeedTarget = 5;
			pulseSpeedTarget = 1;

			yield return 5f;
			yield return Wave(0.05f);
			yield return 1f;
			yield return Wave(0.01f);
			yield return Wave(0.01f);
			yield return Wave(0.01f);
			yield return Wave(0.01f);
			yield return Wave(0.01f);

			// Collects one entry per cell of the MaxW × MaxH grid, row by row.
			var tiles = new List<Point2>();
			for (int y = 0; y < MaxH; y++)
			{
				for (int x = 0; x < MaxW; x++)
				{
					tiles.Add(new Point2(x, y));
				}
			}

			// Shuffling first randomises the order of equal keys, since LINQ's OrderBy is a stable
			// sort.
			tiles.Shuffle();
			// Each tile draws its noise once, so the sort sees one consistent key per tile.
			tiles = tiles.OrderBy(p => Point2.Distance45(p, Player.Pos) + Rand.Float(-4, 4)).ToList();

			// From here on, PostRender copies every filled overlay cell over the view.
			drawOverlay = true;

			var junk = Chars.Junk.ToCharArray();
			var junkCol = Colors.Wall;
			// Pause cadence: every starts at 5 and is multiplied by 1.2 and truncated at each
			// pause. The first pause is at i=0 (count 0); count is then reset to 1 and every
			// becomes 6, so the next pause is at i=5, and every 7 puts the one after at i=11.
			// every runs 5, 6, 7, 8, 9, 10, 12, 14, so each pause covers more tiles and the fill
			// speeds up.
			int i, count = 0, every = 5;
			for (i = 0; i < tiles.Count; i++, count++)
			{
				var tile = tiles[i];
				overlay[tile.X, tile.Y].Color = junkCol;
				overlay[tile.X, tile.Y].Glyph = Game.Font.GetGlyph(junk.Choose());
				if (count % every == 0)
				{
					count = 1;
					every = (int)(every * 1.2f);
					yield return 0.01f;
				}
			}

			drawOverlay = false;
			Disconnect();
		}

		/// <summary>
		/// Grows waveSize from 1 to 12, waiting delay after each step, then clears it to 0 so
		/// RenderWave stops drawing. One call therefore lasts 12 × delay.
		/// </summary>
		IEnumerator Wave(float delay)
		{
			for (int i = 1; i <= 12; i++)
			{
				waveSize = i;
				yield return delay;
			}
			waveSize = 0;
		}

		public override void Update()
		{
			// Calc.Approach is given Time.Delta as its amount, so a change of target reaches the
			// speeds over successive frames rather than at once.
			arrowSpeed = Calc.Approach(arrowSpeed, arrowSpeedTarget, Time.Delta);
			pulseSpeed = Calc.Approach(pulseSpeed, pulseSpeedTarget, Time.Delta);

			if (arrowSpeed > 0)
			{
				arrowTimer += Time.Delta;
				// A while loop rather than an if, so a long frame can advance arrowOffset several
				// steps. At arrowSpeed 5 the step is 0.2: a timer of 0.5 adds 2 to the offset and
				// leaves 0.1.
				while (arrowTimer >= 1f / arrowSpeed)
				{
					arrowTimer -= 1f / arrowSpeed;
					arrowOffset++;
				}
			}
			else
			{
				// Reset only while speed is 0. The 1/arrowSpeed divisions above run only when the
				// speed is positive.
				arrowOffset = 0;
			}

			base.Update();
		}

		public override void PostRender()
		{
			Color4 pulse;
			if (pulseSpeed > 0)
			{
				// pulseTimer counts pulse cycles, and its fractional part is the phase passed to
				// Calc.Bezier. The result is the darkness used to blend the wall colour toward
				// black.
				pulseTimer += pulseSpeed * Time.Delta;
				var darkness = Calc.Bezier(0,1,0, pulseTimer % 1);
				pulse = Color4.Lerp(Colors.Wall, Color4.Black, darkness);
			}
			else
			{
				pulse = Colors.Wall;
			}

			View.SetRectColor(1,4,7,10, pulse);
			View.SetRectColor(17,4,7,10, pulse);
			View.SetRectColor(8,4,9,4, pulse);

			// Offsets 0, 2 and 3 into the same table give the three arrow groups different frames.
			// The modulo wraps arrowOffset onto the table length.
			char arrow1 = Chars.EngArrows[arrowOffset % Chars.EngArrows.Length];
			char arrow2 = Chars.EngArrows[(2 + arrowOffset) % Chars.EngArrows.Length];
			char arrow3 = Chars.EngArrows[(3 + arrowOffset) % Chars.EngArrows.Length];
			View.SetChar(8,  9, arrow2);
			View.SetChar(8,  11, arrow2);
			View.SetChar(8,  13, arrow2);
			View.SetChar(16, 9, arrow1);
			View.SetChar(16,  11, arrow1);
			View.SetChar(16,  13, arrow1);

			// The middle row of arrows is hidden while the terminal is hacking.
			if (!term.Hacking)
			{
				View.SetChar(10,  8, arrow3);
				View.SetChar(12,  8, arrow3);
				View.SetChar(14,  8, arrow3);
			}

			char diamond = Chars.EngDiamonds[arrowOffset % Chars.EngDiamonds.Length];
			View.SetChar(10,  10, diamond);
			View.SetChar(14,  10, diamond);
			View.SetChar(10,  13, diamond);
			View.SetChar(14,  13, diamond);

			// Only cells BlowUp has filled (non-null Glyph) replace view tiles, so the rest of the
			// screen still shows the level while the junk spreads.
			if (drawOverlay)
			{
				for (int y = 0; y < MaxH; y++)
				{
					for (int x = 0; x < MaxW; x++)
					{
						if (overlay[x, y].Glyph != null)
						{
							View.Tiles[x, y] = overlay[x, y];
						}
					}
				}
			}

			// Drawn last, so the beam colours land on top of the pulse, the arrows and the
			// overlay.
			RenderWave();
		}

		public void RenderWave()
		{
			if (waveSize > 0)
			{
				// The ring is the outline of a square of side 2 × waveSize + 1 centred on (12,12).
				// At waveSize 3 it covers x 9–15 on rows 9 and 15, and y 9–15 on columns 9 and 15.
				var origin = new Point2(12,12);
				var beamColor = Time.Flicker(0.1f) ? Colors.Beam : Colors.Specimen;
				void BeamCol(int x, int y)
				{
					// Cells outside Width × Height are skipped. At waveSize 12 the ring spans 0 to
					// 24 on each axis.
					if (x < 0 || y < 0 || x >= Width || y >= Height) { return; }
					View.SetColor(x, y, beamColor);
				}

				for (int x = origin.X - waveSize; x <= origin.X + waveSize; x++)
				{
					BeamCol(x, origin.Y - waveSize);
					BeamCol(x, origin.Y + waveSize);
				}

				for (int y = origin.Y - waveSize; y <= origin.Y + waveSize; y++)
				{
					BeamCol(origin.X - waveSize, y);
					BeamCol(origin.X + waveSize, y);
				}
			}
		}
	}
}
