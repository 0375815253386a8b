/*
 * Abstract keyboard backend used by Keyboard. Beyond the plugin lifecycle and per-frame hooks, it
 * answers per-key state queries and exposes typed text. It also enumerates the keys that are
 * currently down, pressed, released or repeated.
 */
using System.Collections.Generic;

namespace Gaia.Engine
{
	public abstract class KeyboardPlugin : IPlugin
	{
		public abstract void Load();
		public abstract void Unload();
		public abstract void FrameStart();
		public abstract void FrameEnd();

		public abstract bool KeyDown(KeyCode key);
		public abstract bool KeyPressed(KeyCode key);
		public abstract bool KeyReleased(KeyCode key);
		public abstract string Input { get; }

		public abstract IEnumerable<KeyCode> KeysDown { get; }
		public abstract IEnumerable<KeyCode> KeysPressed { get; }
		public abstract IEnumerable<KeyCode> KeysReleased { get; }
		public abstract IEnumerable<KeyCode> KeysRepeated { get; }
	}
}
