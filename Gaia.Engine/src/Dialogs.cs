/*
 * Wraps native file dialogs from the "tools" library through P/Invoke. Each public method swaps
 * null default strings for empty ones, calls the native dialog and passes the returned pointer to
 * GetPath. GetPath copies the text as UTF-8 into a managed string and then returns the pointer to
 * free_path, and a zero pointer becomes a null result.
 */
using System;
using System.Runtime.InteropServices;

namespace Gaia.Engine
{
public static class Dialogs
{
	const string lib = "tools";

	[DllImport(lib, CallingConvention = CallingConvention.Cdecl)]
	static extern nint dialogs_openfile(string filter_name, string extensions, string default_path);
	
	[DllImport(lib, CallingConvention = CallingConvention.Cdecl)]
	static extern nint dialogs_openfiles(string filter_name, string extensions, string default_path);
	
	[DllImport(lib, CallingConvention = CallingConvention.Cdecl)]
	static extern void free_path(nint path);

	[DllImport(lib, CallingConvention = CallingConvention.Cdecl)]
	static extern nint dialogs_savefile(string filter_name, string extensions, string default_name, string default_path);

	[DllImport(lib, CallingConvention = CallingConvention.Cdecl)]
	static extern nint dialogs_selectfolder(string default_path);
	
	/// <summary>
	/// The native side allocates each returned path and free_path releases it, so the text is
	/// copied before freeing and the pointer is never kept.
	/// </summary>
	private static string GetPath(nint ptr)
	{
		if (ptr == 0)
			return null;
		string path = Marshal.PtrToStringUTF8(ptr);
		free_path(ptr);
		return path;
	}

	public static string OpenFile(string filterName, string extensions, string defaultPath)
	{
		if (defaultPath == null)
			defaultPath = string.Empty;
		return GetPath(dialogs_openfile(filterName, extensions, defaultPath));
	}
	
	public static string[] OpenFiles(string filterName, string extensions, string defaultPath)
	{
		if (defaultPath == null)
			defaultPath = string.Empty;
		string path = GetPath(dialogs_openfiles(filterName, extensions, defaultPath));
		// The native result is one comma-separated string split at every comma, so "a.png,b.png"
		// gives two entries; a zero pointer yields null rather than an empty array.
		return path?.Split(',');
	}

	public static string SaveFile(string filterName, string extensions, string defaultName, string defaultPath)
	{
		if (defaultName == null)
			defaultName = string.Empty;
		if (defaultPath == null)
			defaultPath = string.Empty;
		return GetPath(dialogs_savefile(filterName, extensions, defaultName, defaultPath));
	}
	
	public static string SelectFolder(string defaultPath)
	{
		if (defaultPath == null)
			defaultPath = string.Empty;
		return GetPath(dialogs_selectfolder(defaultPath));
	}
}

}
