/*
 * Drives the one shared running game through GameFixture. It pushes real key and text events, then
 * waits on conditions that read the rendered view, the save file or Game's state on the game
 * thread. Every test shares that game and its save file, so each one first sets a known level with
 * Goto or writes the save values it relies on. It can't count on the order in which tests run.
 */
using System;
using System.IO;
using System.Linq;
using Gaia.Engine;
using Terminal;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The game as a player starts it: the title's menu, the command line, the save file, the
	/// log, and the ALIAS and DEF commands.
	/// </summary>
	[Collection("Game")]
	public class GameTests
	{
		readonly GameFixture game;
		/// <summary>
		/// xUnit hands in the single fixture of the "Game" collection.
		/// </summary>
		public GameTests(GameFixture game) => this.game = game;

		/// <summary>
		/// Reads Game.View, so it is called only inside Do or WaitUntil conditions, which run on
		/// the game thread.
		/// </summary>
		static bool Shows(string text) => Enumerable.Range(0, View.Rows).Any(y => GameFixture.Row(y).Contains(text));

		/// <summary>The title reads its keys only once its scan ends, so a key is pressed until it
		/// takes effect.</summary>
		void PressUntil(KeyCode key, Func<bool> done)
		{
			// Checks done between presses, up to 100 presses. The final WaitUntil catches an
			// effect that lands after the last press, and otherwise throws with the log.
			for (int i = 0; i < 100 && !game.Do(done); i++)
				game.Press(key);
			game.WaitUntil(done);
		}

		[Fact]
		public void TitleMenuAsksBeforeANewGameOverASave()
		{
			// A saved level is what makes the title ask before starting a new game.
			game.Do(() => { Game.SaveValue("level", "1"); Game.SaveData(); });
			game.Goto("TITLE");
			PressUntil(KeyCode.N, () => Shows("Start new game? Y/N") && !Shows("NEW GAME"));
			game.Press(KeyCode.N);
			game.WaitUntil(() => Shows("N » NEW GAME") && !Shows("Y/N"));
			bool full = game.Do(() => Screen.Fullscreen);
			game.Press(KeyCode.F);
			game.WaitUntil(() => Screen.Fullscreen != full);
			game.Press(KeyCode.F);
			game.Press(KeyCode.N);
			game.WaitUntil(() => Shows("Y/N"));
			game.Press(KeyCode.Y);
			game.WaitUntil(() => Game.LevelIndex == 1 && Game.Level.Running);

			game.Goto("TITLE");
			// With a save holding level 1, L leads to level index 1.
			PressUntil(KeyCode.L, () => Game.LevelIndex == 1);
		}

		[Fact]
		public void TypedLinesReachTheLogAsCommandsOrErrors()
		{
			game.Goto("BRIG1");
			game.Do(() => Game.StartSkipping());
			game.WaitUntil(() => GameFixture.LogText().Contains("hello, if you're recieving"));
			// Typed text is dropped while the game fast-forwards.
			game.Do(() => Game.StopSkipping());
			game.Type("pingx");
			// Row 17 from column 28 is the command line. It shows the text in capitals, with or
			// without the blinking cursor, so both forms are accepted.
			game.WaitUntil(() => GameFixture.Row(17, 28) == "PINGX_" || GameFixture.Row(17, 28) == "PINGX");
			// Backspace removes the X, which leaves PING with no parameter.
			game.Press(KeyCode.Backspace);
			game.Press(KeyCode.Return);
			game.WaitUntil(() => GameFixture.LogText().Contains("command PING expected a parameter"));
			game.Type("foo 1");
			game.Press(KeyCode.Return);
			game.WaitUntil(() => GameFixture.LogText().Contains("unknown command \"FOO\""));
			game.Type("ping 1");
			game.Press(KeyCode.Return);
			game.WaitUntil(() => GameFixture.LogText().Contains("> PING 1") && GameFixture.LogText().Contains("omg no way"));
		}

		[Fact]
		public void BrightnessAndLevelAreSavedAndReadBack()
		{
			game.Goto("BRIG1");
			int before = game.Do(() => Game.BrightnessLevel);
			game.Key(KeyCode.Shift, true);
			game.Frames(2);
			// The direction keeps the value in range. For example, a level of 4 goes Left to 3,
			// and 2 goes Right to 3.
			game.Press(before < 4 ? KeyCode.Right : KeyCode.Left);
			game.Key(KeyCode.Shift, false);
			int after = before < 4 ? before + 1 : before - 1;
			game.WaitUntil(() => Game.BrightnessLevel == after);
			string save = File.ReadAllText(game.Do(() => Game.SavePath));
			Assert.Contains("level=1\n", save);
			Assert.Contains("brightness=" + after + "\n", save);
			// LoadData reads the file again, which still says 1, so the unsaved 2 is lost.
			game.Do(() => { Game.SaveValue("level", "2"); Game.LoadData(); });
			Assert.Equal("1", game.Do(() => Game.LoadValue("level")));
		}

		[Fact]
		public void AliasAndDefineNameCommands()
		{
			game.Goto("BRIG1");
			game.Do(() => Game.StartSkipping());
			game.WaitUntil(() => GameFixture.LogText().Contains("hello, if you're recieving"));
			// Four bad uses in order: ALIAS with one name, an alias over the existing GOTO, DEF
			// over the name PING, and DEF with no body.
			game.Perform("ALIAS PING");
			game.Perform("ALIAS PING GOTO");
			game.Perform("DEF PING 2");
			game.Perform("DEF P1");
			game.WaitUntil(() => GameFixture.LogText().Contains("invalid usage of ALIAS [CMD] [ALIAS]")
				&& GameFixture.LogText().Contains("aliasing failed: \"GOTO\" already exists")
				&& GameFixture.LogText().Contains("macro \"PING\" already exists")
				&& GameFixture.LogText().Contains("invalid macro definition"));
			game.Perform("ALIAS PING P");
			game.Perform("DEF P1 P 1");
			// P1 expands to "P 1", and P is PING, so PING 1 gives its reply.
			game.Perform("P1");
			game.WaitUntil(() => GameFixture.LogText().Contains("alias defined: P => PING")
				&& GameFixture.LogText().Contains("macro defined: P1 => P 1")
				&& GameFixture.LogText().Contains("omg no way"));
		}

		[Fact]
		public void LogColoursWrapsTimesOutAndFillsItsBar()
		{
			game.Do(() =>
			{
				// A new Log keeps the level's own messages out. It still draws into the shared
				// view, which Show clears first.
				var log = new Log();
				var view = Game.View;
				void Show(int steps)
				{
					for (int i = 0; i < steps; i++)
						log.Update();
					view.Clear();
					log.RenderToView();
				}

				// The $guard{...} markup shows only the inner word, coloured Colors.Guard. The
				// prefix sits at column 26 and the text starts at 28, so after "a " the word
				// begins at column 30.
				log.Add('>', "a $guard{guard} was here", Color4.White);
				Show(12);
				Assert.Equal(">", GameFixture.Row(15, 26).Substring(0, 1));
				Assert.Equal("a guard was here", GameFixture.Row(15, 28));
				Assert.Equal(Color4.White, view.Tiles[28, 15].Color);
				Assert.Equal(Colors.Guard, view.Tiles[30, 15].Color);

				string word = new string('w', 30);
				// Two 30-character words don't fit on one row. They wrap onto rows 14 and 15, and
				// the older line moves up to row 13.
				log.Add('>', word + " " + word, Color4.White);
				Show(12);
				Assert.Equal(word, GameFixture.Row(14, 28));
				Assert.Equal(word, GameFixture.Row(15, 28));
				Assert.Equal("a guard was here", GameFixture.Row(13, 28));

				log.TimeoutAll(0.05f);
				Show(4);
				Assert.Equal("", GameFixture.Row(15, 26));

				bool done = false;
				var bar = log.LoadingBar("Loading", 0.1f, () => done = true);
				// The callback stays unset for as long as the bar's enumerator is stepped. It has
				// run once the log has updated afterwards.
				while (bar.MoveNext())
					Assert.False(done);
				Show(12);
				Assert.True(done);
				Assert.Equal("Loading ▕██████████▏", GameFixture.Row(15, 28));
			});
		}
	}
}
