#pragma warning disable SYSLIB1054

using System.Runtime.InteropServices;
using ObdaRix.Application;

namespace ObdaRix.Infrastructure.Updates;

public sealed class WinSparkleUpdater : IUpdater, IDisposable
{
    /// <summary>
    /// One day in seconds, for the automatic check interval.
    /// </summary>
    private const int DailyInterval = 86_400;
    /// <summary>
    /// Static because native callbacks carry no instance; one updater per process.
    /// </summary>
    private static Action? shutdownRequest;
    private static Action<UpdateStatus, string?>? checkEnded;
    private static AppcastVersionReader? versionReader;

    private bool isStarted;

    public event Action<UpdateStatus, string?>? CheckEnded;

    public void CheckNow()
    {
        WinSparkleNative.win_sparkle_check_update_with_ui();
    }

    public void InstallNow()
    {
        WinSparkleNative.win_sparkle_check_update_with_ui_and_install();
    }

    public void Dispose()
    {
        // Guards cleanup so it runs once and never without a prior start.
        if (!isStarted)
        {
            return;
        }

        isStarted = false;
        WinSparkleNative.win_sparkle_cleanup();
    }

    /// <summary>
    /// Called by WinSparkle to ask the app to exit so the installer can replace its files.
    /// </summary>
    [UnmanagedCallersOnly(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    private static void OnShutdownRequest()
    {
        shutdownRequest?.Invoke();
    }

    [UnmanagedCallersOnly(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    private static void OnFound()
    {
        // Version comes from the feed reader; null when no reader is set.
        checkEnded?.Invoke(UpdateStatus.UpdateAvailable, versionReader?.Read());
    }

    [UnmanagedCallersOnly(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    private static void OnUpToDate()
    {
        checkEnded?.Invoke(UpdateStatus.UpToDate, null);
    }

    [UnmanagedCallersOnly(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    private static void OnFailed()
    {
        checkEnded?.Invoke(UpdateStatus.Failed, null);
    }

    [UnmanagedCallersOnly(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    private static void OnCancelled()
    {
        checkEnded?.Invoke(UpdateStatus.Cancelled, null);
    }

    /// <summary>
    /// Forwards the static callback to this instance's event.
    /// </summary>
    private void OnCheckEnded(UpdateStatus status, string? version)
    {
        CheckEnded?.Invoke(status, version);
    }
}
