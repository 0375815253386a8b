/*
 * Defines the platform layer App requires as its first plugin. Beyond the IPlugin lifecycle it
 * creates the window in Init, supplies the clock App paces frames with and the focus state App
 * polls each frame, and provides clipboard, asset and save paths and the window controls Screen
 * calls.
 */
using System;

namespace Gaia.Engine
{
public abstract class PlatformPlugin : IPlugin
{
	public abstract void Load();
	public abstract void Unload();
	public abstract void FrameStart();
	public abstract void FrameEnd();
	
	public abstract void Init(string title, int width, int height);
	
	public abstract bool Focused { get; protected set; }
	public abstract double Time { get; }
	
	public abstract string Clipboard { get; set; }
	
	public abstract string AssetPath { get; }
	public abstract string GetSavePath(string orgID, string appID);
	
	public abstract void GetWindowPosition(out int x, out int y);
	public abstract void GetWindowSize(out int width, out int height, out int drawWidth, out int drawHeight);
	public abstract void SetWindowSize(int width, int height);
	public abstract void SetMinSize(int minWidth, int minHeight);
	public abstract void CenterWindow();
	public abstract void SetTitle(string title);
	public abstract void SetResizable(bool resizable);
	public abstract void SetFullscreen(bool fullscreen);
	public abstract void SetVSync(bool vsync);
	
	public abstract nint GetProcAddress(string name);
}

}
