using System.Collections;
using Gaia.Engine;
using System.Collections.Generic;
using System.Linq;

namespace Terminal
{
	public class Corr3FirstHack : Level
	{
		public Corr3FirstHack() : base("corr3_first_hack") { }

		public override IEnumerator RunLevel()
		{
			AddBrigCommands();
			Input.Disable();

			// Every entity starts enabled without a flicker; door X is disabled until term2 is hacked.
			ForEach(s => s.Enable(false));

			var player = Find<Player>();
			var term1 = Terminal.Find("1");
			var term2 = Terminal.Find("2");
			var doorA = Door.Find("A");
			var doorB = Door.Find("B");
			var doorC = Door.Find("C");
			var doorD = Door.Find("D");
			var doorX = WideDoor.Find("X");
			doorX.Disable();

			yield return RevealAllScan();

			yield return SayDelayed("uh oh");
			yield return SayDelayed("that's not a regular guard patrol");
			yield return 1f;
			yield return SayDelayed("those $security{security} officers have upgraded access");
			yield return SayDelayed("they can open doors, so you won't be able to lock them in");
			yield return SayDelayed("hopefully we can still sneak past...");

			Input.Enable();
			AutoSave();

			// Get away from the guards
			yield return player.QuestTo(12, 6, 21, 9);

			// Hack
			yield return SayDelayed("oh for");
			yield return 1f;
			yield return SayDelayed("ok so");
			yield return SayDelayed("this terminal is security locked");
			yield return SayDelayed("i'll have to $hackinglive{hack} it if i want to open the door to the FAX");
			yield return SayDelayed("gimme a sec...");
			yield return 1f;
			// The hack waits on its own coroutine; door D closes and door X is enabled only after
			// it finishes.
			yield return term2.Flicker();
			yield return term2.Hack();
			doorD.SetOpen(false, false);
			doorX.Enable(true);

			yield return SayDelayed("got it!");
			yield return SayDelayed("it takes a bit of time, but i can get through");

			// Get the FAX
			yield return player.QuestTo(12, 14);

			// Finish the level
			doorX.SetOpen(false, false);
			yield return 1f;
			Fax();
		}
	}
}
