using System.Collections.Generic;
using ComputerFiles = ObdaRix.Application.ComputerFiles;
using DisplayFilesRow = ObdaRix.Application.DisplayFilesRow;
using InstallationId = ObdaRix.Domain.InstallationId;

namespace ObdaRix.Presentation;

// What the menu's "on your Computer" surface can ask and change -- the files the
// display is holding on this computer -- grouped in one place, for the same reason
// WorkspacesActions gathers the workspaces surface's calls: one value handed
// over at the call site, each member still a lambda rather than a named interface
// or the application's ComputerFiles.
public sealed record FilesActions(
    Func<bool> IsOn,
    Action<bool> SetOn,
    Func<IReadOnlyList<DisplayFilesRow>> Rows,
    Func<InstallationId, Task> AskAgain,
    Func<InstallationId, Task<bool>> Reveal)
{
    // The group built over the application's ComputerFiles.
    public static FilesActions Of(ComputerFiles files) => new(
        IsOn: () => files.IsOn,
        SetOn: files.SetShowsDisplayFiles,
        Rows: () => files.Current,
        AskAgain: files.AskAgain,
        Reveal: files.Reveal);
}
