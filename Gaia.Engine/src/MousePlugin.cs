/*
 * Abstract mouse backend behind Mouse, covering the plugin lifecycle and per-frame hooks, cursor
 * selection, integer pointer position, floating-point scroll amounts, and per-button down, pressed
 * and released queries.
 */
namespace Gaia.Engine
{
	public abstract class MousePlugin : IPlugin
	{
		public abstract void Load();
		public abstract void Unload();
		public abstract void FrameStart();
		public abstract void FrameEnd();
		public abstract void SetCursor(CursorType cursor);
		public abstract int X { get; }
		public abstract int Y { get; }
		public abstract float ScrollX { get; }
		public abstract float ScrollY { get; }
		public abstract bool ButtonDown(MouseButton button);
		public abstract bool ButtonPressed(MouseButton button);
		public abstract bool ButtonReleased(MouseButton button);
	}
}
