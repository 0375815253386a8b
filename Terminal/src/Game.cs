/*
 * Runs the game: it hooks Init, Update and Render into the engine App, loads assets and saved
 * settings, then drives the current Level. Each update handles global keys, then advances the
 * level, log, view and input by one or more ticks, and redraws the view. Level changes go through
 * RunLevel, which creates a fresh Input each time and persists progress to a key=value save file.
 * Autosaves are lists of recorded commands with frame numbers; reloading with an autosave ID sets
 * Skipping, and the update loop replays those commands at fast speed.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using Gaia.Engine;
using Gaia.OpenGL;
using Gaia.SDL2;

namespace Terminal
{
	public static class Game
	{
		public const string Version = "1.005";
		public const string SaveName = "save";

		public static Atlas Atlas { get; private set; }
		public static AtlasFont Font { get; private set; }
		public static View View { get; private set; }
		public static Log Log { get; private set; }
		public static Input Input { get; private set; }
		public static Level Level { get; private set; }
		public static float LevelTime { get; set; }
		public static int LevelFrame { get; set; }
		public static int LevelIndex { get; private set; }
		public static AtlasFont FontRegular { get; private set; }
		public static AtlasFont FontSemibold { get; private set; }
		public static AtlasFont FontBold { get; private set; }
		public static bool IsWindows => System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows);
		public static bool IsOSX => System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.OSX);
		public static bool Skipping { get; private set; }
		public static int AutoSaveID { get; private set; }
		/// <summary>
		/// Position of the next command to replay from autoSaveCommands; RunLevel sets it back to 0
		/// whenever it starts a level with an autosave ID above 0.
		/// </summary>
		private static int autoSaveIndex = 0;

		private static int brightness;
		private const int maxBrightness = 4;

		/// <summary>
		/// Clamped to 0..maxBrightness, so 3 sets GammaFactor to 3/4 = 0.75 and 0 turns gamma
		/// correction off. An unchanged value returns early, so the save file is only rewritten
		/// when the level really changes.
		/// </summary>
		public static int BrightnessLevel
		{
			get
			{
				return brightness;
			}
			set
			{
				int clamp = Calc.Clamp(value, 0, maxBrightness);
				if (brightness == clamp)
					return;
				brightness = clamp;

				if (brightness > 0)
				{
					View.GammaCorrect = true;
					View.GammaFactor = brightness / (float)maxBrightness;
				}
				else
				{
					View.GammaCorrect = false;
				}

				SaveValue("brightness", clamp.ToString());
				SaveData();
			}
		}
		public static void Run()
		{
			// Uses the invariant culture so that ToString and int.TryParse on saved values do not
			// depend on the machine's locale.
			System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
			App.OnInit += Init;
			App.OnUpdate += Update;
			App.OnRender += Render;
			App.AddPlugin<PlatformSDL>();
			App.AddPlugin<KeyboardSDL>();
			App.AddPlugin<MouseSDL>();
			App.AddPlugin<GraphicsGL>();
			App.Run(
				"QuataNex",
				"NOISE1",
				"NOISE 1",
				640,
				360
			);
		}

		private static void Init()
		{
			Console.WriteLine("Working Directory: " + Directory.GetCurrentDirectory());
			Console.WriteLine("Current Directory: " + Environment.CurrentDirectory);

			string path = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
			Console.WriteLine("New Working Directory: '{0}'", path);
			// Asset paths below are relative, so the working directory is moved to the
			// executable's folder first.
			Directory.SetCurrentDirectory(path);

			Screen.Resizable = true;
			Screen.VSync = true;
			Screen.Fullscreen = true;

			Atlas = new Atlas("Assets/Atlases/atlas.rgba", "Assets/Atlases/atlas.json");
			Font = Atlas.GetFont("font");
			// Reports each character in Chars.All that the font has no glyph for; missing glyphs
			// are only logged.
			string all = Chars.All;
			for (int i = 0; i < all.Length; i++)
			{
				char c = all[i];
				if (Font.GetGlyph(c) == null)
					Console.WriteLine("no glyph for: " + c);
			}

			Colors.LoadJson("Assets/colors.json");
			Colors.BuildLookup();

			View = new View();
			Log = new Log();
			Input = new Input();
			// LoadData must run after View exists, because applying a saved brightness writes
			// View's gamma settings.
			LoadData();
			RunLevel("TITLE", 0);
		}

		private static void Update()
		{
			if (IsWindows)
			{
				if (Keyboard.Pressed(KeyCode.F11))
					Screen.Fullscreen = !Screen.Fullscreen;
			}
			else if (IsOSX)
			{
				if (Keyboard.Pressed(KeyCode.Return) && (Keyboard.Down(KeyCode.Alt) || Keyboard.Down(KeyCode.AltRight)))
					Screen.Fullscreen = !Screen.Fullscreen;
			}

			if (Keyboard.Down(KeyCode.Shift) || Keyboard.Down(KeyCode.ShiftRight))
			{
				if (Keyboard.Pressed(KeyCode.Left))
					BrightnessLevel--;

				if (Keyboard.Pressed(KeyCode.Right))
					BrightnessLevel++;
			}

			// Escape restarts the game from any level except the title screen.
			if (Keyboard.Pressed(KeyCode.Escape) && Level != null && !(Level is Title))
			{
				Level.RestartGame();
			}

			if (Keyboard.Down(KeyCode.Grave))
			{
				// Keys 1 through 9 and 0 pick autosave IDs 1 to 10 while the grave key is held.
				// Picking one only records the ID; pressing the grave key adds one to the ID and
				// reloads the level with it.
				for (int i = 0; i <= 9; i++)
				{
					if (Keyboard.Pressed(KeyCode.Alpha1+i))
					{
						AutoSaveID = 1 + i;
						// Returning here skips the level ticks and rendering for this frame.
						return;
					}
				}

				if (Keyboard.Pressed(KeyCode.Grave))
				{
					AutoSaveID += 1;
					ResetLevel();
					return;
				}
			}

			bool running = Level != null && Level.Running;
			// Picks the number of level ticks per app frame: 100 while replaying an autosave, 5
			// while Tab is held in a running level, otherwise 1. With Tab held, LevelTime advances
			// by 5 × Time.Delta per frame.
			int executions = Skipping ? 100 : (running && Keyboard.Down(KeyCode.Tab) ? 5 : 1);
			for (int e = 0; e < executions; e++)
			{
				LevelTime += Time.Delta;
				LevelFrame += 1;
				Input.Update();
				// Replays at most one recorded command per tick, once LevelFrame reaches the frame
				// it was recorded on. RunLevel resets LevelFrame to 0, so each command lands on
				// the same frame as when it was first typed. Input.Update runs first and discards
				// typed text while skipping.
				if (Skipping && autoSaveIndex < autoSaveCommands.Count && LevelFrame >= autoSaveCommands[autoSaveIndex].Frame)
				{
					Input.Perform(autoSaveCommands[autoSaveIndex++].Text);
				}

				Log.Update();
				Level.Update();
				View.Update();
			}

			// Drawing happens once, after all ticks, so only the final state of a multi-tick frame
			// is shown.
			View.Clear();
			Level.RenderToView();
			Log.RenderToView();
			Input.RenderToView();
		}

		private static void Render()
		{
			View.Render();
		}

		/// <summary>
		/// Returns false for an index outside Level.Levels. Only indices above 0 are written to the
		/// save file. A new Input is created, which drops the previous level's commands, defines
		/// and history. Aliases are static, so they carry over.
		/// </summary>
		public static bool RunLevel(int index, int autosave = 0)
		{
			if (index < 0 || index >= Level.Levels.Length)
				return false;

			AutoSaveID = autosave;
			if (AutoSaveID > 0)
			{
				autoSaveIndex = 0;
				StartSkipping();
			}
			else
			{
				autoSaveCommands.Clear();
			}

			if (index > 0)
			{
				SaveValue("level", index.ToString());
				SaveData();
			}
			LevelTime = 0;
			LevelFrame = 0;
			Input = new Input();
			LevelIndex = index;
			// Item2 is called to build a new Level instance each time, so a reset starts from a
			// fresh state.
			Level = Level.Levels[index].Item2();
			Level.Run();
			return true;
		}
		public static bool RunLevel(string name, int autosave = 0)
		{
			int i = Level.IndexOf(name);
			if (i < 0)
				return false;
			return RunLevel(i, autosave);
		}
		/// <summary>
		/// Keeps the current AutoSaveID, so a level that was loaded from an autosave replays its
		/// commands again.
		/// </summary>
		public static bool ResetLevel()
		{
			return RunLevel(LevelIndex, AutoSaveID);
		}

		/// <summary>
		/// Past the last level, the range check in RunLevel makes this return false.
		/// </summary>
		public static bool NextLevel()
		{
			return RunLevel(LevelIndex + 1, 0);
		}

		public static void StartSkipping()
		{
			Skipping = true;
		}

		public static void StopSkipping()
		{
			Skipping = false;
		}

		/// <summary>
		/// Replaces any earlier recorded commands with the current Input's full history.
		/// </summary>
		public static void AutoSave(int id)
		{
			AutoSaveID = id;
			Game.Input.GetPerformed(autoSaveCommands);
		}

		static System.Collections.Generic.List<PerformedCommand> autoSaveCommands = new System.Collections.Generic.List<PerformedCommand>();
		static System.Collections.Generic.Dictionary<string, string> save = new System.Collections.Generic.Dictionary<string, string>(StringComparer.Ordinal);

		public static bool HasSaveData { get; private set; }
		public static string SavePath => Path.Combine(App.SavePath, SaveName);
		/// <summary>
		/// Rewrites the whole file as one "key=value" line per entry.
		/// </summary>
		public static void SaveData()
		{
			string text = string.Empty;
			foreach (var kv in save)
				text += kv.Key + "=" + kv.Value + "\n";
			File.WriteAllText(SavePath, text);
		}

		/// <summary>
		/// HasSaveData reflects only whether the file existed at load time. Blank lines are
		/// skipped, and a repeated key keeps its last value. Brightness goes through its setter,
		/// which applies the gamma setting and writes the file back.
		/// </summary>
		public static void LoadData()
		{
			HasSaveData = File.Exists(SavePath);
			if (HasSaveData)
			{
				save.Clear();

				const char sep = '=';
				string[] lines = File.ReadAllLines(SavePath);
				for (int i = 0; i < lines.Length; i++)
				{
					if (string.IsNullOrWhiteSpace(lines[i]))
						continue;
					string[] parts = lines[i].Split(sep);
					save[parts[0]] = parts[1];
				}

				if (save.TryGetValue("brightness", out var bs) && int.TryParse(bs, out var br))
				{
					BrightnessLevel = br;
				}
			}
		}

		public static void SaveValue(string key, string value)
		{
			save[key] = value;
		}

		public static string LoadValue(string key)
		{
			// Returns null when the key is absent.
			save.TryGetValue(key, out string value);
			return value;
		}
	}
}
