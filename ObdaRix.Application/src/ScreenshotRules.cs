using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>The folders a capture may save into.</summary>
/// <param name="Default">The settled default folder.</param>
/// <param name="Desktop">The desktop folder, used when no default is set.</param>
/// <param name="Export">The editor's chosen export folder.</param>
public sealed record ScreenshotFolders(string Default, string Desktop, string Export);

/// <summary>One display with its bounds in desktop space.</summary>
/// <param name="Name">The display's stable name.</param>
/// <param name="Bounds">The display's bounds in desktop space.</param>
public sealed record DisplayScreen(string Name, MonitorBounds Bounds);
