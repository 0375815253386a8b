using System;
using Gaia.Engine;
using Terminal;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The laboratory's levels, each played from GOTO with the commands its dialogue asks for, fast
	/// as the game's replay runs, to the level that follows.
	/// </summary>
	[Collection("Game")]
	public class LabTests
	{
		readonly GameFixture game;
		public LabTests(GameFixture game) => this.game = game;

		[Fact]
		public void Lab1()
		{
			game.Goto("LAB1");
			game.Do(() => Game.StartSkipping());
			game.When("open it open it", "OPEN A");
			game.WaitUntil(() => Game.LevelIndex == 23);
		}

		[Fact]
		public void Lab2()
		{
			game.Goto("LAB2");
			game.WaitUntil(() => Game.Input.Enabled);
			game.Perform("SCAN");
			// The scan starts the cutscene, which the player can't interrupt until the hunt is over.
			game.WaitUntil(() => GameFixture.LogText().Contains("i just"));
			Assert.False(game.Do(() => Game.Input.Enabled));
			game.When("SHIT shit shit", "OPEN X");
			game.WaitUntil(() => Game.LevelIndex == 24);
		}

		[Fact]
		public void Lab3()
		{
			game.Goto("LAB3");
			game.Do(() => Game.StartSkipping());
			game.OpenWhenEnabled("X");
			game.WaitUntil(() => Game.LevelIndex == 25);
		}

		/// <summary>
		/// Waits, at replay speed, for the specimen to stand on one node of its hunt and, at play
		/// speed, for it to step onto the next; then performs the lines together, at replay speed
		/// again.
		/// </summary>
		void Meet(Point2 from, Point2 to, params string[] lines)
		{
			game.WaitUntil(() =>
			{
				if (Game.Level.Specimen.Pos != from)
					return false;
				Game.StopSkipping();
				return true;
			});
			game.PerformWhen(() => Game.Level.Specimen.Pos == to, lines);
		}

		[Fact]
		public void Lab4()
		{
			game.Goto("LAB4");
			game.Do(() => Game.StartSkipping());
			game.When("remember, ", "OPEN X");
			// The agent sets out and is stopped out of the specimen's sight, short of the corridor
			// that its hunt comes down to; it goes on once the specimen has gone back up.
			game.Do(() => { Game.StopSkipping(); Game.Input.Perform("GO"); });
			game.At(5, 14);
			game.Perform("STOP");
			Meet(new Point2(11, 16), new Point2(3, 8), "GO");
			game.WaitUntil(() => Game.LevelIndex == 26);
		}

		[Fact]
		public void GoInTheSpecimensSightKillsAndReplaysToTheCheckpoint()
		{
			var first = game.ReachCheckpoint("LAB4", "they need to hunt");
			game.Perform("OPEN X");
			Meet(new Point2(19, 4), new Point2(11, 16), "GO");
			game.WaitUntil(() => !first.Player.Alive);
			// The level loads again and its replay stops at the checkpoint, the agent at its start.
			game.WaitUntil(() => Game.Level != first && !Game.Skipping && Game.Input.Enabled
				&& Game.Level.Player.Pos == new Point2(3, 11));
		}

		[Fact]
		public void Lab5()
		{
			game.Goto("LAB5");
			game.Do(() => Game.StartSkipping());
			game.WaitUntil(() => Game.Input.Enabled);
			// Each way across the hall is taken while the specimen, its hunt through the hall
			// done, keeps to the far corner of its room.
			Meet(new Point2(13, 13), new Point2(21, 18), "GO");
			game.WaitUntil(() => WideDoor.Find("X").Enabled);
			Meet(new Point2(13, 13), new Point2(21, 18), "OPEN B", "OPEN X", "GO");
			game.WaitUntil(() => Game.LevelIndex == 27);
		}

		[Fact]
		public void Lab6()
		{
			game.Goto("LAB6");
			game.Do(() => Game.StartSkipping());
			// The specimen's hunt finds the guard in its room and kills it.
			game.WaitUntil(() => !Game.Level.Find<Guard>().Alive);
			game.WaitUntil(() => Game.Input.Enabled);
			// The specimen hunts down through the open X into the agent's way. The agent sets
			// out, STOP holds it out of that sight while the specimen looks, and it goes on once
			// the specimen has walked off.
			game.Do(() => { Game.StopSkipping(); Game.Input.Perform("GO"); });
			game.At(5, 11);
			game.Perform("STOP");
			game.WaitUntil(() => Game.Level.Specimen.Pos == new Point2(12, 10));
			Assert.InRange(game.Do(() => Game.Level.Player.X), 5, 6);
			Meet(new Point2(12, 10), new Point2(4, 7), "GO");
			game.WaitUntil(() => Game.LevelIndex == 28);
		}

		[Fact]
		public void Lab7()
		{
			game.Goto("LAB7");
			game.Do(() => Game.StartSkipping());
			game.WaitUntil(() => Game.Input.Enabled);
			// The specimen hunts through the hall. A NOISE at a terminal in its room, while it is
			// there, draws it off to the terminal, which it destroys, and the agent crosses
			// meanwhile.
			Meet(new Point2(16, 12), new Point2(8, 17), "NOISE 1");
			game.PerformWhen(() => Game.Level.Specimen.Investigating, "GO");
			game.WaitUntil(() => Terminal.Terminal.Find("1").Char == Chars.TerminalDestroyed);
			// Done with the terminal, it hunts again, no longer investigating.
			game.WaitUntil(() => Game.Level.Specimen.Hunting);
			Assert.False(game.Do(() => Game.Level.Specimen.Investigating));
			game.WaitUntil(() => WideDoor.Find("X").Enabled);
			Meet(new Point2(16, 12), new Point2(8, 17), "NOISE 2");
			game.PerformWhen(() => Game.Level.Specimen.Investigating, "OPEN C", "OPEN X", "GO");
			game.WaitUntil(() => Game.LevelIndex == 29);
		}

		[Fact]
		public void Lab9()
		{
			game.Goto("LAB9");
			game.Do(() => Game.StartSkipping());
			game.WaitUntil(() => Game.Input.Enabled);
			// Door E shut, the specimen can't look through it into the corridor; door F is on its
			// way into the shaft up to the exit, so the agent waits out of sight until it has come
			// back through F.
			game.Do(() => { Game.StopSkipping(); Game.Input.Perform("CLOSE E"); Game.Input.Perform("GO"); });
			game.At(12, 18);
			game.Perform("STOP");
			Meet(new Point2(18, 11), new Point2(9, 14), "GO");
			game.WaitUntil(() => Game.LevelIndex == 31);
		}

		[Fact]
		public void Lab10()
		{
			game.Goto("LAB10");
			game.Do(() => Game.StartSkipping());
			// Once the pursuer has killed G2, (12,13) is no longer a hunt tile and its hunt goes
			// round by the corridor and B instead, in sight of terminal 1. The agent goes once the
			// pursuer is back in its room.
			game.WaitUntil(() => !Guard.Find("G2").Alive && Game.Input.Enabled);
			game.Do(() => Game.StopSkipping());
			game.WaitUntil(() => Game.Level.Specimen.Y == 16);
			game.PerformWhen(() => Game.Level.Specimen.Pos == new Point2(9, 14), "GO");
			game.WaitUntil(() => Game.LevelIndex == 32);
		}

		/// <summary>The levels that need one GO once the player can type.</summary>
		[Theory]
		[InlineData("LAB8", 30)]
		public void GoOnce(string level, int next)
		{
			game.Goto(level);
			game.Do(() => Game.StartSkipping());
			game.WaitUntil(() => Game.Input.Enabled);
			game.Perform("GO");
			game.WaitUntil(() => Game.LevelIndex == next);
		}
	}
}
