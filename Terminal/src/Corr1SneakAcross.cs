using System.Collections;
using Gaia.Engine;
using System.Collections.Generic;

namespace Terminal
{
	public class Corr1SneakAcross : Level
	{
		public Corr1SneakAcross() : base("corr1_sneak_across") { }

		public override IEnumerator RunLevel()
		{
			AddBrigCommands();
			// Input is disabled before anything else happens, so no command lands during the
			// reveal or the security warning.
			Input.Disable();

			ForEach(s => s.Enable(false));

			var player = Find<Player>();
			var doorA = Door.Find("A");
			var doorB = Door.Find("B");
			var doorC = Door.Find("C");
			var doorD = Door.Find("D");
			var button = Find<Button>();
			var door = Find<WideDoor>();
			// The wide door is disabled until the button is pressed, so the final route cannot be
			// used early.
			door.Disable();

			yield return RevealAllScan();

			yield return SayDelayed("fuck");
			yield return SayDelayed("they're ramping up security");
			yield return 1f;
			yield return SayDelayed("these doors are on a shared circuit");
			yield return SayDelayed("so only one can be $command{«OPEN»} at a time");
			yield return SayDelayed("we'll have to be quick!");

			Input.Enable();
			AutoSave();

			// Get that terminal, close door D behind the player
			yield return player.QuestTo(6, 10, 18, 10, 19, 9);
			doorD.SetOpen(false, false);
			yield return 1f;

			// Turn on the button
			button.SetOn(true, true);
			yield return 0.5f;

			// Enable the wide door and close door B
			door.Enable(true);
			doorB.SetOpen(false, false);
			AutoSave();

			// Get the final terminal
			yield return player.QuestTo(18, 10, 12, 4);

			// Close the wide door behind the player
			door.SetOpen(false, false);
			yield return 1f;

			Fax();
		}
	}
}
