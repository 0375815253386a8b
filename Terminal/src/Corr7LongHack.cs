/*
 * Scripts the last hack before quarantine. The player first walks round through (15,12) and
 * (12,12), and the level autosaves. Reaching (12,7) then starts terminal 3's hack. Wide door X is
 * enabled when the hack finishes, and reaching (9,15) via (9,12) closes it and runs the fax.
 */
using System.Collections;
using Gaia.Engine;
using System.Collections.Generic;

namespace Terminal
{
	public class Corr7LongHack : Level
	{
		public Corr7LongHack() : base("corr7_long_hack") { }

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
			var term5 = Terminal.Find("5");
			var term6 = Terminal.Find("6");
			var doorA = Door.Find("A");
			var doorB = Door.Find("B");
			var doorX = WideDoor.Find("X");
			doorX.Disable();

			yield return RevealAllScan();

			yield return SayDelayed("this is it!");
			yield return SayDelayed("quarantine is just up ahead");
			yield return SayDelayed("i just need to hack into one more terminal...");

			Input.Enable();

			// Walk around to behind them
			yield return player.QuestTo(15, 12, 12, 12);

			// This is the level's only AutoSave, placed between the walk-around and the approach
			// to terminal 3.
			AutoSave();

			// Get close to the terminal
			yield return player.QuestTo(12, 7);
			yield return term3.Flicker();
			yield return term3.Hack();
			doorX.Enable(true);

			yield return player.QuestTo(9, 12, 9, 15);

			// Finish the level
			doorX.SetOpen(false, false);
			yield return 1f;

			Fax();
		}
	}
}
