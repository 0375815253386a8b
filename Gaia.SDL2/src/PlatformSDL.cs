/*
 * Owns the SDL window with its GL context and runs the per-frame event pump. Init creates the
 * window and context and makes the context current, which GetProcAddress lookups depend on. Load
 * fetches the keyboard and mouse plugins that receive forwarded events, and Unload tears
 * everything down in reverse order of creation. FrameStart drains the SDL queue, turning quit and
 * close requests into App.Quit and focus changes into Focused. FrameEnd presents the frame by
 * swapping buffers.
 */
using System;
using System.Runtime.InteropServices;
using Gaia.Engine;
using static SDL2.SDL;

namespace Gaia.SDL2
{
	/// <summary>
	/// The SDL2 window with an OpenGL 3.3 core context. It polls all events each FrameStart and
	/// hands key and mouse events to KeyboardSDL and MouseSDL.
	/// </summary>
	public class PlatformSDL : PlatformPlugin
	{
		private IntPtr window;
		private IntPtr context;
		private KeyboardSDL keyboard;
		private MouseSDL mouse;

		public override bool Focused { get; protected set; }

		public override double Time
		{
			// Counter ticks divided by ticks per second give seconds from an arbitrary start;
			// 3,000,000 ticks at 1,000,000 per second is 3.0.
			get { return SDL_GetPerformanceCounter() / (double)SDL_GetPerformanceFrequency(); }
		}

		public override string Clipboard
		{
			get { return SDL_GetClipboardText(); }
			set { SDL_SetClipboardText(value); }
		}

		/// <summary>
		/// The program's folder; SDL_GetBasePath would name the dotnet host's folder when the
		/// program is started as "dotnet x.dll".
		/// </summary>
		public override string AssetPath
		{
			get { return AppContext.BaseDirectory; }
		}

		public override void Init(string title, int width, int height)
		{
			SDL_Init(SDL_INIT_VIDEO);
			// Attributes must be set before the window and context are created, or SDL ignores
			// them for that context.
			SDL_GL_SetAttribute(SDL_GLattr.SDL_GL_CONTEXT_MAJOR_VERSION, 3);
			SDL_GL_SetAttribute(SDL_GLattr.SDL_GL_CONTEXT_MINOR_VERSION, 3);
			SDL_GL_SetAttribute(SDL_GLattr.SDL_GL_CONTEXT_PROFILE_MASK, SDL_GLprofile.SDL_GL_CONTEXT_PROFILE_CORE);
			if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
			{
				// macOS only provides a 3.3 core context when the forward-compatible flag is set.
				SDL_GL_SetAttribute(SDL_GLattr.SDL_GL_CONTEXT_FLAGS, (int)SDL_GLcontext.SDL_GL_CONTEXT_FORWARD_COMPATIBLE_FLAG);
			}

			// With ALLOW_HIGHDPI the drawable can be larger than the window, which is why
			// GetWindowSize reports both sizes.
			var flags = SDL_WindowFlags.SDL_WINDOW_OPENGL | SDL_WindowFlags.SDL_WINDOW_ALLOW_HIGHDPI;
			window = SDL_CreateWindow(title, SDL_WINDOWPOS_CENTERED, SDL_WINDOWPOS_CENTERED, width, height, flags);
			if (window == IntPtr.Zero)
			{
				throw new Exception("Cannot create the window: " + SDL_GetError());
			}
			context = SDL_GL_CreateContext(window);
			SDL_GL_MakeCurrent(window, context);
			// Focused starts true and changes only when a focus event arrives.
			Focused = true;
		}

		public override void Load()
		{
			// These are looked up here rather than in Init; FrameStart uses ?. so that events
			// arriving before Load are simply not forwarded.
			keyboard = App.GetPlugin<KeyboardSDL>();
			mouse = App.GetPlugin<MouseSDL>();
		}

		public override void Unload()
		{
			// The context is deleted before the window it was made for, and SDL_Quit runs last.
			SDL_GL_DeleteContext(context);
			SDL_DestroyWindow(window);
			SDL_Quit();
		}

		public override void FrameStart()
		{
			SDL_Event e;
			// Loops until SDL_PollEvent returns 0, so every pending event is handled before the
			// frame's update.
			while (SDL_PollEvent(out e) != 0)
			{
				switch (e.type)
				{
					case SDL_EventType.SDL_QUIT:
						App.Quit();
						break;
					case SDL_EventType.SDL_WINDOWEVENT:
						if (e.window.windowEvent == SDL_WindowEventID.SDL_WINDOWEVENT_CLOSE)
						{
							App.Quit();
						}
						else if (e.window.windowEvent == SDL_WindowEventID.SDL_WINDOWEVENT_FOCUS_GAINED)
						{
							Focused = true;
						}
						else if (e.window.windowEvent == SDL_WindowEventID.SDL_WINDOWEVENT_FOCUS_LOST)
						{
							Focused = false;
						}
						break;
					// Other events go to both handlers, and each handler's switch skips types it
					// does not handle.
					default:
						keyboard?.Handle(ref e);
						mouse?.Handle(ref e);
						break;
				}
			}
		}

		public override void FrameEnd()
		{
			// With VSync on, this swap waits for the display refresh.
			SDL_GL_SwapWindow(window);
		}

		public override string GetSavePath(string orgID, string appID)
		{
			// SDL builds a per-user writable folder from the organisation and app ids.
			return SDL_GetPrefPath(orgID, appID);
		}

		public override void GetWindowPosition(out int x, out int y)
		{
			SDL_GetWindowPosition(window, out x, out y);
		}

		public override void GetWindowSize(out int width, out int height, out int drawWidth, out int drawHeight)
		{
			SDL_GetWindowSize(window, out width, out height);
			// The drawable size is in pixels and can differ from the window size; an 800x600
			// window may give a 1600x1200 drawable.
			SDL_GL_GetDrawableSize(window, out drawWidth, out drawHeight);
		}

		public override void SetWindowSize(int width, int height)
		{
			SDL_SetWindowSize(window, width, height);
		}

		public override void SetMinSize(int minWidth, int minHeight)
		{
			SDL_SetWindowMinimumSize(window, minWidth, minHeight);
		}

		public override void CenterWindow()
		{
			SDL_SetWindowPosition(window, SDL_WINDOWPOS_CENTERED, SDL_WINDOWPOS_CENTERED);
		}

		public override void SetTitle(string title)
		{
			SDL_SetWindowTitle(window, title);
		}

		public override void SetResizable(bool resizable)
		{
			SDL_SetWindowResizable(window, resizable ? SDL_bool.SDL_TRUE : SDL_bool.SDL_FALSE);
		}

		public override void SetFullscreen(bool fullscreen)
		{
			// FULLSCREEN_DESKTOP takes the desktop resolution without changing the display mode,
			// and 0 returns to windowed.
			SDL_SetWindowFullscreen(window, fullscreen ? (uint)SDL_WindowFlags.SDL_WINDOW_FULLSCREEN_DESKTOP : 0);
		}

		public override void SetVSync(bool vsync)
		{
			// A swap interval of 1 ties buffer swaps to the display refresh, and 0 swaps
			// immediately.
			SDL_GL_SetSwapInterval(vsync ? 1 : 0);
		}

		public override nint GetProcAddress(string name)
		{
			// GL.LoadFunctions resolves every entry point through this call, so it works only
			// after Init has made the context current.
			return SDL_GL_GetProcAddress(name);
		}
	}
}
