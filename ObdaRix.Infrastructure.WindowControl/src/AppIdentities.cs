/*
 * Identifies the app behind a window. The executable path is read through a limited-rights process
 * handle. The app id comes from the window's property store and falls back to the process's own
 * id. Without a readable path there is no SavedApp. The display name is resolved once per app id,
 * or once per path when there is no id, and is cached case-insensitively for every later window.
 */
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using ObdaRix.Domain;
using ObdaRix.Infrastructure.Interop;
using ObdaRix.Infrastructure.WindowControl.Native;

namespace ObdaRix.Infrastructure.WindowControl;

/// <summary>
/// Who an app actually is, read from the operating system rather than the
/// window title: the process's executable, and the app id the window or its
/// process carries.
/// </summary>
internal sealed class AppIdentities
{
	private readonly ConcurrentDictionary<string, string> names = new(StringComparer.OrdinalIgnoreCase);

	public SavedApp? Of(nint window, uint process)
	{
		string? path = ImagePath(process);
		if (path is null)
		{
			return null;
		}

		string? id = WindowAppId(window) ?? ProcessAppId(process);
		// Two windows with the same id share one cached name, even if their paths differ.
		return new SavedApp(id, path, System.IO.Path.GetFileName(path), this.names.GetOrAdd(id ?? path, _ => Name(id, path)));
	}

	/// <summary>
	/// The full path of the executable a process runs.
	/// </summary>
	public static unsafe string? ImagePath(uint process) => Query(process, handle =>
	{
		char* buffer = stackalloc char[1024];
		uint length = 1024;
		return Processes.QueryFullProcessImageName(handle, 0, buffer, ref length) ? new string(buffer, 0, (int)length) : null;
	});

	/// <summary>
	/// The app id a process carries itself, which packaged apps have.
	/// </summary>
	private static unsafe string? ProcessAppId(uint process) => Query(process, handle =>
	{
		char* buffer = stackalloc char[130];
		uint length = 130;
		// The returned length counts the terminating null, so one character is dropped, and a
		// length of one means an empty id.
		return Processes.GetApplicationUserModelId(handle, ref length, buffer) == 0 && length > 1 ? new string(buffer, 0, (int)length - 1) : null;
	});

	private static string? Query(uint process, Func<nint, string?> read)
	{
		const uint PROCESS_QUERY_LIMITED_INFORMATION = 0x1000;

		nint handle = Processes.OpenProcess(PROCESS_QUERY_LIMITED_INFORMATION, false, process);
		if (handle == 0)
		{
			return null;
		}

		try
		{
			return read(handle);
		}
		finally
		{
			Kernel32.CloseHandle(handle);
		}
	}

	private static unsafe string? WindowAppId(nint window)
	{
		nint unknown;
		var iid = typeof(IPropertyStore).GUID;
		if (Shell.SHGetPropertyStoreForWindow(window, in iid, out unknown) != 0)
		{
			return null;
		}

		using var store = ComObjects.Take<IPropertyStore>(unknown);
		if (store.Value is null || store.Value.GetValue(in Shell.AppUserModelId, out PropVariant value) != 0)
		{
			return null;
		}

		try
		{
			const ushort VT_LPWSTR = 31;
			// Only a string-typed value with text counts, and the string is copied before the
			// variant is cleared below.
			return value.Type == VT_LPWSTR && Marshal.PtrToStringUni(value.Value) is { Length: > 0 } id ? id : null;
		}
		finally
		{
			Shell.PropVariantClear(ref value);
		}
	}

	/// <summary>
	/// Prefers the shell's name for the id, then the exe's trimmed file description, then its file
	/// name without extension.
	/// </summary>
	private static string Name(string? id, string path)
	{
		string? name = id is not null ? AppsFolder.Name(id) : null;
		if (name is null)
		{
			string? description = System.Diagnostics.FileVersionInfo.GetVersionInfo(path).FileDescription;
			name = description is { Length: > 0 } ? description.Trim() : null;
			name ??= Path.GetFileNameWithoutExtension(path);
		}

		return name;
	}
}
