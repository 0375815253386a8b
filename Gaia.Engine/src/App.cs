/*
 * Runs the engine from one static entry point. Plugins are registered with AddPlugin before Run,
 * and the first one must be the PlatformPlugin that Run looks up and initializes. Run then loads
 * plugins in registration order, sets up the static Time, Screen, Mouse, Keyboard, Joystick and
 * Graphics helpers, creates the save directory and fires OnInit. Each loop frame starts plugins,
 * polls focus, updates when allowed, renders between Graphics.Begin and End, ends plugins in
 * reverse order and waits out the rest of the frame. Quit only clears Running, so the current
 * frame finishes before OnQuit and the reverse-order Unload run.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;

namespace Gaia.Engine
{
public static class App
{
	/// <summary>
	/// Registration order: Run loads plugins and starts frames in this order, and ends frames and
	/// unloads in reverse.
	/// </summary>
	private static List<IPlugin> plugins = new List<IPlugin>();
	/// <summary>
	/// Keyed by exact runtime type and used only to reject a second plugin of the same type;
	/// GetPlugin searches the list instead.
	/// </summary>
	private static Dictionary<Type, IPlugin> pluginLookup = new Dictionary<Type, IPlugin>();
	/// <summary>
	/// Set at the start of Run and never cleared, so Run works once and AddPlugin is closed
	/// afterwards.
	/// </summary>
	private static bool initialized;
	internal static PlatformPlugin platform;
	private static string title;
	
	public static bool UpdateWhileUnfocused;
	
	public static event Action OnInit;
	public static event Action OnQuit;
	public static event Action OnUpdate;
	public static event Action OnRender;
	public static event Action OnFocusChanged;
	
	public static bool Running { get; private set; }
	public static string OrgID { get; private set; }
	public static string AppID { get; private set; }
	public static string AssetPath { get; private set; }
	public static string SavePath { get; private set; }
	public static bool Focused { get; private set; }
	public static int FPS { get; private set; }
	
	/// <summary>
	/// The setter calls the platform, which Run assigns, so Title can be changed only once Run has
	/// started; setting the same value skips the call.
	/// </summary>
	public static string Title
	{
		get
		{
			return title;
		}
		set
		{
			if (title != value)
			{
				title = value;
				platform.SetTitle(title);
			}
		}
	}
	
	public static void Run(string orgID, string appID, string title, int width, int height)
	{
		if (initialized)
		{
			throw new Exception("App has already been initialized.");
		}
		// Set before the platform check, so a Run that throws for lack of a PlatformPlugin cannot
		// be retried.
		initialized = true;
		
		// get the platform plugin
		platform = GetPlugin<PlatformPlugin>();
		if (platform == null)
		{
			throw new Exception("Cannot run App without a PlatformPlugin.");
		}
		Running = true;
		App.title = title;
		OrgID = orgID;
		AppID = appID;
		// Starting value until the loop measures a frame gap; a 16 ms gap, for example, gives
		// 1000/16 = 62.5, truncated to 62.
		FPS = 60;
		
		// init the platform plugin
		platform.Init(title, width, height);
		
		// load plugins
		for (int i = 0; i < plugins.Count; i++)
		{
			Console.WriteLine("Loading plugin: {0}", plugins[i]);
			plugins[i].Load();
		}
		
		// init static utils
		Time.Init();
		Screen.Init();
		Mouse.Init();
		Keyboard.Init();
		Joystick.Init();
		Graphics.Init();
		
		AssetPath = platform.AssetPath;
		// The platform picks the save folder for this org and app pair, and
		// Directory.CreateDirectory also builds any missing parent folders.
		SavePath = platform.GetSavePath(orgID, appID);
		
		// create save path
		if (!Directory.Exists(SavePath))
		{
			Directory.CreateDirectory(SavePath);
		}
		
		// first init call
		OnInit?.Invoke();
		
		// start the game loop
		var sw = Stopwatch.StartNew();
		long now = sw.ElapsedMilliseconds;
		long prev;
		while (Running)
		{
			// Platform clock at frame start, used only for the pacing wait at the end of the
			// frame.
			double frameStart = platform.Time;
			
			// frame start
			for (int i = 0; i < plugins.Count; i++)
			{
				plugins[i].FrameStart();
			}
			
			// calc fps
			prev = now;
			now = sw.ElapsedMilliseconds;
			// Two frames in the same millisecond keep the last FPS.
			if (now > prev)
				FPS = (int)(1000.0 / (now - prev));
			
			// trigger focus change event
			if (Focused != platform.Focused)
			{
				// Focused starts false, so a window that is focused on the first frame raises
				// OnFocusChanged once.
				Focused = platform.Focused;
				OnFocusChanged?.Invoke();
			}
			
			// update
			if (UpdateWhileUnfocused || Focused)
			{
				// Time advances by a fixed 1/60 per update whatever the measured frame length, and
				// not at all while updates are skipped; rendering below still runs every frame.
				Time.PreUpdate(1 / 60.0f);
				Screen.PreUpdate();
				OnUpdate?.Invoke();
			}
			
			// render
			Graphics.Begin();
			OnRender?.Invoke();
			Graphics.End();
			// Clears Moved and Resized after render, so a change seen in PreUpdate is visible to
			// exactly this frame's update and render.
			Screen.PostRender();
			Mouse.PostRender();
			
			// frame end
			for (int i = plugins.Count - 1; i >= 0; i--)
			{
				plugins[i].FrameEnd();
			}
			
			// wait until target FPS
			double elapsed = platform.Time - frameStart;
			// Spins without sleeping until platform.Time has moved 1/60 past frameStart; a frame
			// that already took longer skips the wait.
			const double target = 1 / 60.0f;
			while (elapsed < target)
			{
				elapsed = platform.Time - frameStart;
			}
		}
		
		// quit
		OnQuit?.Invoke();
		
		// unload plugins
		for (int i = plugins.Count - 1; i >= 0; i--)
		{
			plugins[i].Unload();
		}
	}
	
	public static void Quit()
	{
		// Checked only at the top of the loop, so the running frame completes before OnQuit and
		// unloading follow in Run.
		Running = false;
	}
	
	private static void AddPlugin(IPlugin plugin)
	{
		if (initialized)
		{
			throw new Exception("Plugins have already been loaded.");
		}
		if (pluginLookup.ContainsKey(plugin.GetType()))
		{
			throw new Exception("App already has plugin: " + plugin.GetType().Name);
		}
		// Keeps the PlatformPlugin at index 0, where Run's GetPlugin lookup finds it.
		if (plugins.Count == 0 && !(plugin is PlatformPlugin))
		{
			throw new Exception("The first plugin loaded must be a PlatformPlugin");
		}
		plugins.Add(plugin);
		pluginLookup[plugin.GetType()] = plugin;
	}
	
	/// <summary>
	/// Builds the plugin with its parameterless constructor; the private AddPlugin rules apply, so
	/// this must come before Run.
	/// </summary>
	public static void AddPlugin<T>()
		where T : class, IPlugin, new()
	{
		AddPlugin(new T());
	}
	
	public static T GetPlugin<T>()
		where T : class
	{
		// Returns the first registered plugin assignable to T, so asking for a base type yields
		// the earliest match, or null when none matches.
		return plugins.Find(p => p is T) as T;
	}
}

}
