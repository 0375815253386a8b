/*
 * Scripts a single-hack level. With tall door X disabled, the player reaches (12,4) via (5,7) and
 * (7,7), and terminal 2 is hacked. X is enabled only after that hack finishes. The player then
 * goes on to (18,15), where door C closes and the fax runs.
 */
using System.Collections;
using Gaia.Engine;
using System.Collections.Generic;

namespace Terminal
{
	public class Corr6HackTwo : Level
	{
		public Corr6HackTwo() : base("corr6_hack_two") { }

		public override IEnumerator RunLevel()
		{
			Input.Add<Ping>();
			Input.Add<Scan>();
			Input.Add<Open>();
			Input.Add<Close>();
			Input.Add<Noise>();

			Input.Disable();

			ForEach(s => s.Enable(false));

			var player = Find<Player>();
			var term1 = Terminal.Find("1");
			var term2 = Terminal.Find("2");
			var term3 = Terminal.Find("3");
			var term4 = Terminal.Find("4");
			var doorA = Door.Find("A");
			var doorB = Door.Find("B");
			var doorC = Door.Find("C");
			var doorX = TallDoor.Find("X");
			doorX.Disable();

			yield return RevealAllScan();

			yield return SayDelayed("so far so good");
			yield return SayDelayed("let's keep going");
			yield return SayDelayed("just keep an eye out on those $window{windows}");

			Input.Enable();

			// Get close to the terminal
			yield return player.QuestTo(5, 7, 7, 7, 12, 4);
			// The flicker is awaited before the hack starts, so the terminal is marked before
			// hacking begins.
			yield return term2.Flicker();
			yield return term2.Hack();
			doorX.Enable(true);

			// Get the FAX
			yield return player.QuestTo(13, 11, 15, 11, 18, 15);

			// Finish the level
			doorC.SetOpen(false, false);
			yield return 1f;
			Fax();
		}
	}
}
