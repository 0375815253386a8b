/*
 * Mirrors the window's position and size from App.platform and forwards resizable, fullscreen,
 * vsync and size settings to it. Init sets defaults when Run starts, and PreUpdate, called before
 * each update, re-reads position and size and raises Moved or Resized. PostRender clears both
 * after each render, and the setters call the platform only when a value changes.
 */
namespace Gaia.Engine
{
public static class Screen
{
	private static int x;
	private static int y;
	private static int width;
	private static int height;
	private static int drawWidth;
	private static int drawHeight;
	
	private static bool resizable;
	private static bool fullscreen;
	private static bool vsync;
	
	public static int X => x;
	public static int Y => y;
	public static int Width => width;
	public static int Height => height;
	public static int DrawWidth => drawWidth;
	public static int DrawHeight => drawHeight;
	public static int MinWidth { get; private set; }
	public static int MinHeight { get; private set; }
	public static float PixelSize { get; private set; }
	public static int Retina { get; private set; }
	
	public static bool Moved { get; private set; }
	public static bool Resized { get; private set; }
	
	/// <summary>
	/// An 800-wide window drawn at 1600 pixels gives PixelSize 0.5 and Retina 2; Retina uses
	/// integer division, so 1.5x scaling gives 1.
	/// </summary>
	private static void UpdateRetina()
	{
		PixelSize = (float)Width / DrawWidth;
		Retina = DrawWidth / Width;
	}

	internal static void Init()
	{
		resizable = false;
		fullscreen = false;
		vsync = true;
		MinWidth = 160;
		MinHeight = 90;
		Moved = false;
		Resized = false;
		
		App.platform.SetMinSize(MinWidth, MinHeight);
		App.platform.GetWindowPosition(out x, out y);
		App.platform.GetWindowSize(out width, out height, out drawWidth, out drawHeight);
		App.platform.SetResizable(resizable);
		App.platform.SetFullscreen(fullscreen);
		App.platform.SetVSync(vsync);
		
		UpdateRetina();
	}

	internal static void PreUpdate()
	{
		int x, y;
		App.platform.GetWindowPosition(out x, out y);
		int width, height;
		// drawWidth and drawHeight go straight into the fields, while width and height go to
		// locals so the test below can compare them; a change in draw size alone does not set
		// Resized.
		App.platform.GetWindowSize(out width, out height, out drawWidth, out drawHeight);
		
		if (Screen.x != x || Screen.y != y)
		{
			// Set only to true here, so the flag stays on until PostRender even across several
			// polls.
			Moved = true;
		}
		Screen.x = x;
		Screen.y = y;
		
		if (Screen.width != width || Screen.height != height)
		{
			Resized = true;
		}
		Screen.width = width;
		Screen.height = height;
		
		UpdateRetina();
	}

	internal static void PostRender()
	{
		Moved = false;
		Resized = false;
	}

	public static bool Resizable
	{
		get
		{
			return resizable;
		}
		set
		{
			if (resizable != value)
			{
				resizable = value;
				App.platform.SetResizable(value);
			}
		}
	}
	
	public static bool Fullscreen
	{
		get
		{
			return fullscreen;
		}
		set
		{
			if (fullscreen != value)
			{
				fullscreen = value;
				App.platform.SetFullscreen(value);
			}
		}
	}
	
	public static bool VSync
	{
		get
		{
			return vsync;
		}
		set
		{
			if (vsync != value)
			{
				vsync = value;
				App.platform.SetVSync(value);
			}
		}
	}
	
	public static void SetSize(int width, int height)
	{
		App.platform.SetWindowSize(width, height);
		App.platform.CenterWindow();
		// Re-reads the new size at once, which can set Moved and Resized outside App's own
		// PreUpdate call.
		PreUpdate();
	}
	
	public static void SetMinSize(int width, int height)
	{
		MinWidth = width;
		MinHeight = height;
		App.platform.SetMinSize(width, height);
	}
}

}
