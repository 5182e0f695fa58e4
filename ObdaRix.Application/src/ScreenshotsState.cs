/*
 * Immutable snapshot of screenshot settings: an optional shortcut per capture action, taken
 * actions, save folder and folder list, after-capture behaviour, and pointer and loupe display.
 */
using System.Collections.Generic;
using ObdaRix.Domain;

namespace ObdaRix.Application;

public sealed record ScreenshotsState(
    bool IsOn,
    IReadOnlyDictionary<CaptureAction, CaptureShortcut?> Shortcuts,
    IReadOnlySet<CaptureAction> Taken,
    string SaveFolder,
    AfterCapture AfterCapture,
    bool ShowsPointer,
    bool ShowsLoupe,
    ScreenshotFolders Folders,
    bool HasDefaultShortcuts);
