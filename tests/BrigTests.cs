using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Gaia.Engine;
using Terminal;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The brig's levels, each played from GOTO with the commands its dialogue asks for, fast as
	/// the game's replay runs, to the level that follows; and the commands and keys they teach.
	/// </summary>
	[Collection("Game")]
	public class BrigTests
	{
		readonly GameFixture game;
		public BrigTests(GameFixture game) => this.game = game;

		[Fact]
		public void Brig1()
		{
			game.Goto("BRIG1");
			game.WaitUntil(() => GameFixture.LogText().Contains("Press ENTER to continue"), 30);
			game.Press(KeyCode.Return);
			game.WaitUntil(() => GameFixture.LogText().Contains("Unknown signal received"), 30);
			game.Do(() => Game.StartSkipping());
			game.When("hello, if you're recieving", "PING 1");
			game.When("if that's ok...", "PING 1");
			game.When("can you try a «SCAN» command?", "SCAN");
			game.When("if that's what you're seeing", "PING 1");
			game.When("for example: OPEN [?]", "OPEN A");
			game.When("got it! now do another «SCAN»", "SCAN");
			game.When("make sure to ping the correct terminal!", "PING 2");
			// The crossings go behind the guard while it walks away down the hall.
			game.WaitUntil(() => GameFixture.LogText().Contains("when the guard turns away"));
			WhenGuard(g => g.Facing == Point2.Left && g.X <= 7, "OPEN B", "OPEN X");
			game.At(12, 14);
			game.When("are you able to «CLOSE»", "CLOSE X");
			game.WaitUntil(() => GameFixture.LogText().Contains("let's do the same thing again"));
			game.At(15, 14);
			WhenGuard(g => g.Facing == Point2.Left && g.X <= 12 && g.X > 8, "OPEN Y", "OPEN D");
			game.At(20, 6);
			game.When("i made it!", "CLOSE D");
			game.When("see if the terminal i'm at", "NOISE 4");
			// A noise at terminal 3 draws the guard out of the hall into the room below.
			game.WaitUntil(() => Door.Find("D").Enabled);
			game.Do(() => { Game.Input.Perform("OPEN X"); Game.Input.Perform("NOISE 3"); });
			WhenGuard(g => g.State == GuardState.Investigating && g.Y >= 14, "OPEN D", "OPEN B");
			game.WaitUntil(() => Game.LevelIndex == 2);
		}

		[Fact]
		public void Brig2()
		{
			game.Goto("BRIG2");
			game.WaitUntil(() => Terminal.Terminal.Find("1").Enabled);
			game.Perform("PING 1");
			game.When("but i have to keep moving", "PING 1");
			game.When("have you scanned this area?", "SCAN");
			game.When("i'm trusting you", "OPEN A");
			// The break waits at B until the guard in the lower hall walks away from it.
			game.WaitUntil(() => Point2.Distance45(Game.Level.Player.Pos, Door.Find("B").Pos) < 2);
			WhenGuard(g => g.Facing == Point2.Right && g.X >= 12, "OPEN B", "OPEN D");
			game.WaitUntil(() => Game.LevelIndex == 3);
		}

		[Fact]
		public void Brig3()
		{
			game.Goto("BRIG3");
			game.Do(() => Game.StartSkipping());
			game.When("anyway, the next", "SCAN");
			game.When("you've gotten me this far", "OPEN A");
			// The guard beyond B watches it until a noise at terminal 2 draws it aside.
			game.Perform("NOISE 2");
			WhenGuard(g => g.State == GuardState.Investigating && g.Y == 12, "OPEN B", "OPEN C");
			game.OpenWhenEnabled("X");
			game.WaitUntil(() => Game.LevelIndex == 4);
		}

		[Fact]
		public void Brig4()
		{
			game.Goto("BRIG4");
			// The grave key reloads the level and fast-forwards it to its next checkpoint, here the
			// end of the opening talk, where door A comes back.
			var intro = game.Do(() => Game.Level);
			game.Press(KeyCode.Grave);
			game.WaitUntil(() => Game.Level != intro && !Game.Skipping && Door.Find("A").Enabled);
			// The player takes its turns behind the guard: along the hall while it walks east, and
			// past its corner at B and C once it has gone back down the hall.
			WhenGuard(g => g.Facing == Point2.Right && g.Y == 10 && g.X >= 8 && g.X <= 10, "OPEN A", "OPEN X");
			game.At(13, 7);
			WhenGuard(g => g.Facing == Point2.Left && g.Y == 10 && g.X <= 12, "OPEN B", "OPEN C");
			game.WaitUntil(() => Game.LevelIndex == 5);
		}

		/// <summary>Waits at play speed until guard G1 is where the moment needs it, then performs the
		/// lines at replay speed.</summary>
		void WhenGuard(Func<Guard, bool> moment, params string[] lines) =>
			game.PerformWhen(() => moment(Guard.Find("G1")), lines);

		/// <summary>Performs the lines at play speed and waits for the log to show the last one
		/// refused with the error.</summary>
		void Refused(string error, params string[] lines)
		{
			game.Do(() => { Game.StopSkipping(); foreach (var line in lines) Game.Input.Perform(line); });
			game.WaitUntil(() => GameFixture.LogText().Contains(lines[^1] + "\n! " + error));
		}

		[Fact]
		public void BrigCommandsActOrAreRefused()
		{
			game.Goto("BRIG2");
			game.WaitUntil(() => Terminal.Terminal.Find("1").Enabled);
			Refused("command failed (no receivers)", "PING 9");
			game.Perform("PING 1");
			game.When("but i have to keep moving", "PING 1");
			game.WaitUntil(() => GameFixture.LogText().Contains("have you scanned this area?"));
			Refused("scan already in progress", "SCAN", "SCAN");
			game.WaitUntil(() => !Game.Level.Scanning);
			Refused("scan already in progress", "RESCAN", "RESCAN");
			game.Do(() => Game.StartSkipping());
			game.When("i'm trusting you", "OPEN C");
			Refused("cannot open Z (not found)", "OPEN Z");
			Refused("cannot close Z (not found)", "CLOSE C", "CLOSE Z");
			Refused("command failed (no receivers)", "NOISE 2", "NOISE 9");
			// Only the commands that acted are kept for the replay.
			var performed = game.Do(() =>
			{
				var list = new List<PerformedCommand>();
				Game.Input.GetPerformed(list);
				return list.ConvertAll(c => c.Text);
			});
			Assert.Equal(new[] { "PING 1", "PING 1", "SCAN", "RESCAN", "OPEN C", "CLOSE C", "NOISE 2" }, performed);
		}

		[Fact]
		public void ResetDisconnectAndDeathReplayToTheCheckpoint()
		{
			game.Goto("BRIG3");
			game.Do(() => Game.StartSkipping());
			game.When("anyway, the next", "SCAN");
			game.When("you've gotten me this far", "OPEN A");
			game.Perform("NOISE 2");
			WhenGuard(g => g.State == GuardState.Investigating && g.Y == 12, "OPEN B");
			// A replay's checkpoints are not saved, so door C opens at play speed, and the level
			// saves the checkpoint after the service panel.
			game.WaitUntil(() => Point2.Distance45(Game.Level.Player.Pos, Door.Find("C").Pos) < 2);
			game.Do(() => { Game.StopSkipping(); Game.Input.Perform("OPEN C"); });
			game.WaitUntil(() => Game.AutoSaveID == 3);
			Action[] ends =
			{
				() => Game.Input.Perform("RESET"),
				() => Game.Input.Perform("DISCONNECT"),
				// As when a guard catches the player.
				() => Game.Level.Player.Die()
			};
			foreach (var end in ends)
			{
				var before = game.Do(() => Game.Level);
				game.Do(end);
				// The level loads again and its replay stops at the checkpoint: the player past the
				// panel, door C shut behind, X to open.
				game.WaitUntil(() => Game.Level != before && !Game.Skipping && Game.Input.Enabled
					&& Game.Level.Player.X >= 16 && Game.Level.Player.Y <= 8
					&& Door.Find("C").Closed && WideDoor.Find("X").Enabled);
			}
		}

		[Fact]
		public void AGuardThatSeesThePlayerCatchesItAndTheLevelReplays()
		{
			game.Goto("BRIG3");
			game.Do(() => Game.StartSkipping());
			game.When("anyway, the next", "SCAN");
			// At play speed, so the level saves its checkpoint before the walk.
			game.Do(() => Game.StopSkipping());
			game.When("you've gotten me this far", "OPEN A");
			game.At(11, 11);
			// B opens while the guard beyond it looks this way.
			var before = game.Do(() => Game.Level);
			game.Perform("OPEN B");
			game.WaitUntil(() => Guard.Find("G1").State == GuardState.Chasing);
			game.WaitUntil(() => !Game.Level.Player.Alive);
			game.WaitUntil(() => Game.Level != before && !Game.Skipping && Game.Input.Enabled
				&& Door.Find("A").Enabled && Door.Find("B").Closed && Game.Level.Player.Y < 10);
		}

		[Fact]
		public void SkipGotoRestartAndEscapeMoveBetweenLevels()
		{
			game.Goto("BRIG2");
			game.Perform("SKIP");
			game.WaitUntil(() => Game.Level is Brig3UseSound && Game.Level.Running);
			Assert.Equal(2, game.Do(() => { Game.Input.Perform("GOTO 2"); return Game.LevelIndex; }));
			Assert.Equal(3, game.Do(() => { Game.Input.Perform("GOTO NEXT"); return Game.LevelIndex; }));
			game.Perform("RESTART");
			game.WaitUntil(() => Game.Level is Title);
			game.Goto("BRIG2");
			game.Press(KeyCode.Escape);
			game.WaitUntil(() => Game.Level is Title);
		}

		[Fact]
		public void QOnTheTitleEndsTheProgram()
		{
			// The tests' own game leaves its title, so a stray Q can't end it.
			game.Goto("BRIG2");
			string dir = AppContext.BaseDirectory;
			string project = Path.GetFullPath(Path.Combine(dir, "../../.."));
			string dll = Path.Combine(project, "../Terminal.Mac", Path.GetRelativePath(project, dir), "TerminalMac.dll");
			var start = new ProcessStartInfo("dotnet", dll);
			string data = Directory.CreateTempSubdirectory("terminal-quit-").FullName;
			start.Environment["XDG_DATA_HOME"] = data;
			using var program = Process.Start(start);
			try
			{
				// The title reads Q once its scan is over; until then Q goes again to the program's
				// window, brought to the front.
				string[] pressQ =
				{
					"search", "--all", "--onlyvisible", "--pid", program.Id.ToString(), "",
					"windowactivate", "--sync", "key", "q"
				};
				for (int i = 0; i < 60 && !program.HasExited; i++)
				{
					using (var xdotool = Process.Start("xdotool", pressQ))
					{
						if (!xdotool.WaitForExit(5000))
							xdotool.Kill();
					}
					program.WaitForExit(1000);
				}
				Assert.True(program.HasExited);
				Assert.Equal(0, program.ExitCode);
			}
			finally
			{
				if (!program.HasExited)
					program.Kill();
				Directory.Delete(data, true);
			}
		}
	}
}
