using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Infrastructure.Interop;
using ObdaRix.Infrastructure.WindowControl.Native;

namespace ObdaRix.Infrastructure.WindowControl;

/// <summary>
/// Launches a saved app: a packaged app through the shell's own activation,
/// another app the shell knows through its apps folder, and anything else
/// by the path of its executable.
/// </summary>
public sealed class AppLauncher : IAppLauncher
{
	private const uint AO_NOERRORUI = 0x2;

	private static readonly Lazy<IApplicationActivationManager> Activation = new(() => ComObjects.Create<IApplicationActivationManager>(in Shell.ApplicationActivationManagerClass));

	public bool IsInstalled(SavedApp app) => Find(app) is not null;

	public bool Launch(SavedApp app) => Find(app) switch
	{
		{ AppsFolderId: { } appUserModelId } when IsPackaged(appUserModelId) => Activation.Value.ActivateApplication(appUserModelId, null, AO_NOERRORUI, out _) == 0,
		{ AppsFolderId: { } appUserModelId } => Open("shell:AppsFolder\\" + appUserModelId),
		{ ExePath: { } exePath } => Open(exePath),
		_ => false,
	};

	/// <summary>
	/// A '!' in an app id is taken to mark a packaged app.
	/// </summary>
	private static bool IsPackaged(string appUserModelId) => appUserModelId.Contains('!');

	internal static Found? Find(SavedApp app)
	{
		// Apps registered with the shell's own folder: the shell locates these.
		if (app.AppUserModelId is { } saved && AppsFolder.Holds(saved))
		{
			return new Found(saved, null);
		}

		// A packaged id the shell no longer holds gives null rather than falling through to the
		// path checks.
		if (app.AppUserModelId is { } aumid && IsPackaged(aumid))
		{
			return null; // a packaged identity that is gone cannot be launched any other way
		}

		// The saved path, if it still exists; otherwise the same exe running
		// from somewhere else.
		if (File.Exists(app.ExePath))
		{
			return new Found(null, app.ExePath);
		}

		// If the saved path is gone, a running process with the same exe name supplies its current
		// path.
		if (RunningExe(app.ExeFileName) is { } running)
		{
			return new Found(null, running);
		}

		// The shell's folder once more, now matching by the exe's file name.
		return AppsFolder.IdOfExe(app.ExeFileName) is { } named ? new Found(named, null) : null;
	}

	private static string? RunningExe(string exeFileName)
	{
		Process[] processes = Process.GetProcessesByName(Path.GetFileNameWithoutExtension(exeFileName));
		try
		{
			// Process names come without the extension, so the full image path is checked again
			// against the exe file name; this keeps the first match, and unreadable paths give
			// null and do not match.
			return processes.Select(process => AppIdentities.ImagePath((uint)process.Id)).FirstOrDefault(path => string.Equals(Path.GetFileName(path), exeFileName, StringComparison.OrdinalIgnoreCase));
		}
		finally
		{
			// Every process object returned is disposed, not just the one that matched.
			foreach (Process process in processes)
			{
				process.Dispose();
			}
		}
	}

	private static bool Open(string target)
	{
		try
		{
			// A fully qualified exe starts in its own folder. Shell targets such as apps folder
			// paths get no working directory.
			var startInfo = new ProcessStartInfo(target) { UseShellExecute = true, WorkingDirectory = Path.IsPathFullyQualified(target) ? Path.GetDirectoryName(target) : null };
			using Process? _ = Process.Start(startInfo);
			return true;
		}
		catch (Win32Exception)
		{
			// Only a Win32Exception from Process.Start is caught; other exceptions propagate.
			return false; // a target that will not start is one that cannot be launched
		}
	}

	/// <param name="AppsFolderId">An application the shell locates itself, by its own identity.</param>
	/// <param name="ExePath">A file to start, for anything the shell does not know of.</param>
	internal sealed record Found(string? AppsFolderId, string? ExePath);
}

/// <summary>
/// The apps the shell itself knows: whether it holds one, what it calls it,
/// and which one a given exe is.
/// </summary>
internal static class AppsFolder
{
	public const string Prefix = "shell:AppsFolder\\";

	private const uint SIGDN_NORMALDISPLAY = 0x00000000;
	private const uint SIGDN_PARENTRELATIVEPARSING = 0x80018001;

	public static bool Holds(string id)
	{
		using var item = Item(Prefix + id);
		return item.Value is not null;
	}

	public static string? Name(string id)
	{
		using var item = Item(Prefix + id);
		return item.Value is { } found ? Text(found, SIGDN_NORMALDISPLAY) : null;
	}

	/// <summary>
	/// The id of the first app in the shell's folder whose parsing name ends
	/// in the given exe file name.
	/// </summary>
	public static string? IdOfExe(string exeFileName)
	{
		// The trailing backslash is trimmed so the folder itself is parsed rather than one item
		// inside it.
		using var folderItem = Item(Prefix.TrimEnd('\\'));
		if (folderItem.Value is not { } folder ||
			folder.BindToHandler(0, Shell.EnumItemsHandler, typeof(IEnumShellItems).GUID, out nint enumerator) != 0)
		{
			return null;
		}

		using var apps = ComObjects.Take<IEnumShellItems>(enumerator);
		// Enumeration stops at the first failure or when no item is fetched.
		while (apps.Value?.Next(1, out nint item, out uint fetched) == 0 && fetched == 1)
		{
			using var entry = ComObjects.Take<IShellItem>(item);
			// The parsing name is matched by its last path part, so an id that is a full exe path
			// matches its file name.
			if (entry.Value is { } found && Text(found, SIGDN_PARENTRELATIVEPARSING) is { } id && string.Equals(Path.GetFileName(id), exeFileName, StringComparison.OrdinalIgnoreCase))
			{
				return id;
			}
		}

		return null;
	}

	private static Owned<IShellItem> Item(string path) => Item<IShellItem>(path);

	public static Owned<T> Item<T>(string path) where T : class
	{
		Guid iid = typeof(T).GUID;
		// A failed parse gives a default Owned whose Value is null, which callers test for.
		return Shell.SHCreateItemFromParsingName(path, 0, in iid, out nint created) == 0 ? ComObjects.Take<T>(created) : default;
	}

	private static string? Text(IShellItem item, uint form)
	{
		if (item.GetDisplayName(form, out nint name) != 0)
		{
			return null;
		}

		try
		{
			return Marshal.PtrToStringUni(name);
		}
		finally
		{
			// The display name string is allocated by the shell and freed here after copying.
			Marshal.FreeCoTaskMem(name);
		}
	}
}
