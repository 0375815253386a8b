/*
 * Handles the game's typed command line. Each frame, Update collects allowed keystrokes into a
 * buffer, and Return hands the line to Perform. Perform expands a whole-line define, splits off
 * the parameter at the first space, maps an alias to a command name, and runs the matching
 * CommandType. Successful commands are recorded with their frame for autosave replay. Command and
 * Param stay set briefly so the level can react to them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Gaia.Engine;

namespace Terminal
{
	/// <summary>
	/// Execute reports whether the command succeeded; only successful commands are recorded and
	/// kept visible in Command.
	/// </summary>
	public abstract class CommandType
	{
		public string Name { get; private set; }
		public bool HasParam { get; private set; }

		public abstract bool Execute(string param);

		public Level Level => Game.Level;
		public Input Input => Game.Input;
		public Log Log => Game.Log;
		public View View => Game.View;

		public CommandType(string name, bool hasParam)
		{
			Name = name;
			HasParam = hasParam;
		}
	}

	/// <summary>
	/// Frame is Game.LevelFrame at execution, and Text is the line after define expansion.
	/// </summary>
	public class PerformedCommand
	{
		public int Frame { get; private set; }
		public string Text { get; private set; }

		public PerformedCommand(int frame, string text)
		{
			Frame = frame;
			Text = text;
		}
	}

	public class Input
	{
		/// <summary>
		/// Typed input is upper-cased before this filter, so lowercase letters are accepted too.
		/// </summary>
		const string valid = " ABCDEFGHIJKLMNOPQRSTUVWXYZ1234567890";
		const int maxInputLength = 20;

		public CommandType Command { get; private set; }
		public string Param { get; private set; }
		public Type RestrictTo;
		private string text = string.Empty;
		/// <summary>
		/// Static, so aliases are shared by every Input and survive the new Input that each
		/// RunLevel creates.
		/// </summary>
		private static Dictionary<string, string> aliases = new Dictionary<string, string>(StringComparer.Ordinal);
		private Dictionary<string, CommandType> commandTypes = new Dictionary<string, CommandType>(StringComparer.Ordinal);
		public bool Enabled = true;
		/// <summary>
		/// Set to 1 by Perform. The next Update lowers it to 0 and keeps Command; the Update after
		/// that clears it. Because Game runs Input.Update before Level.Update, the level sees a
		/// command for two ticks.
		/// </summary>
		private int clearTimer = 0;

		Dictionary<string, string> defines = new Dictionary<string, string>(StringComparer.Ordinal);
		List<PerformedCommand> performed = new List<PerformedCommand>();

		public Input()
		{
			AddDefaultCommands();
		}

		public void Enable() => Enabled = true;
		public void Disable() => Enabled = false;

		public void RemoveCommands()
		{
			commandTypes.Clear();
		}

		public void AddDefaultCommands()
		{
			Add<Quit>();
			Add<Define>();
			Add<Rescan>();
			Add<Goto>();
			Add<Skip>();
			Add<Alias>();
			Add<Restart>();
		}

		public void RemoveDefines() => defines.Clear();

		/// <summary>
		/// A throwaway instance supplies the name. An existing command with that name is kept. Any
		/// define or alias with the same name is removed, so the command always takes precedence.
		/// </summary>
		public void Add<T>() where T : CommandType, new()
		{
			T t = new T();
			if (commandTypes.ContainsKey(t.Name))
				return;

			commandTypes[t.Name] = new T();
			defines.Remove(t.Name);
			aliases.Remove(t.Name);
		}

		public void Remove<T>() where T : CommandType, new()
		{
			T t = new T();
			commandTypes.Remove(t.Name);
		}

		public bool Has<T>() where T : CommandType
		{
			foreach (var v in commandTypes.Values)
				if (v is T)
					return true;
			return false;
		}

		/// <summary>
		/// Refuses names that are already commands.
		/// </summary>
		public bool Define(string name, string text)
		{
			if (commandTypes.ContainsKey(name))
				return false;
			defines[name] = text;
			return true;
		}

		/// <summary>
		/// Refuses an alias that would shadow an existing command.
		/// </summary>
		public bool AddAlias(string name, string alias)
		{
			if (commandTypes.ContainsKey(alias))
				return false;
			aliases[alias] = name;
			return true;
		}

		/// <summary>
		/// Resolution order is a define for the whole line, then the split at the first space, then
		/// an alias for the command word, then the registered command. For example, "GOTO  B "
		/// gives command GOTO with parameter "B".
		/// </summary>
		public void Perform(string text)
		{
			if (text.Length > 0)
			{
				if (defines.TryGetValue(text, out string def))
					text = def;
				string cname;
				string param = null;
				int spaceAt = text.IndexOf(' ');
				if (spaceAt >= 0)
				{
					cname = text.Substring(0, spaceAt);
					if (spaceAt < text.Length)
					{
						param = text.Substring(spaceAt + 1).Trim();
						if (param.Length == 0)
							param = null;
					}
				}
				else
				{
					cname = text;
				}

				if (aliases.TryGetValue(cname, out string found))
				{
					cname = found;
				}

				if (commandTypes.TryGetValue(cname, out CommandType c))
				{
					if (!c.HasParam)
						param = null;

					if (c.HasParam && param == null)
					{
						Game.Log.Error("command " + c.Name + " expected a parameter");
						return;
					}

					Message m;
					if (param != null)
						m = Game.Log.Command(cname + " " + param);
					else
						m = Game.Log.Command(cname);

					Command = c;
					Param = param;
					clearTimer = 1;
					// Only successful commands are recorded, using the expanded text, so replay
					// reproduces exactly what ran.
					if (c.Execute(param))
					{
						performed.Add(new PerformedCommand(Game.LevelFrame, text));
					}
					else
					{
						// On failure the log entry gets a duration of 2 and the command state is
						// cleared at once.
						m.Duration = 2;
						Command = null;
						Param = null;
						clearTimer = 0;
					}
				}
				else
				{
					Game.Log.Error("unknown command \"" + cname + '"');
				}
			}
		}

		public void Update()
		{
			if (clearTimer > 0)
			{
				clearTimer -= 1;
			}
			else
			{
				Command = null;
				Param = null;
			}

			// While disabled or replaying an autosave, the buffer is emptied so no typed text
			// leaks into the replay.
			if (!Enabled || Game.Skipping)
			{
				text = string.Empty;
				return;
			}

			if (text.Length < maxInputLength && Keyboard.Input.Length > 0)
			{
				var t = Keyboard.Input.ToUpper(CultureInfo.CurrentCulture);
				for (int i = 0; i < t.Length; i++)
				{
					char c = t[i];
					if (valid.Contains(c))
						text += c;
				}
			}

			if (text.Length > 0 && Keyboard.Pressed(KeyCode.Backspace))
			{
				text = text.Substring(0, text.Length - 1);
			}

			// The line is trimmed before it is performed, and an empty result does nothing in
			// Perform.
			if (Keyboard.Pressed(KeyCode.Return))
			{
				text = text.Trim();
				Perform(text);
				text = string.Empty;
			}
		}

		public void RenderToView()
		{
			if (!Enabled || Game.Skipping)
				return;

			var v = Game.View;
			int index = 0;
			foreach (char c in text)
				v.Set(28 + index++, 17, c, Color4.White);
			if (Time.Flicker(0.25f, 0.25f))
				v.Set(28 + index, 17, '_', Color4.White);
		}

		/// <summary>
		/// Largest frame gap between consecutive recorded commands. Frames 10, 40 and 55 give gaps
		/// of 30 and 15, so the result is 30; with fewer than two commands it is 0.
		/// </summary>
		public float LongestFramesBetweenCommands()
		{
			float longest = 0;
			for (int i = 0; i < performed.Count - 1; i++)
				longest = Math.Max(longest, performed[i + 1].Frame - performed[i].Frame);
			return longest;
		}

		public void GetPerformed(List<PerformedCommand> into)
		{
			// The target list is cleared first, so its old contents are replaced, not appended to.
			into.Clear();
			into.AddRange(performed);
		}
	}
}
