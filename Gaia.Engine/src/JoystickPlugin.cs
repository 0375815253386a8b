/*
 * Abstract joystick backend that Joystick forwards to. Besides the plugin lifecycle and per-frame
 * hooks, it reports connected devices by index and id. It also answers button queries, raw axis
 * values, and threshold-based down, pressed and released checks for axes.
 */
namespace Gaia.Engine
{
	public abstract class JoystickPlugin : IPlugin
	{
		public abstract void Load();
		public abstract void Unload();
		public abstract void FrameStart();
		public abstract void FrameEnd();

		public abstract int Count { get; }
		public abstract int GetID(int index);
		public abstract bool WasConnected(int id);
		public abstract bool IsConnected(int id);
		public abstract string GetName(int id);
		public abstract bool ButtonDown(int id, JoyButton button);
		public abstract bool ButtonPressed(int id, JoyButton button);
		public abstract bool ButtonReleased(int id, JoyButton button);
		public abstract float GetAxis(int id, JoyAxis axis);
		public abstract bool AxisDown(int id, JoyAxis axis, float threshold);
		public abstract bool AxisPressed(int id, JoyAxis axis, float threshold);
		public abstract bool AxisReleased(int id, JoyAxis axis, float threshold);
	}
}
