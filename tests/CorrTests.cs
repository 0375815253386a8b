using System;
using Gaia.Engine;
using Terminal;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The corridors' levels, each played from GOTO with the commands its dialogue asks for, fast
	/// as the game's replay runs, to the level that follows.
	/// </summary>
	[Collection("Game")]
	public class CorrTests
	{
		readonly GameFixture game;
		public CorrTests(GameFixture game) => this.game = game;

		/// <summary>Opens a door once the player waits on the tile in front of it.</summary>
		void Open(int x, int y, string door)
		{
			game.At(x, y);
			game.Perform("OPEN " + door);
		}

		/// <summary>Waits at play speed until guard G1 is where the moment needs it, then performs the
		/// lines at replay speed.</summary>
		void WhenGuard(Func<Guard, bool> moment, params string[] lines) =>
			game.PerformWhen(() => moment(Guard.Find("G1")), lines);

		[Fact]
		public void Corr1()
		{
			game.Goto("CORR1");
			game.Do(() => Game.StartSkipping());
			game.When("we'll have to be quick!", "OPEN A");
			// The doors share a circuit: opening B closes A.
			Open(7, 10, "B");
			Assert.True(game.Do(() => Door.Find("B").Open && Door.Find("A").Closed));
			// C opens as the guard walks back down its room; the player is through D before it
			// comes up again.
			game.At(11, 10);
			game.Do(() => Game.StopSkipping());
			game.WaitUntil(() => Guard.Find("G1").Facing == Point2.Down && Guard.Find("G1").Y >= 11);
			game.Do(() => Game.Input.Perform("OPEN C"));
			Open(16, 10, "D");
			game.OpenWhenEnabled("X");
			game.WaitUntil(() => Game.LevelIndex == 6);
		}

		[Fact]
		public void Corr2()
		{
			game.Goto("CORR2");
			// One door open at a time: each opens as the player reaches it, closing the last.
			Open(2, 16, "A");
			Open(4, 16, "X");
			game.OpenWhenEnabled("F");
			Open(12, 12, "B");
			Open(12, 8, "Y");
			Open(13, 4, "D");
			Open(16, 4, "E");
			game.WaitUntil(() => Point2.Distance45(Game.Level.Player.Pos, Door.Find("C").Pos) < 2);
			game.Perform("OPEN C");
			game.OpenWhenEnabled("Z");
			Open(21, 11, "W");
			game.WaitUntil(() => Game.LevelIndex == 7);
		}

		/// <summary>A tall or a wide door doesn't close on the player in its last middle cell.</summary>
		[Theory]
		[InlineData("F", 0, 1)]
		[InlineData("Z", 1, 0)]
		public void ADoorDoesNotCloseOnThePlayer(string door, int dx, int dy)
		{
			game.Goto("CORR2");
			Assert.True(game.Do(() =>
			{
				var d = Game.Level.Find<IOpenable>(o => o.Symbol == door);
				d.SetOpen(true, false);
				Game.Level.Player.Pos = d.Center + new Point2(dx, dy);
				return !d.SetOpen(false, true) && d.Open;
			}));
		}

		[Fact]
		public void Corr3()
		{
			game.Goto("CORR3");
			game.Do(() => Game.StartSkipping());
			game.When("hopefully we can still sneak", "OPEN A");
			// The officers cross the corridor by their own doors; the player sneaks past once they
			// have gone through, G1 down and G2 up.
			game.At(8, 6);
			WhenGuard(g => g.Facing == Point2.Down && g.Y >= 8, "OPEN B", "OPEN C", "OPEN D");
			game.When("got it!", "OPEN X");
			game.WaitUntil(() => Game.LevelIndex == 8);
		}

		[Fact]
		public void ANoiseDrawsAGuardFromItsPostAndItGoesBack()
		{
			game.Goto("CORR7");
			game.Do(() => Game.StartSkipping());
			game.When("i just need to hack into one", "NOISE 2");
			game.WaitUntil(() => Guard.Find("G1").State == GuardState.Investigating && Guard.Find("G1").Y == 10);
			game.WaitUntil(() => Guard.Find("G1").State == GuardState.Standing && Guard.Find("G1").Y == 12
				&& Guard.Find("G1").Facing == Point2.Right);
		}

		[Fact]
		public void SecurityOfficersWalkThroughClosedDoors()
		{
			game.Goto("CORR3");
			game.WaitUntil(() => Game.Level.Find<Door>(d => d.Closed && d.Pos == Guard.Find("G1").Pos) != null);
			game.WaitUntil(() => Guard.Find("G1").Y > 7);
		}

		[Fact]
		public void Corr4()
		{
			game.Goto("CORR4");
			game.Do(() => Game.StartSkipping());
			game.WaitUntil(() => GameFixture.LogText().Contains("you'll have to buy me some time"));
			// The player goes to the terminal while the guard walks away down its hall; the guard
			// would come up to it during the hack, and a noise at terminal 2 sends it back.
			WhenGuard(g => g.Facing == Point2.Left && g.Y == 15 && g.X <= 11, "OPEN A");
			WhenGuard(g => Terminal.Terminal.Find("1").Hacking && g.Y == 15, "NOISE 2");
			game.WaitUntil(() => Guard.Find("G1").State == GuardState.Investigating);
			game.OpenWhenEnabled("X");
			game.WaitUntil(() => Game.LevelIndex == 9);
		}

		[Fact]
		public void Corr5()
		{
			game.Goto("CORR5");
			game.Do(() => Game.StartSkipping());
			game.When("i'll need time to hack again", "OPEN A");
			game.Perform("OPEN B");
			game.OpenWhenEnabled("Y");
			// Y closed behind the player; the way down is back through it.
			game.When("i'll go on your cue", "OPEN Y");
			// The cue waits for the officer behind the windows to walk on from the first one.
			game.WaitUntil(() => Point2.Distance45(Game.Level.Player.Pos, WideDoor.Find("X").Center) < 2);
			WhenGuard(g => g.Facing == Point2.Right && g.Y == 9, "OPEN X", "OPEN C");
			game.WaitUntil(() => Game.LevelIndex == 10);
		}

		[Fact]
		public void Corr7()
		{
			game.Goto("CORR7");
			game.Do(() => Game.StartSkipping());
			game.WaitUntil(() => GameFixture.LogText().Contains("i just need to hack into one"));
			// Noises at terminals 2 and 4 turn the guards to the walls, and the walk goes round
			// behind them.
			game.Do(() => { Game.StopSkipping(); Game.Input.Perform("NOISE 2"); Game.Input.Perform("NOISE 4"); });
			game.WaitUntil(() => Guard.Find("G1").Facing == Point2.Up && Guard.Find("G2").Facing == Point2.Down);
			game.Do(() => { Game.StartSkipping(); Game.Input.Perform("OPEN A"); Game.Input.Perform("OPEN B"); });
			game.OpenWhenEnabled("X");
			game.WaitUntil(() => Game.LevelIndex == 11);
		}
	}
}
