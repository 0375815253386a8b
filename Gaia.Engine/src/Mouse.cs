/*
 * Static facade over the mouse plugin that also remembers the pointer position from the last
 * PostRender, so Moved can report whether the pointer has changed since then. Init and PostRender
 * tolerate a missing plugin, but every other member reads the plugin directly.
 */
namespace Gaia.Engine
{
	public static class Mouse
	{
		private static CursorType cursor;
		private static int lastX, lastY;
		private static MousePlugin plugin;

		internal static void Init()
		{
			plugin = App.GetPlugin<MousePlugin>();
			if (plugin != null)
			{
				lastX = plugin.X;
				lastY = plugin.Y;
			}
		}

		internal static void PostRender()
		{
			if (plugin != null)
			{
				lastX = plugin.X;
				lastY = plugin.Y;
			}
		}

		public static CursorType Cursor
		{
			get { return cursor; }
			// Forwards to the plugin only when the value differs, so assigning the same cursor
			// again does nothing; the stored value starts as the enum default.
			set
			{
				if (cursor != value)
				{
					cursor = value;
					plugin.SetCursor(value);
				}
			}
		}

		public static int X
		{
			get { return plugin.X; }
		}

		public static int Y
		{
			get { return plugin.Y; }
		}

		public static Point2 Position
		{
			get { return new Point2(plugin.X, plugin.Y); }
		}

		public static float ScrollX
		{
			get { return plugin.ScrollX; }
		}

		public static float ScrollY
		{
			get { return plugin.ScrollY; }
		}

		public static Vector2 Scroll
		{
			get { return new Vector2(plugin.ScrollX, plugin.ScrollY); }
		}

		public static bool Down(MouseButton button)
		{
			return plugin.ButtonDown(button);
		}

		public static bool Pressed(MouseButton button)
		{
			return plugin.ButtonPressed(button);
		}

		public static bool Released(MouseButton button)
		{
			return plugin.ButtonReleased(button);
		}

		public static bool Moved
		{
			get { return (X != lastX || Y != lastY); }
		}
	}
}
