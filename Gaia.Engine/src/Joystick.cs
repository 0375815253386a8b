/*
 * Static facade over the joystick plugin fetched from App. Init must run before any other member,
 * because every query forwards straight to the stored plugin without a null check. Devices are
 * enumerated by index through Count and GetID, and the returned id is what the other queries take.
 */
namespace Gaia.Engine
{
	public static class Joystick
	{
		private static JoystickPlugin plugin;

		/// <summary>
		/// Stores the plugin; a later call replaces it with whatever App returns at that point.
		/// </summary>
		internal static void Init()
		{
			plugin = App.GetPlugin<JoystickPlugin>();
		}

		public static int Count
		{
			get { return plugin.Count; }
		}

		public static int GetID(int index)
		{
			return plugin.GetID(index);
		}

		public static bool WasConnected(int id)
		{
			return plugin.WasConnected(id);
		}

		public static bool IsConnected(int id)
		{
			return plugin.IsConnected(id);
		}

		public static string GetName(int id)
		{
			return plugin.GetName(id);
		}

		public static bool Down(int id, JoyButton button)
		{
			return plugin.ButtonDown(id, button);
		}

		public static bool Pressed(int id, JoyButton button)
		{
			return plugin.ButtonPressed(id, button);
		}

		public static bool Released(int id, JoyButton button)
		{
			return plugin.ButtonReleased(id, button);
		}

		public static float Axis(int id, JoyAxis axis)
		{
			return plugin.GetAxis(id, axis);
		}

		/// <summary>
		/// The threshold is passed through unchanged, and the plugin decides how the axis value is
		/// compared with it.
		/// </summary>
		public static bool AxisDown(int id, JoyAxis axis, float threshold)
		{
			return plugin.AxisDown(id, axis, threshold);
		}

		public static bool AxisPressed(int id, JoyAxis axis, float threshold)
		{
			return plugin.AxisPressed(id, axis, threshold);
		}

		public static bool AxisReleased(int id, JoyAxis axis, float threshold)
		{
			return plugin.AxisReleased(id, axis, threshold);
		}
	}
}
