using System.Collections;
using Gaia.Engine;
using System.Collections.Generic;

namespace Terminal
{
	public class Brig4TakeTurns : Level
	{
		public Brig4TakeTurns() : base("brig4_take_turns") { }

		public override IEnumerator RunLevel()
		{
			// Input stays off while the intro scan and dialogue play, so commands cannot interrupt
			// the scripted opening.
			Input.Disable();
			AddBrigCommands();

			ForEach(s => s.Enable(false));

			var player = Find<Player>();
			var doorA = Door.Find("A");
			var doorB = Door.Find("B");
			var doorC = Door.Find("C");
			var doorX = WideDoor.Find("X");

			// Door A is disabled before the reveal and enabled again only once the dialogue ends
			// and input returns.
			doorA.Disable();

			yield return RevealScan(6, 5, 8, 8);
			yield return SayDelayed("we have to get to quarantine");
			yield return SayDelayed("thats where they're keeping $specimen{X}");
			yield return 1f;
			yield return SayDelayed("well");
			yield return 1f;
			yield return SayDelayed("they'll say $specimen{\"the specimen\"}");
			yield return 1f;
			yield return SayDelayed("sick fucks");
			yield return 2f;
			yield return SayDelayed("we have to get there first");
			yield return SayDelayed("i hope we're not too late...");
			yield return 1f;

			Input.Enable();
			doorA.Enable(false);

			// Saving on both sides of the full reveal gives a restore point whether or not the
			// scan finished.
			AutoSave();
			yield return RevealAllScan();
			AutoSave();

			// Get that terminal
			yield return player.QuestTo(7, 9, 11, 9, 12, 7);

			// Close door X behind the player
			doorX.SetOpen(false, false);
			yield return player.RunTo(13, 7);
			AutoSave();

			// Finish the level
			yield return player.QuestTo(17, 6);
			// Door C closes behind the player once the last quest point is reached, and the
			// one-second pause lets it show before the fax runs.
			doorC.SetOpen(false, false);
			yield return 1f;

			Fax();
		}
	}
}
