/*
 * Runs the title screen as a level coroutine. It loads saved data, reads a saved level index, and
 * plays a scan sweep that brings up the menu. It then polls keys once per frame to quit, toggle
 * fullscreen, start a new game (with a Y/N prompt when a save exists) or load the saved level.
 * Update drives the scanner, and PostRender draws the menu only while renderTitle is set, with the
 * scanner drawn over it. The coroutine and the drawing code share nothing but the three render
 * flags and saveLevelIndex.
 */
using Gaia.Engine;
using System.Collections;

namespace Terminal
{
    public class Title : Level
    {
        public Title() : base("title")
        {
            // The scanner covers the whole view, sized from its column and row counts.
            scanner = new ScanRegion(View.Cols, View.Rows);
        }

        public override void Update()
        {
            // The level updates first, then the scan sweep advances.
            base.Update();
            scanner.Update();
        }
        public override IEnumerator RunLevel()
        {
            Input.Disable();

            RevealAll();
            ShowAreaName = false;

            Game.LoadData();

            var data = Game.LoadValue("level");
            // If the stored text does not parse, TryParse leaves saveLevelIndex at 0, so the LOAD
            // option stays hidden and the L key stays inert.
            if (data != null)
                int.TryParse(data, out saveLevelIndex);

            yield return 1f;
            scanner.Scan();
            // The title is switched on as soon as the sweep starts, so it appears under the sweep.
            // No key is read until the loop below sees Scanning go false.
            renderTitle = true;
            while (scanner.Scanning)
                yield return null;

            while (true)
            {
                // Because of the else-if chain, at most one key is acted on per pass, checked in
                // the order Q, F, N, L.
                if (Keyboard.Pressed(KeyCode.Q))
                {
                    App.Quit();
                }
                else if (Keyboard.Pressed(KeyCode.F))
                {
                    Screen.Fullscreen = !Screen.Fullscreen;
                }
                else if (Keyboard.Pressed(KeyCode.N))
                {
                    if (saveLevelIndex > 0)
                    {
                        // This wait moves the prompt loop to a later frame. Without it, the same N
                        // press that opened the prompt could be read at once as "No".
                        yield return null;
                        renderButtons = false;
                        renderWarnText = true;
                        var cancelled = false;
                        while (!Keyboard.Pressed(KeyCode.Y))
                        {
                            if (Keyboard.Pressed(KeyCode.N))
                            {
                                renderButtons = true;
                                renderWarnText = false;
                                // The yield before leaving lets the cancelling N pass. The
                                // continue below skips the yield at the loop's end, so without
                                // this wait the outer loop could read it as a fresh new-game
                                // press.
                                yield return null;
                                cancelled = true;
                                break;
                            }
                            yield return null;
                        }
                        if (cancelled)
                            continue;
                    }

                    // Starting a new game runs a second sweep with the title turned off, then
                    // starts the first level by name. Loading goes by the saved index instead.
                    scanner.Scan();
                    renderTitle = false;
                    while (scanner.Scanning)
                        yield return null;
                    Game.RunLevel("BRIG1");
                }
                else if (saveLevelIndex > 0 && Keyboard.Pressed(KeyCode.L))
                {
                    scanner.Scan();
                    renderTitle = false;
                    while (scanner.Scanning)
                        yield return null;
                    Game.RunLevel(saveLevelIndex);
                }
                yield return null;
            }
        }

        #region Rendering

        private void RenderTitle()
        {
            var y = 3;
            var col1 = Colors.Specimen;
            var col2 = Colors.Beam;

            // A weight of 0 gives col1 and 1 gives col2. The banner uses 0.33, 0.66 and 1.0 to
            // shade toward the middle rows.
            Color4 Col(float weight) => Color4.Lerp(col1, col2, weight);

            // Each option writes its key at column 29 and its name just after it, then moves the
            // shared row down. For example, "N" becomes "N » " (4 characters), so the name starts
            // at column 33.
            void Option(string num, string name)
            {
                num = num + " » ";
                View.Text(29, y, num, Col(0.33f));
                View.Text(29 + num.Length, y, name, Col(0.66f));
                y++;
            }

            var texts = new string[]
            {
                           "       _   ______  _____ ____  ______  ____",
                           "      / | / / __ \\/_  _/ ___/ / ____/ /_  /",
                           "     /  |/ / / / / / / \\__  \\/ __/     / /",
                           "    / /|  / /_/ /_/ /_ ___/ / /___   _/ /_",
                           " __/ / | /\\    /     //    /     /  /    /__",
                           "/__________________________________________/",
            };

            // The banner fills rows 3 to 8 from column 14. The version line then goes on row 10,
            // and options or the warning start on row 13.
            View.Text(14, y++, texts[0], Col(0.33f));
            View.Text(14, y++, texts[1], Col(0.66f));
            View.Text(14, y++, texts[2], Col(1.0f));
            View.Text(14, y++, texts[3], Col(1.0f));
            View.Text(14, y++, texts[4], Col(0.66f));
            View.Text(14, y++, texts[5], Col(0.33f));

            y++;

            View.Text(18, y++, "(Ver 1.005) 2020 © Sam Holloway", Col(0.33f));

            y += 2;

            if (renderButtons)
            {
                Option("N", "NEW GAME");
                if (saveLevelIndex > 0)
                    Option("L", "LOAD GAME");
                // The label names the mode the F key would switch to, not the current one.
                Option("F", Screen.Fullscreen ? "WINDOWED" : "FULLSCREEN");
                Option("Q", "QUIT");
            }

            // This text starts on the same row as the options. It is only shown while
            // renderButtons is false, so the two never overlap.
            if (renderWarnText)
            {
                View.Text(29, y++, "Existing save will be deleted!", Col(0.33f));
                var str = "Start new game? ";
                View.Text(29, y, str, Col(0.33f));
                View.Text(29 + str.Length, y++, "Y/N", Col(0.66f));
            }
        }

        public override void PostRender()
        {
            if (renderTitle)
                RenderTitle();
            // The scanner is drawn after the title so the sweep covers it.
            scanner.Render();
        }

        #endregion

        #region Members

        private ScanRegion scanner;
        private bool renderTitle = false;
        /// <summary>
        /// Cleared while the new-game prompt is up and restored when it is cancelled.
        /// </summary>
        private bool renderButtons = true;
        private bool renderWarnText = false;

        /// <summary>
        /// Stays 0 when no valid save was read. Any value above 0 enables loading and makes a new
        /// game ask for confirmation.
        /// </summary>
        private int saveLevelIndex = 0;

        #endregion
    }
}
