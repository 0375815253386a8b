/*
 * Scripts the escape-pod level as one coroutine and post-processes each rendered frame to fake
 * camera movement and a hit flash. RunLevel yields numbers as waits and nested enumerators
 * (dialogue, loading bars, scans, walks) as sub-steps. It opens input only for the Shoot, Ping and
 * Noise steps and for the final commands, and disables it after the first three. It also writes
 * two fields that the per-frame code reads: viewOffset, which PostRender applies through
 * OffsetTiles to shift the whole view, and hitFlash, which Update decays and PostRender uses to
 * tint rows 2 to 9 toward the beam colour.
 */
using Gaia.Engine;
using System.Collections;
using System.Collections.Generic;

namespace Terminal
{
    public class Pod1 : Level
    {
        public Pod1()
            : base("pod1")
        {
        }

        /// <summary>
        /// Scratch grid the size of the level, created on the first OffsetTiles call and reused on
        /// later frames instead of allocating a new array each time.
        /// </summary>
        ViewTile[,] tileBuffer;

        /// <summary>
        /// Shift applied to the rendered view each frame. Y moves one row per step to suggest the
        /// pod travelling, and X alternates between -1 and 1 to shake the view. At zero, PostRender
        /// skips the copy entirely.
        /// </summary>
        Point2 viewOffset;

        public override IEnumerator RunLevel()
        {
            // Removing both scan commands and disabling input lets the opening play out with no
            // player control.
            Input.Remove<Scan>();
            Input.Remove<Rescan>();
            Input.Disable();

            // Every Symbolled object starts disabled; the guns and terminal are enabled
            // individually later, when their step comes.
            ForEach<Symbolled>((s) => s.Enable(false));

            ShowAreaName = false;

            // The elevators are sorted by Y, but the list is used only here, to disable them all.
            var elevs = new List<Elevator>(FindAll<Elevator>());
            elevs.Sort((a, b) => a.Y.CompareTo(b.Y));
            elevs.ForEach((f) => f.Disable());

            // Terminal "1" is reused for the hack, the ping and the song, so its symbol stays
            // cleared until the player is meant to use it.
            var term = Terminal.Find("1");
            term.FlipHacking = false;
            term.Symbol = null;

            // The view starts 20 rows up. The first descent takes it to -10, the ascent to 0 and
            // the last descent to -5.
            viewOffset = new Point2(0, -20);

            Player.Color = Colors.StrangerCarried;

            var gun1 = Gun.Find("Q");
            var gun2 = Gun.Find("R");
            // Both gun labels stay hidden until the thruster step assigns "Q" and "R".
            gun1.Symbol = gun2.Symbol = null;

            // Wait for one of the guns to be fired, then shake the view
            IEnumerator WaitForShot()
            {
                // Polls once per frame, since yielding null waits a single frame, until the
                // current command is Shoot.
                while (!(Input.Command is Shoot))
                    yield return null;

                // Param names the gun that fired; "Q" selects gun1 and any other value selects
                // gun2.
                var gun = Input.Param == "Q" ? gun1 : gun2;
                gun.Symbol = null;
                // Starts the flash at full strength. Update lowers it by 4 per second, so it fades
                // out in about a quarter of a second.
                hitFlash = 1f;

                while (gun.Shooting)
                    yield return null;

                // Four alternating steps of 0.05 s (-1, 1, -1, 1), a short kick before X is reset
                // to 0.
                for (int i = 0; i < 4; i++)
                {
                    viewOffset.X = (i % 2 == 0) ? -1 : 1;
                    yield return 0.05f;
                }
                viewOffset.X = 0;
            }

            yield return 1f;

            // Start up

            yield return Log.LoadingBar("LAUNCHING", 3);
            Log.Alert("escape pod launched");
            yield return 1f;

            // Reveals the rectangle from row 11 to the bottom-right corner, the lower half of the
            // pod.
            yield return RevealScan(0, 11, Width - 1, Height - 1, false);

            // Elevator descends
            while (viewOffset.Y < -10)
            {
                // From -20 up to -10 is ten steps of 0.05 s, about half a second of travel.
                viewOffset.Y++;
                yield return 0.05f;
            }

            yield return 1f;

            yield return SpecSay("We made it.");

            yield return 1f;

            yield return Specimen.WalkTo(12, 18);

            yield return 1f;

            yield return term.Flicker();

            yield return term.Hack();
            yield return SpecSay("There we go, I hijacked the NAV.");

            yield return 1f;
            yield return Log.LoadingBar("ADDR%0B0#98*", 2, null, Colors.Error);
            Log.Warning("com frequency has been intercepted");

            yield return 0.5f;
            yield return SpecSay("NO. No no no!");
            yield return 1f;
            yield return HuntSay("DID Y OOU THIMK IT WOULD BE THA T EASY");
            yield return 1f;

            // Elevator ascends
            while (viewOffset.Y < 0)
            {
                // From -10 to 0 is another ten steps, which leaves the view unshifted before the
                // full reveal.
                viewOffset.Y++;
                yield return 0.05f;
            }

            yield return RevealAllScan(false);

            yield return SpecSay("Just die already, you fucking psycho!");
            yield return HuntSay("LETS S EE HOW WWELL YOU SURVIVE IN TH E ENDLES VACUUM OF SPACE");
            yield return HuntSay("I FIN D IT A PEACEFULL PLACE TTO BE");

            // Shake viewOffset
            yield return 1f;
            // Eight alternations of 0.05 s shake the view for 0.4 s.
            for (int i = 0; i < 8; i++)
            {
                viewOffset.X = (i % 2 == 0) ? -1 : 1;
                yield return 0.05f;
            }
            viewOffset.X =  0;

            yield return SpecSay("Shit! Shit shit.");

            // Shake viewOffset
            yield return 1f;
            // Twelve alternations make a longer, 0.6 s shake to escalate the impact.
            for (int i = 0; i < 12; i++)
            {
                viewOffset.X = (i % 2 == 0) ? -1 : 1;
                yield return 0.05f;
            }
            viewOffset.X = 0;

            yield return SpecSay("STRANGER! The thrusters!");
            yield return SpecSay("Hurry!");

            Input.Enable();
            // Only Shoot is added here, so firing the guns is the one action available.
            Input.Add<Shoot>();
            yield return 0.5f;

            // Restoring the symbols is what makes the guns selectable for Shoot.
            gun1.Symbol = "Q";
            gun2.Symbol = "R";
            gun1.Enable(true);
            gun2.Enable(true);

            // Runs once per thruster. Each run waits for a new Shoot command and then shakes the
            // view before the next one starts.
            yield return WaitForShot();
            yield return WaitForShot();

            Input.Disable();
            yield return HuntSay("NO");
            yield return HuntSay("WHATT  HAVE Y OU  DONE");
            yield return HuntSay("WE O NCE WERE COMR ADES");

            // Shake viewOffset
            yield return 1f;
            // Sixteen steps at 0.05 s followed by twenty-four at 0.025 s make the shake speed up
            // (0.8 s, then 0.6 s).
            for (int i = 0; i < 16; i++)
            {
                viewOffset.X = (i % 2 == 0) ? -1 : 1;
                yield return 0.05f;
            }
            for (int i = 0; i < 24; i++)
            {
                viewOffset.X = (i % 2 == 0) ? -1 : 1;
                yield return .025f;
            }
            viewOffset.X = 0;

            Log.TimeoutAll(1);
            // Hides the top rows (columns 0..23, rows 0..9) again before rescanning so only the
            // lower part of the pod comes back.
            SetRevealed(0, 0, 24, 10, false);
            Scan();
            // Cleared again right after Scan, as at the start of the level.
            ShowAreaName = false;

            // Blocks the script until the scan finishes.
            yield return WaitForScan();
            yield return 1f;

            // Elevator descends
            while (viewOffset.Y > -5)
            {
                // Moves from 0 to -5 in five slower steps of 0.1 s.
                viewOffset.Y--;
                yield return 0.1f;
            }
            yield return 1f;

            yield return SpecSay("You are no longer the friend we once knew.");
            yield return 1f;
            yield return SpecSay("Goodbye, Hunter.");
            yield return 2f;

            yield return Player.Flicker();
            yield return SayDelayed("you' al");
            yield return 1f;
            Player.SetEmote(Chars.EmoteHeart, Colors.StrangerCarried);
            yield return SayDelayed("you're  alive");
            yield return 1f;

            Specimen.SetEmote(Chars.EmoteHeart, Colors.Specimen);
            yield return Specimen.RunTo(12, 16);
            yield return SpecSay("I am, love.");
            yield return SpecSay("Don't move, you're in bad shape.");
            Specimen.ClearEmote();
            Player.ClearEmote();
            yield return 1f;

            yield return Player.Flicker();
            yield return 1f;
            yield return SayDelayed("its ok");
            yield return 0.5f;
            yield return SayDelayed("after what i've done");
            yield return 0.25f;
            yield return SayDelayed("i earned this fate");
            yield return 1f;

            yield return SpecSay("That's");
            yield return 1f;
            yield return SpecSay("But did I earn it?");
            yield return SpecSay("You're all I have. Must I lose you as well?");
            yield return 1f;

            yield return SayDelayed("i");
            yield return SayDelayed("im sorry");
            yield return 1f;

            yield return Specimen.RunTo(12, 18);
            yield return SpecSay("Stranger.");
            yield return SpecSay("Your ship, station, wherever you are.");
            yield return SpecSay("Does it have medical equipment?");
            yield return 1f;
            yield return SpecSay("Please. We're running out of time.");
            yield return SpecSay("If you can, please $command{«PING»} us your location.");
            yield return 1f;

            // The terminal symbol comes back here so it can be targeted by Ping.
            term.Symbol = "1";
            yield return term.Flicker();

            Input.Enable();
            Input.Add<Ping>();
            // Resumes only after a Ping command.
            yield return WaitFor<Ping>();

            term.Flicker();
            Input.Disable();
            yield return 0.5f;

            yield return SpecSay("Thank you.");
            yield return SpecSay("I have routed the pod to your coordinates.");
            yield return 1f;

            yield return Specimen.WalkTo(11, 15);
            yield return SayDelayed("at least");
            yield return SayDelayed("i get these final moments with you");
            yield return SpecSay("Quiet.");
            yield return SpecSay("We've got plenty of time ahead of us.");
            yield return SpecSay("And a whole universe to explore together.");
            yield return 1f;

            yield return SayDelayed("we always did talk about doing that");
            yield return 0.5f;
            yield return SpecSay("I want to visit all the places you've told me about.");
            yield return SpecSay("And if you make me visit them alone");
            yield return SpecSay("I'll fucking kill you. Don't think I won't.");
            yield return 0.5f;

            yield return SayDelayed("haha");
            yield return 1f;
            yield return SayDelayed("ok");
            yield return SayDelayed("i guess ill have to s");
            yield return SayDelayed("to st ick around for a bit  longer");
            yield return 1f;

            yield return SpecSay("Now shh. Rest.");
            yield return 1f;
            yield return SayDelayed("rest sounds");
            yield return 0.5f;
            yield return SayDelayed("good");
            yield return 2f;

            yield return SpecSay("Stranger.");
            yield return 0.5f;
            yield return SpecSay("Can you play us a song?");
            yield return SpecSay("It doesn't matter which one. Something gentle.");

            Input.Enable();
            Input.Add<Noise>();
            // The terminal is shown and enabled again as the target for the Noise command.
            term.Symbol = "1";
            term.Enable(true);
            yield return WaitFor<Noise>();

            Input.Disable();
            // The song starts after input has been closed again.
            term.PlaySong = true;
            yield return 1f;

            Player.SetEmote(Chars.EmoteHeart, Colors.StrangerCarried);
            yield return 2f;
            yield return SayDelayed("oh");
            yield return 1f;
            yield return SayDelayed("i love this song");
            yield return 1f;

            Specimen.SetEmote(Chars.EmoteHeart, Colors.Specimen);
            yield return 3.5f;

            Log.TimeoutAll(2);
            Log.Add(Chars.ErrorPrefix, "Connection has been lost", Colors.Error);
            // Stops the song and hides the whole level, then rescans it after the connection-lost
            // message.
            term.PlaySong = false;
            UnRevealAll();
            Scan();
            ShowAreaName = false;
            yield return WaitForScan();

            Log.TimeoutAll(3);
            yield return 7f;

            Log.Alert("Unknown shuttle pod approaching");
            yield return 1f;
            yield return Log.LoadingBar("Identifying", 2);
            yield return 1f;
            Log.Add(Chars.ErrorPrefix, "shuttle_id: FRIENDLY", Colors.Specimen);
            yield return 1f;
            Log.Alert("Access granted to dock starboard port");
            yield return 1f;
            yield return Log.LoadingBar("Docking", 3);
            yield return 0.25f;
            Log.Alert("Shuttle pod has successfully docked");
            yield return 3f;

            Log.TimeoutAll(2);
            yield return 3f;
            Log.Add(Chars.EmoteHeart, "Thank you for playing!", Colors.Beam);
            yield return 3f;

            Log.Alert("Commands remaining: [ RESTART, QUIT ]");
            // Adds the default commands before input reopens for the closing prompt.
            Input.AddDefaultCommands();
            Input.Enable();

            // The coroutine never finishes; from here it yields one frame at a time indefinitely.
            while (true)
                yield return null;
        }

        public override void Update()
        {
            base.Update();

            // Decays the flash at 4 units per second. Values at or below zero are ignored, so
            // overshooting below zero has no effect.
            if (hitFlash > 0)
                hitFlash -= Time.Delta * 4;
        }

        /// <summary>
        /// Flash strength: 1 right after a shot, falling toward 0.
        /// </summary>
        float hitFlash;

        /// <summary>
        /// Draws the wings, then shifts the view, then tints. Because the wings are drawn before
        /// the shift, they move with the pod. Because the tint is applied after the shift, it
        /// covers fixed screen rows 2 to 9 whatever the offset is.
        /// </summary>
        public override void PostRender()
        {
            Color4 wingCol = Colors.Wall;

            // Draw wings
            void Wing(int x, int y, char chr)
            {
                // Unrevealed cells are skipped, so the wings appear only as the scan uncovers
                // them.
                if (!IsRevealed(x, y)) return;

                View.Set(x, y, chr, wingCol);
            }
            // Two sets of three-cell diagonals, at rows 15 to 17 and rows 5 to 7, mirrored about
            // column 12 (columns 5 to 7 and 17 to 19).
            Wing(5, 15, '\\');
            Wing(6, 16, '\\');
            Wing(7, 17, '\\');
            Wing(19, 15, '/');
            Wing(18, 16, '/');
            Wing(17, 17, '/');
            Wing(5, 5, '\\');
            Wing(6, 6, '\\');
            Wing(7, 7, '\\');
            Wing(19, 5, '/');
            Wing(18, 6, '/');
            Wing(17, 7, '/');

            if (viewOffset != Point2.Zero)
            {
                OffsetTiles(viewOffset.X, viewOffset.Y);
            }

            if (hitFlash > 0)
            {
                // The weight given to a tile's own colour grows as the flash fades. At hitFlash 1
                // it is 0, giving pure beam colour; at 0.5 the result is an even mix of beam and
                // tile colour.
                float ownColorWeight = 1 - hitFlash;
                for (int x = 0; x < Width; x++)
                    for (int y = 2; y <= 9; y++)
                    {
                        // Cells with no glyph are skipped, so empty space is not tinted.
                        if (View.Tiles[x, y].Glyph == null) continue;
                        View.Tiles[x, y].Color = Color4.Lerp(Colors.Beam, View.Tiles[x, y].Color, ownColorWeight);
                    }

            }
        }

        /// <summary>
        /// Moves each tile from (vx, vy) to (vx + ox, vy + oy) and drops tiles pushed off the grid.
        /// Cells that nothing lands on stay blank. For example, with oy = -20 a tile at row 25
        /// lands on row 5, and rows 0 to 19 fall off. A separate buffer is used because copying in
        /// place would overwrite source tiles before they are read.
        /// </summary>
        void OffsetTiles(int ox, int oy)
        {
            // The buffer size is fixed from Width and Height at the first call.
            if (tileBuffer == null) tileBuffer = new ViewTile[Width, Height];
            // Refilled with fresh tiles each call so cells that nothing lands on end up empty
            // rather than holding the previous frame.
            for (int y = 0; y < Height; y++)
                for (int x = 0; x < Width; x++)
                    tileBuffer[x, y] = new ViewTile();

            for (int vy = 0; vy < Height; vy++)
            {
                var ty = vy + oy;
                if (ty < 0 || ty >= Height) continue;

                for (int vx = 0; vx < Width; vx++)
                {
                    var  tx = vx + ox;
                    if (tx < 0 || tx >= Width) continue;

                    tileBuffer[tx, ty] = View.Tiles[vx, vy];
                }
            }

            // Copies the shifted grid back over the view.
            for (int y = 0; y < Height; y++)
                for (int x = 0; x < Width; x++)
                    View.Tiles[x, y] = tileBuffer[x, y];
        }
    }
}
