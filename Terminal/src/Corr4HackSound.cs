/*
 * Scripts one level as a coroutine. The dialogue points out terminal 1, and the player must then
 * reach (6,8) to start its hack. Door X is enabled only after the hack coroutine finishes, and
 * reaching (10,9) closes it and runs the fax.
 */
using System.Collections;
using Gaia.Engine;
using System.Collections.Generic;

namespace Terminal
{
	public class Corr4HackSound : Level
	{
		public Corr4HackSound() : base("corr4_hack_sound") { }

		public override IEnumerator RunLevel()
		{
			AddBrigCommands();
			Input.Disable();

			ForEach(s => s.Enable(false));

			var player = Find<Player>();
			var term1 = Terminal.Find("1");
			var term2 = Terminal.Find("2");
			var doorA = Door.Find("A");
			var doorX = TallDoor.Find("X");
			// Disabled after the ForEach above, which enables every entity, so door X stays
			// disabled until term1.Hack() completes.
			doorX.Disable();

			yield return RevealAllScan();

			yield return SayDelayed("ugh, this is bad");
			yield return SayDelayed("i need to hack the door open again");
			yield return SayDelayed("but the terminal is right in the open, so there's nowhere to hide");
			yield return 1f;
			yield return Focus(term1.Pos);
			yield return term1.Flicker();
			yield return SayDelayed("you'll have to buy me some time");

			Input.Enable();
			AutoSave();

			// Get close to the terminal
			yield return player.QuestTo(6, 8);
			yield return term1.Flicker();
			yield return term1.Hack();
			doorX.Enable(true);

			// Get the FAX
			yield return player.QuestTo(10, 9);

			// Finish the level
			doorX.SetOpen(false, false);
			yield return 1f;
			Fax();
		}
	}
}
