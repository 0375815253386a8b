using System;
using Gaia.Engine;
using Terminal;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The warehouse's levels, each played from GOTO with the commands its dialogue asks for, fast
	/// as the game's replay runs, to the level that follows. The agent sets out on each route only
	/// on GO.
	/// </summary>
	[Collection("Game")]
	public class WareTests
	{
		readonly GameFixture game;
		public WareTests(GameFixture game) => this.game = game;

		/// <summary>Once the agent waits for its cue, performs the lines and then GO.</summary>
		void Go(Func<bool> waiting, params string[] lines)
		{
			game.WaitUntil(waiting);
			foreach (var line in lines)
				game.Perform(line);
			game.Perform("GO");
		}

		/// <summary>Gives the cue at normal speed, so the test can follow the agent tile by tile.</summary>
		void GoSlowly()
		{
			game.WaitUntil(() => GameFixture.LogText().Contains("i'll wait for your cue"));
			game.Do(() => { Game.StopSkipping(); Game.Input.Perform("GO"); });
		}

		[Fact]
		public void Ware1()
		{
			game.Goto("WARE1");
			game.Do(() => Game.StartSkipping());
			game.When("can you try a", "SCAN");
			// The wrong trip off: the agent walks into the live trip S and the level locks down,
			// then the trip kills it and the level starts over.
			game.When("you can probably only turn off", "OFF T");
			GoSlowly();
			game.WaitUntil(() => Game.Level.LockedDown && Game.Level.Player.Pos == new Point2(9, 15));
			var first = game.Do(() => Game.Level);
			game.WaitUntil(() => Game.Level != first && Game.Level.Running);
			game.Do(() => Game.StartSkipping());
			game.When("can you try a", "SCAN");
			game.When("you can probably only turn off", "OFF S");
			GoSlowly();
			// STOP between the trips S and U holds the agent; turning U off turns S back on.
			game.At(12, 13);
			game.Perform("STOP");
			game.Perform("OFF U");
			var stopped = game.Do(() => Game.Level.Player.Pos);
			game.Frames(3);
			Assert.True(game.Do(() => Game.Level.Player.Pos == stopped && Laser.Find("S").On && !Laser.Find("U").On));
			game.Perform("GO");
			Go(() => TallDoor.Find("X").Enabled && Game.Level.Player.Pos == new Point2(9, 7), "OPEN X", "OFF T");
			game.WaitUntil(() => Game.LevelIndex == 17);
		}

		[Fact]
		public void Ware2()
		{
			game.Goto("WARE2");
			game.Do(() => Game.StartSkipping());
			Go(() => !Game.Level.Scanning, "OFF S");
			Go(() => WideDoor.Find("A").Enabled, "OPEN A", "OFF T");
			Go(() => WideDoor.Find("B").Enabled, "OPEN B", "OFF U");
			game.WaitUntil(() => Game.LevelIndex == 18);
		}

		[Fact]
		public void Ware3()
		{
			game.Goto("WARE3");
			game.Do(() => Game.StartSkipping());
			Go(() => GameFixture.LogText().Contains("is merciless"));
			Go(() => Terminal.Terminal.Find("1").Hacked && !Terminal.Terminal.Find("1").Hacking);
			game.WaitUntil(() => Game.LevelIndex == 19);
		}

		[Fact]
		public void Ware4()
		{
			game.Goto("WARE4");
			game.Do(() => Game.StartSkipping());
			Go(() => !Game.Level.Scanning);
			// No cue for the short way through B.
			game.OpenWhenEnabled("B");
			Go(() => Game.Level.Player.Pos == new Point2(21, 14), "OPEN A");
			Go(() => WideDoor.Find("C").Enabled, "OPEN C");
			game.WaitUntil(() => Game.LevelIndex == 20);
		}

		[Fact]
		public void Ware5()
		{
			game.Goto("WARE5");
			game.Do(() => Game.StartSkipping());
			Go(() => GameFixture.LogText().Contains("we're in deep trouble"));
			Go(() => Game.Level.Player.Pos == new Point2(12, 14));
			game.WaitUntil(() => Game.LevelIndex == 21);
		}

		[Fact]
		public void Ware6()
		{
			game.Goto("WARE6");
			game.Do(() => Game.StartSkipping());
			Go(() => !Game.Level.Scanning);
			Go(() => Terminal.Terminal.Find("2").Enabled);
			Go(() => WideDoor.Find("A").Enabled, "OPEN A");
			game.WaitUntil(() => Game.LevelIndex == 22);
		}
	}
}
