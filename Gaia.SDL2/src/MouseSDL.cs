/*
 * Creates the SDL cursor handles in Load and frees them in Unload, so SetCursor is valid only
 * between the two. Per-frame button flags and scroll totals accumulate over every event passed to
 * Handle during one poll. Readers see them throughout update and render until FrameEnd resets
 * them. Position is sampled from SDL when the plugin loads and again at each FrameStart.
 */
using System;
using Gaia.Engine;
using static SDL2.SDL;

namespace Gaia.SDL2
{
	/// <summary>
	/// Pointer position from SDL's mouse state; buttons and scroll from the events that PlatformSDL
	/// hands over. Pressed, released and scroll last from one FrameStart to FrameEnd.
	/// </summary>
	public class MouseSDL : MousePlugin
	{
		/// <summary>
		/// Indexed by the CursorType value cast to int, so this order must follow that enum; two
		/// entries share the arrow cursor.
		/// </summary>
		private static readonly SDL_SystemCursor[] systemCursors =
		{
			SDL_SystemCursor.SDL_SYSTEM_CURSOR_ARROW,     // Default
			SDL_SystemCursor.SDL_SYSTEM_CURSOR_ARROW,     // Arrow
			SDL_SystemCursor.SDL_SYSTEM_CURSOR_IBEAM,     // IBeam
			SDL_SystemCursor.SDL_SYSTEM_CURSOR_WAIT,      // Wait
			SDL_SystemCursor.SDL_SYSTEM_CURSOR_CROSSHAIR, // Crosshair
			SDL_SystemCursor.SDL_SYSTEM_CURSOR_SIZEWE,    // SizeX
			SDL_SystemCursor.SDL_SYSTEM_CURSOR_SIZENS,    // SizeY
			SDL_SystemCursor.SDL_SYSTEM_CURSOR_SIZEALL,   // Grab
			SDL_SystemCursor.SDL_SYSTEM_CURSOR_NO,        // No
			SDL_SystemCursor.SDL_SYSTEM_CURSOR_HAND,      // Hand
		};

		/// <summary>
		/// Holds one SDL cursor handle per entry above, at the same index.
		/// </summary>
		private IntPtr[] cursors = new IntPtr[systemCursors.Length];
		/// <summary>
		/// Each array is indexed by SDL button number minus one: 0 for left, 1 for middle, 2 for
		/// right.
		/// </summary>
		private bool[] down = new bool[3];
		private bool[] pressed = new bool[3];
		private bool[] released = new bool[3];
		private int x, y;
		private float scrollX, scrollY;

		public override void Load()
		{
			for (int i = 0; i < cursors.Length; i++)
			{
				cursors[i] = SDL_CreateSystemCursor(systemCursors[i]);
			}
			// Reads the position once so that X and Y hold a real value before the first
			// FrameStart.
			SDL_GetMouseState(out x, out y);
		}

		public override void Unload()
		{
			for (int i = 0; i < cursors.Length; i++)
			{
				SDL_FreeCursor(cursors[i]);
			}
		}

		public override void FrameStart()
		{
			SDL_GetMouseState(out x, out y);
		}

		public override void FrameEnd()
		{
			Array.Clear(pressed);
			Array.Clear(released);
			scrollX = scrollY = 0;
		}

		/// <summary>
		/// SDL buttons 1, 2 and 3 are MouseButton Left, Middle and Right; others are ignored.
		/// </summary>
		internal void Handle(ref SDL_Event e)
		{
			// SDL numbers buttons from 1, so left (1) becomes 0. For a wheel event this reads
			// unrelated union bytes, but the value is used only in the button cases.
			int button = e.button.button - 1;
			switch (e.type)
			{
				case SDL_EventType.SDL_MOUSEBUTTONDOWN:
					if (button < 3)
					{
						down[button] = pressed[button] = true;
					}
					break;
				case SDL_EventType.SDL_MOUSEBUTTONUP:
					if (button < 3)
					{
						down[button] = false;
						released[button] = true;
					}
					break;
				case SDL_EventType.SDL_MOUSEWHEEL:
					// The precise fields carry fractional wheel amounts. Several wheel events in
					// one frame add up, so 1 and 0.5 give 1.5.
					scrollX += e.wheel.preciseX;
					scrollY += e.wheel.preciseY;
					break;
			}
		}

		public override void SetCursor(CursorType cursor)
		{
			// The cursor value indexes the handle array directly; a value outside 0 to 9 throws
			// IndexOutOfRangeException.
			SDL_SetCursor(cursors[(int)cursor]);
		}

		public override int X
		{
			get { return x; }
		}

		public override int Y
		{
			get { return y; }
		}

		public override float ScrollX
		{
			get { return scrollX; }
		}

		public override float ScrollY
		{
			get { return scrollY; }
		}

		public override bool ButtonDown(MouseButton button)
		{
			// The MouseButton value is used directly as the array index, so it must be 0 to 2.
			return down[(int)button];
		}

		public override bool ButtonPressed(MouseButton button)
		{
			return pressed[(int)button];
		}

		public override bool ButtonReleased(MouseButton button)
		{
			return released[(int)button];
		}
	}
}
