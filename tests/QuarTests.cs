using System;
using Gaia.Engine;
using Terminal;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Quarantine's levels, each played from GOTO with the commands its dialogue asks for, fast as
	/// the game's replay runs, to the level that follows.
	/// </summary>
	[Collection("Game")]
	public class QuarTests
	{
		readonly GameFixture game;
		public QuarTests(GameFixture game) => this.game = game;

		[Fact]
		public void Quar1()
		{
			game.Goto("QUAR1");
			game.Do(() => Game.StartSkipping());
			game.WaitUntil(() => GameFixture.LogText().Contains("see if you can"));
			// TURN steps Q through its two directions and round again; it starts on the hall.
			var facings = new Point2[4];
			facings[0] = game.Do(() => Camera.Find("Q").Facing);
			for (int i = 1; i < facings.Length; i++)
			{
				game.Perform("TURN Q");
				facings[i] = game.Do(() => Camera.Find("Q").Facing);
			}
			Assert.Equal(new[] { Point2.Down, Point2.Left, Point2.Down, Point2.Left }, facings);
			game.Perform("OPEN A");
			game.Perform("OPEN B");
			game.Perform("OPEN D");
			game.WaitUntil(() => WideDoor.Find("X").Enabled);
			game.Perform("OPEN D");
			game.Perform("OPEN X");
			game.WaitUntil(() => Game.LevelIndex == 12);
		}

		[Fact]
		public void ACameraGivenTwoDirectionsTurnsBetweenThem()
		{
			game.Goto("QUAR1");
			var facings = game.Do(() =>
			{
				var camera = new Camera();
				camera.LoadJson(Json.ParseObject("{\"dir1\": \"down\", \"dir2\": \"left\"}"));
				camera.Turn();
				var second = camera.Facing;
				camera.Turn();
				return new[] { second, camera.Facing };
			});
			Assert.Equal(new[] { Point2.Left, Point2.Down }, facings);
		}

		[Fact]
		public void ACameraInALevelWithNoPlayerWatchesTheSpecimen()
		{
			game.Goto("ENG2");
			game.Do(() =>
			{
				var camera = new Camera { ID = -1, Pos = Game.Level.Specimen.Pos + new Point2(3, 0) };
				camera.LoadJson(Json.ParseObject("{\"dir1\": \"left\"}"));
				Game.Level.Add(camera);
			});
			game.WaitUntil(() => GameFixture.LogText().Contains("camera detected intruder") && Game.Level.LockedDown);
		}

		[Fact]
		public void AGuardThatBeganAsleepGoesBackToItsPostToSleepAgain()
		{
			game.Goto("QUAR1");
			game.Do(() => Game.StartSkipping());
			game.WaitUntil(() => Game.Level.Find<Guard>().State == GuardState.Sleeping);
			// Sent to look at camera Q, as a noise there would send it.
			game.Do(() => Game.Level.Find<Guard>().SetInvestigate(Camera.Find("Q")));
			game.WaitUntil(() => Game.Level.Find<Guard>().State == GuardState.Investigating);
			game.WaitUntil(() => Game.Level.Find<Guard>().State == GuardState.Sleeping);
			Assert.Equal(new Point2(16, 8), game.Do(() => Game.Level.Find<Guard>().Pos));
		}

		[Fact]
		public void CameraSendsTheGuardThatCatchesThePlayer()
		{
			// The level saves its checkpoint once TURN is given.
			var first = game.ReachCheckpoint("QUAR1", "if it spots me");
			// Q still faces the hall: it sees the player come through A and sends the guard.
			game.Perform("OPEN A");
			game.WaitUntil(() => !first.Player.Alive);
			Assert.True(game.Do(() => GameFixture.LogText().Contains("camera detected intruder")
				&& Point2.Distance45(first.Find<Guard>().Pos, first.Player.Pos) < 1.5f));
			game.WaitUntil(() => Game.Level != first && Game.Level.Running && !Game.Skipping && Game.Input.Enabled
				&& Game.Level.Player.X < 9 && Camera.Find("Q").Facing == Point2.Down);
		}

		[Fact]
		public void Quar2()
		{
			game.Goto("QUAR2");
			game.Do(() => Game.StartSkipping());
			// Camera P watches the corridor from A up to B, and R the one from C up to the exit.
			game.When("lets keep going", "TURN P");
			game.WaitUntil(() => Camera.Find("P").Facing == Point2.Right);
			game.Perform("OPEN A");
			game.Perform("OPEN B");
			game.OpenWhenEnabled("X");
			game.OpenWhenEnabled("Y");
			game.Perform("TURN R");
			game.WaitUntil(() => Camera.Find("R").Facing == Point2.Left);
			game.Perform("OPEN C");
			game.Perform("OPEN D");
			game.WaitUntil(() => Game.LevelIndex == 13);
		}

		[Fact]
		public void Quar3()
		{
			game.Goto("QUAR3");
			game.Do(() => Game.StartSkipping());
			game.When("i can hack in", "OPEN A");
			game.Perform("OPEN B");
			game.OpenWhenEnabled("C");
			// Camera Q watches the junction below D until it is turned down the wall.
			game.WaitUntil(() => Door.Find("D").Enabled);
			game.Perform("TURN Q");
			game.WaitUntil(() => Camera.Find("Q").Facing == Point2.Down);
			game.Perform("OPEN D");
			game.OpenWhenEnabled("E");
			game.WaitUntil(() => Game.LevelIndex == 14);
		}

		[Fact]
		public void Quar4()
		{
			game.Goto("QUAR4");
			game.Do(() => Game.StartSkipping());
			game.WaitUntil(() => Game.Input.Enabled);
			game.Perform("PING 1");
			game.When("can you scan?", "SCAN");
			// Camera Q watches the hall's north side, the way to terminal 2, from the east; G1 and G2
			// pace its south side behind the wall down the middle.
			game.When("this place is SWARMING", "TURN Q");
			game.WaitUntil(() => Camera.Find("Q").Facing == Point2.Down);
			game.Perform("OPEN A");
			game.OpenWhenEnabled("B");
			// G3 paces the corridor below C, the way to terminal 4. With the stranger at C, NOISE at
			// terminal 5 draws G3 into the dead end under it, facing the wall; C is opened while it
			// investigates there.
			game.WaitUntil(() => Door.Find("C").Enabled && Game.Level.Player.Pos == new Point2(3, 11)
				&& Guard.Find("G3").State == GuardState.Patrolling);
			game.Do(() => { Game.StopSkipping(); Game.Input.Perform("NOISE 5"); });
			game.PerformWhen(() => Guard.Find("G3").State == GuardState.Investigating, "OPEN C");
			game.OpenWhenEnabled("X");
			game.WaitUntil(() => Game.LevelIndex == 15);
		}

		/// <summary>Plays QUAR5 from its start to the GO/STOP choice.</summary>
		void Quar5ToChoice()
		{
			game.Do(() => Game.StartSkipping());
			game.OpenWhenEnabled("A");
			// A is shut behind the stranger, and input comes back once the specimen is taken.
			game.WaitUntil(() => Game.Input.Enabled && !Door.Find("A").Open);
			game.Perform("OPEN A");
			game.WaitUntil(() => GameFixture.LogText().Contains("so give me a"));
		}

		[Fact]
		public void Quar5()
		{
			game.Goto("QUAR5");
			Quar5ToChoice();
			// STOP ends in a disconnect and a fresh run of the same level.
			var stopped = game.Do(() => Game.Level);
			game.Perform("STOP");
			game.WaitUntil(() => Game.Level != stopped && Game.Level.Running);
			Assert.Equal(15, game.Do(() => Game.LevelIndex));
			Quar5ToChoice();
			game.Perform("GO");
			game.WaitUntil(() => Game.LevelIndex == 16);
		}
	}
}
