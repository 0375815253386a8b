using System;
using Gaia.Engine;
using Terminal;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The engine's levels, each played from GOTO with the commands its dialogue asks for, fast as
	/// the game's replay runs, to the level that follows. From ENG2 on the specimen carries the
	/// player and goes where it is pinged, and the hunter patrols a hall on its way: the tests play
	/// at normal speed while they wait for the hunter's moment.
	/// </summary>
	[Collection("Game")]
	public class EngTests
	{
		readonly GameFixture game;
		public EngTests(GameFixture game) => this.game = game;

		[Fact]
		public void Eng1()
		{
			game.Goto("ENG1");
			game.Do(() => Game.StartSkipping());
			// GO blows up the core: the connection is lost and the level starts over.
			var first = game.Do(() => Game.Level);
			game.When("on your «GO»", "GO");
			game.WaitUntil(() => Game.Level != first && Game.LevelIndex == 32 && !GameFixture.LogText().Contains("on your «GO»"));
			// STOP, STOP turns the stranger round; the specimen then carries them to the elevator.
			game.Do(() => Game.StartSkipping());
			game.When("on your «GO»", "STOP");
			game.When("please give me the", "STOP");
			game.When("If you're there", "SCAN");
			game.When("You can also «PING FAX»", "PING FAX");
			game.WaitUntil(() => Game.LevelIndex == 33);
		}

		/// <summary>The levels where the specimen crosses the hunter's hall once, to the terminals'
		/// room and the exit: PING once the hunter has just passed the crossing and walks away.</summary>
		[Theory]
		[InlineData("ENG2", 9, 10, new[] { "1" }, "X", 34)]
		[InlineData("ENG3", 9, 12, new[] { "1", "2" }, "Y", 35)]
		[InlineData("ENG4", 15, 10, new[] { "1" }, "X", 36)]
		public void CrossBehindTheHunter(string level, int x, int y, string[] terminals, string door, int next)
		{
			game.Goto(level);
			game.Do(() => Game.StartSkipping());
			game.WaitUntil(() => Game.Level.Specimen.Questing);
			PlayUntil(() => Past(new Point2(x, y)) == 1);
			Hack(terminals);
			Leave(door, next);
		}

		[Fact]
		public void TheHunterCatchesTheSpecimenItSeesAndTheLevelReplaysToItsCheckpoint()
		{
			var first = game.ReachCheckpoint("ENG2", "We can't let them catch us.");
			game.WaitUntil(() => Game.Level.Specimen.Questing);
			// The hunter comes down its hall toward the crossing as the specimen steps into it.
			PlayUntil(() => Past(new Point2(9, 10)) == -7);
			game.Do(() => Game.Input.Perform("PING 1"));
			game.WaitUntil(() => Game.Level.LockedDown);
			game.WaitUntil(() => Game.Level != first && !Game.Skipping && Game.Level.Specimen.Questing
				&& Game.Level.Specimen.Pos == new Point2(4, 15) && !Terminal.Terminal.Find("1").Hacked);
		}

		[Fact]
		public void Eng5()
		{
			game.Goto("ENG5");
			game.Do(() => Game.StartSkipping());
			game.When("Try using «CAMO»", "CAMO");
			game.WaitUntil(() => Game.Level.Specimen.Questing);
			game.Perform("OPEN A");
			// CAMO as the hunter comes along its hall toward the way up: it passes the specimen by.
			PlayUntil(() => Past(new Point2(4, 13)) == -4);
			game.Do(() => { Game.Input.Perform("CAMO"); Game.Input.Perform("PING 2"); });
			game.WaitUntil(() => Game.Level.Specimen.Camouflaged && Game.Level.Hunter.GetVision().Contains(Game.Level.Specimen.Pos));
			game.Do(() => Game.StartSkipping());
			game.WaitUntil(() => Terminal.Terminal.Find("2").Hacked);
			Leave("X", 37);
		}

		[Fact]
		public void Eng6()
		{
			game.Goto("ENG6");
			game.WaitUntil(() => Game.Level.Specimen.Questing);
			// The way to terminal 1 passes under the hunter's windows: CAMO hides the specimen there.
			game.Do(() => { Game.StartSkipping(); Game.Input.Perform("CAMO"); Game.Input.Perform("PING 1"); });
			game.WaitUntil(() => Game.Level.Elevator.Enabled);
			game.Perform("PING FAX");
			game.WaitUntil(() => Game.LevelIndex == 38);
		}

		[Fact]
		public void Eng7()
		{
			game.Goto("ENG7");
			game.Do(() => Game.StartSkipping());
			game.WaitUntil(() => Game.Level.Specimen.Questing);
			// The camouflaged hunter, shown by a SCAN, has just passed the way across its hall.
			PlayUntil(() => Past(new Point2(12, 13)) == 1);
			game.Do(() => Game.Input.Perform("SCAN"));
			Hack("1");
			Leave("X", 39);
		}

		[Fact]
		public void Eng8()
		{
			game.Goto("ENG8");
			game.Do(() => Game.StartSkipping());
			game.WaitUntil(() => Game.Level.Specimen.Questing);
			// Without SCAN: the camouflaged hunter going down through the closed door below the
			// crossing flickers it and makes a sound, and the way across is clear behind it.
			var door = new Point2(12, 16);
			bool flicker = false, sound = false;
			Action watch = () =>
			{
				flicker |= Game.View.Tiles[door.X, door.Y].Color == Colors.Hunter;
				for (var y = door.Y - 3; y <= door.Y + 3; y++)
					sound |= Game.View.Tiles[door.X, y].Glyph?.Char == Chars.Sound;
			};
			game.Do(() => { App.OnUpdate += watch; Game.StopSkipping(); });
			try
			{
				PlayUntil(() => Game.Level.Hunter.Pos == door && Game.Level.Hunter.Facing == Point2.Down);
				game.Do(() => Game.Input.Perform("PING 1"));
				game.WaitUntil(() => flicker && sound, 10);
			}
			finally
			{
				game.Do(() => App.OnUpdate -= watch);
			}
			game.Do(() => Game.StartSkipping());
			game.WaitUntil(() => Terminal.Terminal.Find("1").Hacked);
			Hack("2");
			Leave("Y", 40);
		}

		/// <summary>Pings each terminal once the specimen takes pings, and waits for its hack.</summary>
		void Hack(params string[] terminals)
		{
			game.WaitUntil(() => Game.Level.Specimen.Questing);
			foreach (var t in terminals)
			{
				game.Perform("PING " + t);
				game.WaitUntil(() => Terminal.Terminal.Find(t).Hacked);
			}
		}

		/// <summary>Plays at normal speed until the moment comes; the next command plays fast again.</summary>
		void PlayUntil(Func<bool> moment)
		{
			game.Do(() => Game.StopSkipping());
			game.WaitUntil(moment);
		}

		/// <summary>How far the hunter has walked past the tile along its hall, going the way it
		/// faces; less than zero while it comes toward it. Read on the game thread.</summary>
		static int Past(Point2 tile)
		{
			var hunter = Game.Level.Hunter;
			var d = hunter.Pos - tile;
			return d.X * hunter.Facing.X + d.Y * hunter.Facing.Y;
		}

		/// <summary>Opens the exit once the script enables it and sends the specimen to the elevator.</summary>
		void Leave(string door, int next)
		{
			game.OpenWhenEnabled(door);
			game.Perform("PING FAX");
			game.WaitUntil(() => Game.LevelIndex == next);
		}
	}
}
