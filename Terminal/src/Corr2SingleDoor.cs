using System.Collections;
using Gaia.Engine;
using System.Collections.Generic;

namespace Terminal
{
	public class Corr2SingleDoor : Level
	{
		public Corr2SingleDoor() : base("corr2_single_door") { }

		public override IEnumerator RunLevel()
		{
			AddBrigCommands();
			Input.Disable();

			// Every entity with an identifier starts enabled, without a flicker.
			ForEach(s => s.Enable(false));

			var player = Find<Player>();
			var term1 = Terminal.Find("1");
			var term2 = Terminal.Find("2");
			var doorA = Door.Find("A");
			var doorB = Door.Find("B");
			var doorC = Door.Find("C");
			var doorD = Door.Find("D");
			var doorE = Door.Find("E");
			var doorF = TallDoor.Find("F");
			var doorX = Door.Find("X");
			var doorY = Door.Find("Y");
			var doorZ = WideDoor.Find("Z");
			var doorW = Door.Find("W");
			var button1 = Find<Button>(b => b.Num == "1");
			var button2 = Find<Button>(b => b.Num == "2");
			// Doors F and Z stay disabled until their buttons are pressed.
			doorF.Disable();
			doorZ.Disable();

			yield return RevealAllScan();

			Input.Enable();
			AutoSave();

			// Hit the first button
			yield return player.QuestTo(8, 16);
			yield return 1f;
			button1.SetOn(true, true);
			yield return 0.5f;

			// Now the door lights up, enable it and close door X
			doorF.Enable(true);
			yield return 1f;
			doorX.SetOpen(false, false);
			AutoSave();

			// Get the super arbitrary terminal
			yield return player.QuestTo(6, 4);
			doorB.SetOpen(false, false);
			AutoSave();

			// Go down the other way, hit the other button
			yield return player.QuestTo(10, 4, 18, 4, 21, 9);
			yield return 1f;
			button2.SetOn(true, true);
			yield return 0.5f;

			// Enable the final door, and close it behind the player
			doorZ.Enable(true);
			yield return 1f;
			yield return player.QuestTo(16, 16);
			doorZ.SetOpen(false, false);
			yield return 1f;

			Fax();
		}
	}
}
