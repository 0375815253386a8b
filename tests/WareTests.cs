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

		/// <summary>Once the agent waits for its cue, waits at play speed until guard G, on the tile,
		/// turns from one way to the other, then gives GO.</summary>
		void GoWhen(Func<bool> waiting, int x, int y, Point2 from, Point2 to)
		{
			game.WaitUntil(waiting);
			game.Do(() => Game.StopSkipping());
			WhenTurned(x, y, from, to);
			game.Perform("GO");
		}

		/// <summary>Waits until guard G, on the tile, turns from one way to the other.</summary>
		void WhenTurned(int x, int y, Point2 from, Point2 to)
		{
			game.WaitUntil(() => Guard.Find("G").Pos == new Point2(x, y) && Guard.Find("G").Facing == from);
			game.WaitUntil(() => Guard.Find("G").Facing == to);
		}

		[Fact]
		public void Ware3()
		{
			game.Goto("WARE3");
			var term2 = game.Do(() => Terminal.Terminal.Find("2"));
			game.Do(() => Game.StartSkipping());
			// G paces its room, looking down through the lower windows and up through the upper
			// ones: each GO waits until it has turned away from the corridor the agent takes.
			GoWhen(() => GameFixture.LogText().Contains("is merciless"), 13, 12, Point2.Left, Point2.Up);
			GoWhen(() => Terminal.Terminal.Find("1").Hacked && !Terminal.Terminal.Find("1").Hacking,
				13, 11, Point2.Right, Point2.Down);
			game.WaitUntil(() => Game.LevelIndex == 19);
			// Hacking terminal 1 is what enables terminal 2.
			Assert.True(game.Do(() => term2.Enabled && term2.Hacked));
		}

		[Fact]
		public void GuardSeesThroughAWindow()
		{
			game.Goto("WARE3");
			game.Do(() => Game.StartSkipping());
			game.WaitUntil(() => GameFixture.LogText().Contains("is merciless"));
			game.Do(() => Game.StopSkipping());
			WhenTurned(13, 12, Point2.Left, Point2.Up);
			// GO at play speed, then STOP under the lower windows: G turns down and sees the agent
			// through them.
			game.Do(() => Game.Input.Perform("GO"));
			game.At(13, 14);
			game.Do(() => Game.Input.Perform("STOP"));
			game.WaitUntil(() => Guard.Find("G").State == GuardState.Chasing);
			Assert.True(game.Do(() => Guard.Find("G").Y < 13 && Game.Level.Player.Y == 14 && Game.Level.LockedDown));
		}

		[Fact]
		public void Ware4()
		{
			game.Goto("WARE4");
			game.Do(() => Game.StartSkipping());
			// G circles its room, and sees out of its doorway onto the bottom corridor only while it
			// comes down its east side: each GO onto that corridor waits until it has turned west.
			GoWhen(() => !Game.Level.Scanning, 13, 13, Point2.Down, Point2.Left);
			// No cue for the short way through B.
			game.OpenWhenEnabled("B");
			game.At(21, 14);
			game.Perform("OPEN A");
			GoWhen(() => Door.Find("A").Open, 13, 13, Point2.Down, Point2.Left);
			Go(() => WideDoor.Find("C").Enabled, "OPEN C");
			game.WaitUntil(() => Game.LevelIndex == 20);
		}

		[Fact]
		public void Ware5()
		{
			game.Goto("WARE5");
			game.Do(() => Game.StartSkipping());
			// S and T lie across the first leg, away from the security guard: both go off at once.
			Go(() => GameFixture.LogText().Contains("we're in deep trouble"), "OFF S", "OFF T");
			// U lies across the second leg and up through G's beat: off once G has crossed it, and on
			// again once the agent is past, before G comes back.
			game.At(12, 14);
			game.Do(() => Game.StopSkipping());
			game.WaitUntil(() => Guard.Find("G").Pos == new Point2(16, 10) && Guard.Find("G").Facing == Point2.Right);
			game.Do(() => { Game.Input.Perform("OFF U"); Game.Input.Perform("OFF V"); Game.Input.Perform("GO"); });
			game.WaitUntil(() => Game.Level.Player.X > 15);
			game.Perform("ON U");
			game.WaitUntil(() => Game.LevelIndex == 21);
		}

		[Fact]
		public void SecurityGuardFindsATripOff()
		{
			game.Goto("WARE5");
			game.Do(() => Game.StartSkipping());
			Go(() => GameFixture.LogText().Contains("we're in deep trouble"), "OFF S", "OFF T");
			game.At(12, 14);
			// U left off: G walks into its beam and sees it was tampered with.
			game.Do(() => { Game.StopSkipping(); Game.Input.Perform("OFF U"); });
			game.WaitUntil(() => Game.Level.LockedDown);
			Assert.Equal(new Point2(15, 10), game.Do(() => Guard.Find("G").Pos));
			game.WaitUntil(() => GameFixture.LogText().Contains("tampered tripwire detected"));
		}

		[Fact]
		public void ATripsBeamStopsAtTheMapsPerimeter()
		{
			// POD1's map is bounded by a perimeter, with no walls round it.
			game.Goto("POD1");
			game.Do(() => new Laser { Pos = new Point2(3, 2) }.LoadJson(Json.ParseObject("{\"dir\": \"up\"}")));
		}

		[Fact]
		public void Ware6()
		{
			game.Goto("WARE6");
			game.Do(() => Game.StartSkipping());
			Go(() => !Game.Level.Scanning);
			// G circles its room, looking out of its west doorway onto the agent's way up and out of
			// its north one onto the way east: each GO waits until it has turned east along its
			// north side, its back to both.
			GoWhen(() => Terminal.Terminal.Find("2").Enabled, 10, 7, Point2.Up, Point2.Right);
			game.OpenWhenEnabled("A");
			GoWhen(() => WideDoor.Find("A").Open, 10, 7, Point2.Up, Point2.Right);
			game.WaitUntil(() => Game.LevelIndex == 22);
		}
	}
}
