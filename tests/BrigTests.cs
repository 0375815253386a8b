using System;
using Gaia.Engine;
using Terminal;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The brig's levels, each played from GOTO with the commands its dialogue asks for, fast as
	/// the game's replay runs, to the level that follows.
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
			game.When("when the guard turns away", "OPEN B");
			game.Perform("OPEN X");
			game.At(12, 14);
			game.When("are you able to «CLOSE»", "CLOSE X");
			game.When("let's do the same thing again", "OPEN Y");
			game.Perform("OPEN D");
			game.At(20, 6);
			game.When("i made it!", "CLOSE D");
			game.When("see if the terminal i'm at", "NOISE 4");
			game.WaitUntil(() => Door.Find("D").Enabled);
			game.Perform("OPEN D");
			game.Perform("OPEN B");
			game.WaitUntil(() => Game.LevelIndex == 2);
		}
	}
}
