/*
 * Scripts a two-stage level. Hacking terminal 2 enables tall door Y, and reaching (20,8) closes Y.
 * Three tiles then flicker in turn before the button turns on and wide door X is enabled. A second
 * walk to (19,14) closes door C and runs the fax.
 */
using System.Collections;
using Gaia.Engine;
using System.Collections.Generic;

namespace Terminal
{
	public class Corr5OvalHack : Level
	{
		public Corr5OvalHack() : base("corr5_oval_hack") { }

		public override IEnumerator RunLevel()
		{
			// The five commands are registered one by one here, not through AddBrigCommands.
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
			var doorA = Door.Find("A");
			var doorB = Door.Find("B");
			var doorC = Door.Find("C");
			var doorX = WideDoor.Find("X");
			var doorY = TallDoor.Find("Y");
			var button = Find<Button>();

			// Both doors are disabled after the ForEach enable pass. Y comes back after the hack,
			// and X comes back after the three-tile flicker.
			doorY.Disable();
			doorX.Disable();

			yield return RevealAllScan();

			yield return SayDelayed("AHH my heart is beating so fast");
			yield return SayDelayed("that was too close");
			yield return 1f;
			yield return SayDelayed("but we can't stop, we're almost there!");
			yield return 1f;
			yield return SayDelayed("i'll need time to hack again");

			Input.Enable();
			AutoSave();

			// Get close to the terminal
			yield return player.QuestTo(6, 8, 8, 8, 12, 4);
			yield return term2.Flicker();
			yield return term2.Hack();
			doorY.Enable(true);

			// Get the FAX
			yield return player.QuestTo(20, 8);

			doorY.SetOpen(false, false);
			yield return 1f;

			// Each FocusFlicker call focuses one tile, flickers it, and waits for the focus time
			// plus 0.1 s.
			yield return FocusFlicker(9, 12);
			yield return FocusFlicker(12, 12);
			yield return FocusFlicker(15, 12);
			yield return 1f;
			button.SetOn(true, true);
			doorX.Enable(true);

			yield return 0.5f;

			yield return SayDelayed("ok, got it!");
			yield return SayDelayed("i just need to get down below");
			yield return SayDelayed("i'll go on your cue, but make sure security doesn't see me through those $window{windows}");

			AutoSave();

			yield return player.QuestTo(6, 8, 6, 13, 19, 14);

			// Finish the level
			doorC.SetOpen(false, false);
			yield return 1f;
			Fax();
		}

		/// <summary>
		/// Returns Focus's wait plus 0.1, so each call can be yielded directly. For example, a
		/// Focus result of 0.5 makes the caller pause 0.6 before the next tile, so the three
		/// flickers play one after another.
		/// </summary>
		float FocusFlicker(int x, int y)
		{
			var f = Focus(new Point2(x, y));
			Flicker(new Point2(x, y));
			return f + 0.1f;
		}
	}
}
