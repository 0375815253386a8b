using System;
using Gaia.Engine;
using Terminal;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The hangar's levels and the escape pod, each played from GOTO with the commands its dialogue
	/// asks for, fast as the game's replay runs, to the level that follows or to the game's end.
	/// </summary>
	[Collection("Game")]
	public class HangTests
	{
		readonly GameFixture game;
		public HangTests(GameFixture game) => this.game = game;

		/// <summary>
		/// Shoots the gun in column x on the frame that sees the approaching hunter a column short of
		/// it or under it (a shot a step late finds no gun beside the hunter). The talk is skipped,
		/// the approach walked at normal speed: a watch on every frame stops skipping once it starts,
		/// by when a frame of skipping has moved the hunter two columns at most.
		/// </summary>
		void ShootHunter(string gun, int x)
		{
			var shot = false;
			Action watch = null;
			watch = () =>
			{
				if (Game.Level.Hunter.RoutineCount > 0)
					Game.StopSkipping();
				if (Game.Level.Hunter.X < x - 1)
					return;
				Game.StartSkipping();
				Game.Input.Perform("SHOOT " + gun);
				App.OnUpdate -= watch;
				shot = true;
			};
			game.Do(() => App.OnUpdate += watch);
			// A watch left behind would fail in the levels of the tests that follow.
			try { game.WaitUntil(() => shot); }
			finally { game.Do(() => App.OnUpdate -= watch); }
		}

		[Fact]
		public void Hang1()
		{
			game.Goto("HANG1");
			game.Do(() => Game.StartSkipping());
			game.When("Can you try", "SHOOT A");
			// Each approach is stopped by the gun the hunter walks under; A has reloaded by then.
			ShootHunter("A", 5);
			ShootHunter("B", 10);
			ShootHunter("C", 16);
			game.WaitUntil(() => Game.LevelIndex == 41);
		}

		/// <summary>A live guard in the gun's beam, where SHOOT kills it, or null.</summary>
		static Guard InBeam(Gun gun) =>
			Game.Level.Find<Guard>(g => g.Enabled && g.Alive && Math.Abs(g.X - gun.X) <= 1 && g.Y > gun.Y);

		[Fact]
		public void Hang2()
		{
			game.Goto("HANG2");
			game.Do(() => Game.StartSkipping());
			game.WaitUntil(() => Game.Input.Enabled);
			// The first guard comes down the beam of L: a shot kills it, and L can't shoot again
			// until it has reloaded.
			game.WaitUntil(() => InBeam(Gun.Find("L")) != null);
			var first = game.Do(() => InBeam(Gun.Find("L")));
			game.Do(() => { Game.Input.Perform("SHOOT L"); Game.Input.Perform("SHOOT L"); });
			Assert.False(first.Alive);
			game.WaitUntil(() => GameFixture.LogText().Contains("cannot shoot while reloading"));
			// Every guard of the waves is shot in a beam on its way to the specimen, and the pods
			// are used once all are dead.
			Action watch = () =>
			{
				if (Game.Level is Terminal.Hang2)
					Game.Level.ForEach<Gun>(gun =>
					{
						if (gun.CanShoot && InBeam(gun) != null)
							Game.Input.Perform("SHOOT " + gun.Symbol);
					});
			};
			game.Do(() => App.OnUpdate += watch);
			try { game.WaitUntil(() => Game.LevelIndex == 42); }
			finally { game.Do(() => App.OnUpdate -= watch); }
		}

		[Fact]
		public void Pod1()
		{
			game.Goto("POD1");
			game.Do(() => Game.StartSkipping());
			// One shot from each gun, the second once the first has reloaded (the script waits
			// for it by then).
			game.WaitUntil(() => Game.Level.Find<Gun>(g => g.Symbol == "Q") != null);
			game.Perform("SHOOT Q");
			game.WaitUntil(() => Game.Level.Find<Gun>(g => g.Symbol == null && g.CanShoot) != null);
			game.Perform("SHOOT R");
			game.WaitUntil(() => Game.Input.Has<Ping>());
			game.Perform("PING 1");
			game.WaitUntil(() => Game.Input.Has<Noise>());
			game.Perform("NOISE 1");
			game.WaitUntil(() => GameFixture.LogText().Contains("Thank you for playing!"));
			game.WaitUntil(() => GameFixture.LogText().Contains("Commands remaining: [ RESTART, QUIT ]"));
			// The last level never ends by itself and SKIP is refused there; RESTART goes back to
			// the title.
			game.Perform("SKIP");
			Assert.True(game.Do(() => Game.Level is Pod1 && Game.Level.Running));
			game.Perform("RESTART");
			game.WaitUntil(() => Game.LevelIndex == 0);
		}
	}
}
