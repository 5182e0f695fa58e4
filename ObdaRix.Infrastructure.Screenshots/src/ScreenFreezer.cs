/*
 * Photographs each monitor while keeping registered windows out of the pictures. FreezeAsync reads
 * the monitors, the window list and the pointer first, then excludes the registered windows that
 * are currently drawn and grabs all monitors at once through one shared, lazily made MonitorGrab.
 * A monitor whose grab fails is logged and dropped, and the call throws only when no monitor gives
 * a picture. KeepOutOfStills and HideChrome share the handle set under one lock.
 */
using System.Runtime.InteropServices;
using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Infrastructure.Interop;
using ObdaRix.Infrastructure.Screenshots.Native;
using static System.Math;

namespace ObdaRix.Infrastructure.Screenshots;

/// <summary>Photographs every monitor, with the app's own windows kept out of the pictures.</summary>
public sealed class ScreenFreezer(ILog log) : IScreenFreezer, IDisposable
{
    // The desktop may span many monitors; each monitor is photographed on its own.
    private readonly Lazy<MonitorGrab> grab = new(() => new());
    private readonly Lock chromeLock = new();
    private readonly HashSet<nint> chrome = [];

    public IReadOnlyList<ScreenEntry> Screens() => [.. Monitors.Read().Select(monitor => monitor.Screen)];

    public async Task<FrozenDesktop> FreezeAsync()
    {
        var monitors = Monitors.Read();
        var windows = WindowList.Read();
        WindowApi.GetCursorPos(out var pointer);
        var hidden = HideChrome();

        FrozenScreen?[] screens;
        try { screens = await Task.WhenAll(monitors.Select(monitor => Still(monitor.Screen, monitor.Scale))); }
        finally { foreach (var window in hidden) ChromeWindows.Exclude(log, window, false); }
        var stills = screens.OfType<FrozenScreen>().ToList();
        // For example, three monitors with one failing give two stills; if all three fail, this
        // throws.
        if (stills.Count == 0) throw new InvalidOperationException("Windows gave no monitor's picture.");

        return new FrozenDesktop(stills, windows, new(pointer.X, pointer.Y));
    }

    public void KeepOutOfStills(nint window)
    {
        lock (chromeLock) chrome.Add(window);
    }

    public void Dispose()
    {
        if (grab.IsValueCreated) grab.Value.Dispose();
    }

    /// <summary>The freezer's own windows, pulled out of the picture only while Windows is actually drawing them: a window the system hides already makes no copy.</summary>
    private List<nint> HideChrome()
    {
        nint[] windows;
        lock (chromeLock)
        {
            // Handles that no longer name a window are pruned here on each freeze.
            chrome.RemoveWhere(window => !WindowApi.IsWindow(window));
            windows = [.. chrome];
        }
        var drawn = windows.Where(window => WindowApi.IsWindowVisible(window)
            && User32.GetWindowDisplayAffinity(window, out var affinity) && affinity == 0);
        var hidden = new List<nint>();
        foreach (var window in drawn)
            if (ChromeWindows.Exclude(log, window, true)) hidden.Add(window);

        // Flush runs only when at least one window was excluded.
        if (hidden.Count > 0) Dwm.Flush();
        return hidden;
    }

    private async Task<FrozenScreen?> Still(ScreenEntry screen, double scale)
    {
        try { return new(screen, scale, await grab!.Value.GrabAsync(screen.Monitor)); }
        catch (Exception ex) when (ex is COMException or TimeoutException or InvalidOperationException)
        {
            log.Write(LogLevel.Warning, "screenshots", $"A monitor gave no picture: {ex.Message}");
            return null;
        }
    }
}
