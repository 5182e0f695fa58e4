namespace ObdaRix.Domain;

using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Matches the windows of a saved workspace to the windows open now.
///
/// A saved window is met first by a free window of the same app with the same
/// title, and otherwise by the first free window of that app. Each open window
/// fills at most one saved spot, and what one pass took stays out of the next.
///
/// Pure: no win32, no filesystem, no clock, and no randomness — the same saved
/// list and the same open windows give the same result every time.
/// </summary>
public static class WorkspaceMatch
{
    /// <summary> A window on another desktop to switch through, else null.
    /// A desktop counts only when its windows fill more saved spots than
    /// those on the current desktop and on every desktop checked before it.
    /// The window picked is that desktop's first one belonging to a saved
    /// app. </summary>
    public static OpenWindow? WindowToSwitchThrough(IReadOnlyList<SavedWindow> saved,
        IReadOnlyList<OpenWindow> open)
    {
        var here = open.Where(window => window.IsOnCurrentDesktop).ToList();
        int covered = Spots(saved, here.Where(window => window.IsOnCurrentDesktop));
        OpenWindow? pick = null;
        foreach (var desktopWindows in open.Where(window => !window.IsOnCurrentDesktop).GroupBy(window => window.Desktop))
        {
            int fits = Spots(saved, desktopWindows);
            if (fits > covered)
            {
                covered = fits;
                pick = desktopWindows.First(window => saved.Any(spot => spot.App.IsSameApp(window.App)));
            }
        }
        return pick;
    }

    /// <summary> The window per spot: each spot takes the first free window
    /// of its app whose title matches it; once every spot has had that
    /// chance, each spot still empty takes the first free window of its app,
    /// else stays null. Spots are decided in order, and a window that took
    /// one is out of the rest. </summary>
    public static OpenWindow?[] Match(IReadOnlyList<SavedWindow> saved, IReadOnlyList<OpenWindow> open)
    {
        // Only windows on the current desktop can fill a spot. The list is consumed by Take, so
        // each window fills at most one spot.
        var free = open.Where(window => window.IsOnCurrentDesktop).ToList();
        var tiles = new OpenWindow?[saved.Count];
        // The title pass runs over every spot before any app-only pass. Otherwise an earlier spot
        // could take, by app alone, a window whose title matches a later spot.
        for (int i = 0; i < saved.Count; i++)
        {
            var spot = saved[i];
            tiles[i] = Take(free, window => spot.App.IsSameApp(window.App)
                && string.Equals(window.Title, spot.Title, System.StringComparison.Ordinal));
        }
        for (int i = 0; i < saved.Count; i++)
        {
            var spot = saved[i];
            // ??= keeps the spots the title pass already filled. Spots left empty try an app-only
            // match in saved order, and stay null when no free window of that app remains.
            tiles[i] ??= Take(free, window => spot.App.IsSameApp(window.App));
        }
        return tiles;
    }

    /// <summary> The apps a restore starts: each saved app once, in saved
    /// order, minus File Explorer and minus any app that already has a window
    /// on a desktop. </summary>
    public static IReadOnlyList<SavedApp> AppsToStart(IReadOnlyList<SavedWindow> saved,
        IReadOnlyList<OpenWindow> open)
    {
        var apps = new List<SavedApp>();
        // Distinct drops repeats by SavedApp equality, keeping the first occurrence, so the saved
        // order holds.
        apps.AddRange(saved.Select(window => window.App).Distinct()
            .Where(app => !app.IsFileExplorer
                && !open.Any(window => window.Desktop is not null && app.IsSameApp(window.App))));
        // Returns a copy, so callers never hold the list built here.
        return [.. apps];
    }

    /// <summary> The first spot still without a window whose app is the
    /// window's, or null when there is none. </summary>
    public static int? FreeSpot(IReadOnlyList<SavedWindow> saved, IReadOnlyList<OpenWindow?> spots, OpenWindow window)
    {
        for (int i = 0; i < saved.Count; i++)
        {
            // Spots and saved are read by the same index, so spots must be at least as long as
            // saved.
            if (spots[i] is null && saved[i].App.IsSameApp(window.App))
                return i;
        }
        return null;
    }

    public static readonly TimeSpan ReadInterval = TimeSpan.FromMilliseconds(100);

    public static readonly TimeSpan DesktopSwitchWait = TimeSpan.FromSeconds(2);

    /// <summary> How long the window count must stay unchanged before a
    /// restore with empty spots counts as done. </summary>
    public static readonly TimeSpan Quiet = TimeSpan.FromSeconds(1);

    /// <summary> How long a restore with empty spots waits when the window
    /// count has not changed since the start. </summary>
    public static readonly TimeSpan GiveUp = TimeSpan.FromSeconds(30);

    /// <summary> Whether a restore is done. Done once no spot is empty;
    /// otherwise once the window count has stayed unchanged for
    /// <see cref="Quiet"/>, or, when it has not changed at all, once
    /// <see cref="GiveUp"/> has passed since the start. </summary>
    public static bool IsDone(
        int emptySpots, TimeSpan sinceStart, TimeSpan? sinceWindowCountChanged)
    {
        // With no empty spots the restore is done at once, whatever the timing.
        if (emptySpots is 0)
            return true;
        // A null sinceWindowCountChanged means the count never changed, so only the GiveUp limit
        // applies. For example, 2 empty spots with the last change 1.2 s ago is done, and with no
        // change after 29 s it is not.
        return sinceWindowCountChanged is { } quiet ? quiet >= Quiet : sinceStart >= GiveUp;
    }

    /// <summary> How many saved windows the open ones would fill: per app,
    /// the smaller of its saved and its open window counts. </summary>
    static int Spots(IReadOnlyList<SavedWindow> saved, IEnumerable<OpenWindow> windows)
    {
        // The windows are listed once, so the sequence is not enumerated again for every app
        // group.
        var open = windows.ToList();
        // Groups use SavedApp equality, but counting uses IsSameApp. Example: 3 saved windows of
        // an app with 1 open gives 1, and 1 saved with 4 open also gives 1.
        return saved.GroupBy(window => window.App).Sum(app =>
            System.Math.Min(app.Count(), open.Count(window => app.Key.IsSameApp(window.App))));
    }

    static OpenWindow? Take(List<OpenWindow> free, System.Predicate<OpenWindow> fits)
    {
        int at = free.FindIndex(fits);
        // Returns null and leaves the list unchanged when nothing fits.
        if (at < 0)
            return null;
        var window = free[at];
        // Removing the window here is what keeps it out of every later spot and pass.
        free.RemoveAt(at);
        return window;
    }
}

public enum SavedWindowState { Normal, Maximised }
