using System;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Gaia.Engine;
using Terminal;
using Xunit;
using static SDL2.SDL;

namespace Tests
{
	[CollectionDefinition("Game")]
	public class GameCollection : ICollectionFixture<GameFixture> { }

	/// <summary>
	/// Runs the real Game.Run (SDL window, GL) on its own thread, once per test process. Tests
	/// hand work to the game thread, which runs it at the start of a frame's update or render.
	/// </summary>
	public class GameFixture
	{
		static readonly ConcurrentQueue<Action> updates = new ConcurrentQueue<Action>();
		static readonly ConcurrentQueue<Action> renders = new ConcurrentQueue<Action>();
		static Exception failure;
		public readonly string SaveFolder = Path.Combine(Path.GetTempPath(), "terminal-tests-" + Environment.ProcessId);

		[DllImport("libc")]
		static extern int setenv(string name, string value, int overwrite);

		public GameFixture()
		{
			// SDL's pref path, and with it the save file, goes under this folder. SDL reads the
			// process environment, which .NET's own copy doesn't reach.
			setenv("XDG_DATA_HOME", SaveFolder, 1);
			// Another window, such as a file dialog, may take the focus while the tests run.
			App.UpdateWhileUnfocused = true;
			// Work handed over while a frame runs waits for the next frame, so the game updates
			// between one piece of work and the next.
			App.OnUpdate += () => { for (int n = updates.Count; n > 0 && updates.TryDequeue(out var a); n--) a(); };
			App.OnRender += () => { for (int n = renders.Count; n > 0 && renders.TryDequeue(out var a); n--) a(); };
			var thread = new Thread(() =>
			{
				try { Game.Run(); }
				catch (Exception e) { failure = e; }
			});
			thread.IsBackground = true;
			thread.Start();
			WaitUntil(() => Game.Level is Title);
		}

		private T Run<T>(ConcurrentQueue<Action> queue, Func<T> f)
		{
			var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
			queue.Enqueue(() =>
			{
				try { done.SetResult(f()); }
				catch (Exception e) { done.SetException(e); }
			});
			while (!done.Task.Wait(100))
			{
				if (failure != null)
					throw new Exception("The game stopped", failure);
			}
			return done.Task.GetAwaiter().GetResult();
		}

		/// <summary>Runs f on the game thread at the start of the next update.</summary>
		public T Do<T>(Func<T> f) => Run(updates, f);
		public void Do(Action a) => Run(updates, () => { a(); return 0; });
		/// <summary>Runs a on the game thread while the next frame renders.</summary>
		public void Render(Action a) => Run(renders, () => { a(); return 0; });

		public void WaitUntil(Func<bool> condition, int seconds = 120)
		{
			var end = DateTime.UtcNow.AddSeconds(seconds);
			while (!Do(condition))
			{
				if (DateTime.UtcNow > end)
					throw new TimeoutException("condition not met in " + seconds + " s; the log shows:\n" + Do(LogText));
			}
		}

		public void Frames(int count)
		{
			for (int i = 0; i < count; i++)
				Do(() => { });
		}

		/// <summary>Pushes a key event into SDL's queue, as a key on the keyboard does.</summary>
		public void Key(KeyCode key, bool down)
		{
			var e = new SDL_Event();
			e.type = down ? SDL_EventType.SDL_KEYDOWN : SDL_EventType.SDL_KEYUP;
			e.key.type = e.type;
			e.key.state = down ? (byte)1 : (byte)0;
			e.key.keysym.scancode = (SDL_Scancode)key;
			SDL_PushEvent(ref e);
		}

		public void Press(KeyCode key)
		{
			Key(key, true);
			Frames(2);
			Key(key, false);
			Frames(2);
		}

		/// <summary>Pushes typed text, as SDL's text input gives it.</summary>
		public unsafe void Type(string text)
		{
			var e = new SDL_Event();
			e.type = SDL_EventType.SDL_TEXTINPUT;
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			for (int i = 0; i < bytes.Length; i++)
				e.text.text[i] = bytes[i];
			SDL_PushEvent(ref e);
		}

		/// <summary>Goes to a level as GOTO does, at normal speed, and waits until it runs.</summary>
		public void Goto(string name)
		{
			Do(() => { Game.StopSkipping(); Game.Input.Perform("GOTO " + name); });
			// GOTO gives the last level's messages 0.1 s to go.
			Frames(10);
			WaitUntil(() => Game.Level.Running);
		}

		/// <summary>The text the player sees in a row of the view, from column x on; read it on the
		/// game thread, in a condition or through Do.</summary>
		public static string Row(int y, int x = 0)
		{
			var row = new StringBuilder();
			for (; x < View.Cols; x++)
				row.Append(Game.View.Tiles[x, y].Glyph?.Char ?? ' ');
			return row.ToString().TrimEnd();
		}

		/// <summary>The log's part of the view, row by row, read on the game thread.</summary>
		public static string LogText()
		{
			var text = new StringBuilder();
			for (int y = 0; y < 17; y++)
				text.AppendLine(Row(y, 26));
			return text.ToString();
		}

		/// <summary>Performs a line as a replayed command, at full replay speed.</summary>
		public void Perform(string line) => Do(() => { Game.StartSkipping(); Game.Input.Perform(line); });

		/// <summary>Performs the line once the log shows the prompt that the level waits after.</summary>
		public void When(string prompt, string line)
		{
			WaitUntil(() => LogText().Contains(prompt));
			Perform(line);
		}

		/// <summary>Opens a door, wide door or tall door once the level's script enables it.</summary>
		public void OpenWhenEnabled(string door)
		{
			WaitUntil(() => Game.Level.Find<IOpenable>(d => d.Symbol == door).Enabled);
			Perform("OPEN " + door);
		}

		/// <summary>Waits at play speed until the moment comes, then performs the lines together in
		/// that frame, at replay speed again.</summary>
		public void PerformWhen(Func<bool> moment, params string[] lines)
		{
			Do(() => Game.StopSkipping());
			WaitUntil(moment);
			Do(() =>
			{
				Game.StartSkipping();
				foreach (var line in lines)
					Game.Input.Perform(line);
			});
		}

		/// <summary>Goes to the level at replay speed until the log shows the line, then plays on at
		/// play speed, the only speed at which a level saves its checkpoint, until the first one is
		/// saved. Returns that level.</summary>
		public Level ReachCheckpoint(string level, string line)
		{
			Goto(level);
			Do(() => Game.StartSkipping());
			WaitUntil(() => LogText().Contains(line));
			Do(() => Game.StopSkipping());
			WaitUntil(() => Game.AutoSaveID == 1);
			return Do(() => Game.Level);
		}

		/// <summary>Waits until the player stands on the tile.</summary>
		public void At(int x, int y) => WaitUntil(() => Game.Level.Player.Pos == new Point2(x, y));
	}
}
