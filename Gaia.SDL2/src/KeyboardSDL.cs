using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Gaia.Engine;
using static SDL2.SDL;

namespace Gaia.SDL2
{
	/// <summary>
	/// Keys from the SDL key events that PlatformSDL hands over; KeyCode values are SDL scancodes.
	/// Pressed, released, repeated keys and typed text last from one FrameStart to FrameEnd.
	/// </summary>
	public class KeyboardSDL : KeyboardPlugin
	{
		private HashSet<KeyCode> down = new HashSet<KeyCode>();
		private HashSet<KeyCode> pressed = new HashSet<KeyCode>();
		private HashSet<KeyCode> released = new HashSet<KeyCode>();
		private HashSet<KeyCode> repeated = new HashSet<KeyCode>();
		private string input = "";

		public override void Load()
		{
			SDL_StartTextInput();
		}

		public override void Unload()
		{
			SDL_StopTextInput();
		}

		public override void FrameStart()
		{
		}

		/// <summary>
		/// Clears this frame's keys after update and render, before the platform polls the next
		/// frame's events.
		/// </summary>
		public override void FrameEnd()
		{
			pressed.Clear();
			released.Clear();
			repeated.Clear();
			input = "";
		}

		internal unsafe void Handle(ref SDL_Event e)
		{
			var key = (KeyCode)e.key.keysym.scancode;
			switch (e.type)
			{
				case SDL_EventType.SDL_KEYDOWN:
					if (e.key.repeat != 0)
					{
						repeated.Add(key);
					}
					else
					{
						pressed.Add(key);
						down.Add(key);
					}
					break;
				case SDL_EventType.SDL_KEYUP:
					down.Remove(key);
					released.Add(key);
					break;
				case SDL_EventType.SDL_TEXTINPUT:
					fixed (byte* text = e.text.text)
					{
						input += Marshal.PtrToStringUTF8((IntPtr)text);
					}
					break;
			}
		}

		public override bool KeyDown(KeyCode key)
		{
			return down.Contains(key);
		}

		public override bool KeyPressed(KeyCode key)
		{
			return pressed.Contains(key);
		}

		public override bool KeyReleased(KeyCode key)
		{
			return released.Contains(key);
		}

		public override string Input
		{
			get { return input; }
		}

		public override IEnumerable<KeyCode> KeysDown
		{
			get { return down; }
		}

		public override IEnumerable<KeyCode> KeysPressed
		{
			get { return pressed; }
		}

		public override IEnumerable<KeyCode> KeysReleased
		{
			get { return released; }
		}

		public override IEnumerable<KeyCode> KeysRepeated
		{
			get { return repeated; }
		}
	}
}
