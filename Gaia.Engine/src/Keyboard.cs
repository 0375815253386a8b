/*
 * Static facade that forwards key-state queries and typed text to the keyboard plugin fetched in
 * Init, which must run first because no member checks for a missing plugin.
 */
namespace Gaia.Engine
{
	public static class Keyboard
	{
		private static KeyboardPlugin plugin;

		internal static void Init()
		{
			plugin = App.GetPlugin<KeyboardPlugin>();
		}

		public static bool Down(KeyCode key)
		{
			return plugin.KeyDown(key);
		}

		public static bool Pressed(KeyCode key)
		{
			return plugin.KeyPressed(key);
		}

		public static bool Released(KeyCode key)
		{
			return plugin.KeyReleased(key);
		}

		public static string Input
		{
			get { return plugin.Input; }
		}
	}
}
