/*
 * Scripts the scene where the hunter breaks into the com channel. After the specimen walks in, a
 * warning and the hunter's dialogue play, and the hunter is revealed and sent on its path. Control
 * then passes to the player, with the specimen questing. The script polls every frame until
 * AllTerminalsHacked() is true, enables tall door X, and then idles forever.
 */
using System.Collections;
using Gaia.Engine;

namespace Terminal
{
	public class Eng2Ping : Level
	{
		public Eng2Ping() : base("eng2_ping") { }

		public override IEnumerator RunLevel()
		{
			AddEngCommands();
			Input.Disable();

			var term1 = Terminal.Find("1");

			ForEach(s => s.Enable(false));

			var doorX = TallDoor.Find("X");
			// Disabled without a flicker, after the ForEach pass that enables every entity, so the
			// door does not stay on.
			doorX.SetEnabled(false, false);
			Hunter.Disable();
			Specimen.InitCarryPos();

			yield return RevealAllScan();
			yield return Specimen.WalkTo(4,12);
			yield return 1f;
			yield return SpecSay("Wait");
			yield return SpecSay("Something is wrong.");
			yield return 1f;

			Specimen.SetEmote(Chars.EmoteQuestion, Colors.Alert);
			// The loading bar is yielded, so the warning and the clearing of the emote both wait
			// for it to finish.
			yield return Log.LoadingBar("ADDR%4X0#40*", 2, null, Colors.Error);

			Log.Warning("com frequency has been intercepted");
			Specimen.ClearEmote();
			yield return 2f;

			yield return HuntSay("AH, THAT EXPLAINS IT");
			yield return 0.5f;
			yield return HuntSay("YOU'VE HACKED INTO THE COM SYSTEM");
			yield return HuntSay("CLEVER CREATURES");
			Specimen.SetEmote(Chars.EmoteExclaim, Colors.Error);

			yield return SpecSay("Fuck.");
			yield return Focus(Hunter.Pos);
			Hunter.Enable();

			yield return Specimen.RunTo(4,16);
			Specimen.ClearEmote();

			yield return HuntSay("I SEE YOU'VE REVERSED THE TRANSFORMATION");
			yield return 1f;
			yield return SpecSay("Please, Hunter, let us leave.");
			yield return SpecSay("How many of your people have died already?");
			yield return 1f;
			yield return HuntSay("IRRELEVANT");
			yield return HuntSay("WHAT I SAW WAS BEAUTIFUL");
			yield return 1f;
			yield return HuntSay("THIS LESSER FORM DOES NOT SUIT YOU");
			yield return 1f;
			yield return SpecSay("Eat shit, you ghoul.");
			yield return 1f;
			yield return HuntSay("A CENTURY OF RESEARCH, UNDONE");
			yield return 1f;
			yield return HuntSay("NO MATTER, I AM PATIENT");
			yield return HuntSay("I WAITED ONE CENTURY, I CAN WAIT ANOTHER");
			yield return 1f;
			yield return SpecSay("I won't let that happen.");
			yield return 1f;
			yield return HuntSay("YOUR OPTIMISM IS CUTE");
			yield return SpecSay("Now get the fuck out of my channel.");
			yield return 1f;
			yield return Log.LoadingBar("KICKING", 2);
			Log.Alert("connection kicked, frequency re-encrypted");
			yield return 2f;

			// The hunter starts its path only after the channel is kicked, and before input
			// returns to the player.
			Hunter.HuntPath();

			yield return SpecSay("We can't let them catch us.");
			yield return SpecSay("Hunter is unpredictable, be cautious.");

			yield return SpecSay("I'll follow your lead.");
			yield return SpecSay("Use $command{«PING»} to guide me.");
			yield return 1f;

			yield return Specimen.RunTo(4,15);

			Input.Enable();
			AutoSave();
			Specimen.Quest();

			// Checked once per frame. Door X is enabled only after AllTerminalsHacked() returns
			// true.
			while (!AllTerminalsHacked())
			{
				yield return null;
			}

			doorX.Enable();

			// RunLevel never returns; from here it yields null every frame.
			while (true)
			{
				yield return null;
			}
		}
	}
}
