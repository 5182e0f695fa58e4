/*
 * Connects the app to WinSparkle. Start sets the feed, signing key, app details, native callbacks
 * and a daily automatic check, then initializes the library, returning null if the key is refused
 * or the DLL is missing. The native callbacks are static, so they reach the shutdown handler and
 * the instance through static fields that Start fills. Found, up-to-date, failed and cancelled
 * checks become an UpdateStatus that flows through checkEnded to the instance's CheckEnded event.
 * Dispose calls the native cleanup at most once.
 */
#pragma warning disable SYSLIB1054

using System.Runtime.InteropServices;
using ObdaRix.Application;

namespace ObdaRix.Infrastructure.Updates;

public sealed class WinSparkleUpdater : IUpdater, IDisposable
{
    /// <summary>
    /// Seconds in a day: 24 × 60 × 60 = 86,400.
    /// </summary>
    private const int DailyInterval = 86_400;
    /// <summary>
    /// These fields are static because UnmanagedCallersOnly callbacks cannot capture an instance;
    /// each successful Start overwrites them.
    /// </summary>
    private static Action? shutdownRequest;
    private static Action<UpdateStatus, string?>? checkEnded;
    private static AppcastVersionReader? versionReader;

    /// <summary>
    /// Set only after init succeeds, so Dispose calls cleanup only for a started library and never
    /// twice.
    /// </summary>
    private bool isStarted;

    public event Action<UpdateStatus, string?>? CheckEnded;

    /// <summary>
    /// Hands WinSparkle the feed, its signing key and the callbacks, then starts its daily check.
    /// Null when the key is refused or WinSparkle.dll is missing: no update is ever taken unchecked.
    /// </summary>
    public static unsafe WinSparkleUpdater? Start(UpdaterConfiguration configuration, Action shutdownRequested, ILog log)
    {
        // The first native call is the one that loads the DLL, so the whole configuration block
        // sits inside the try.
        try
        {
            WinSparkleNative.win_sparkle_set_appcast_url(configuration.AppcastUrl);
            // Returning here, before init, means WinSparkle is never started without a signing
            // key.
            if (WinSparkleNative.win_sparkle_set_eddsa_public_key(configuration.EdDsaPublicKey) == 0)
            {
                log.Write(LogLevel.Error, "updates", "WinSparkle refused the update signing key; updates are off");
                return null;
            }

            WinSparkleNative.win_sparkle_set_app_details("ObdaRix", "ObdaRix", configuration.AppVersion);
            // Taking the address of an UnmanagedCallersOnly static method yields the Cdecl
            // function pointer the native setter expects.
            WinSparkleNative.win_sparkle_set_shutdown_request_callback(&OnShutdownRequest);
            WinSparkleNative.win_sparkle_set_did_find_update_callback(&OnFound);
            WinSparkleNative.win_sparkle_set_did_not_find_update_callback(&OnUpToDate);
            WinSparkleNative.win_sparkle_set_error_callback(&OnFailed);
            WinSparkleNative.win_sparkle_set_update_cancelled_callback(&OnCancelled);
            WinSparkleNative.win_sparkle_set_automatic_check_for_updates(1);
            WinSparkleNative.win_sparkle_set_update_check_interval(DailyInterval);
        }
        catch (DllNotFoundException)
        {
            log.Write(LogLevel.Error, "updates", "WinSparkle.dll is missing; updates are off");
            return null;
        }

        // The static fields are filled only after configuration succeeds and before init, so any
        // callback fired after init finds them set.
        var updater = new WinSparkleUpdater();
        shutdownRequest = shutdownRequested;
        checkEnded = updater.OnCheckEnded;
        // Used only by OnFound to report the version of a found update.
        versionReader = new AppcastVersionReader(configuration.AppcastUrl, new HttpClient());
        WinSparkleNative.win_sparkle_init();
        updater.isStarted = true;
        return updater;
    }

    public void CheckNow()
    {
        // Starts a check at once with WinSparkle's own UI, apart from the daily schedule.
        WinSparkleNative.win_sparkle_check_update_with_ui();
    }

    public void InstallNow()
    {
        // Like CheckNow, but the native call also goes on to install a found update.
        WinSparkleNative.win_sparkle_check_update_with_ui_and_install();
    }

    public void Dispose()
    {
        if (!isStarted)
        {
            return;
        }

        // Cleared before cleanup, so a repeated Dispose returns at the guard above.
        isStarted = false;
        WinSparkleNative.win_sparkle_cleanup();
    }

    [UnmanagedCallersOnly(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    private static void OnShutdownRequest()
    {
        shutdownRequest?.Invoke();
    }

    [UnmanagedCallersOnly(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    private static void OnFound()
    {
        // Only a found update reports a version; the other outcomes pass null.
        checkEnded?.Invoke(UpdateStatus.Found, versionReader?.Read());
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
        // A check the person cancelled ends with nothing found; the status keeps a found update.
        checkEnded?.Invoke(UpdateStatus.Failed, null);
    }

    /// <summary>
    /// Bridges the static callback path to this instance's event; the event is read when it is
    /// invoked, so handlers added after Start still receive results.
    /// </summary>
    private void OnCheckEnded(UpdateStatus status, string? version)
    {
        CheckEnded?.Invoke(status, version);
    }
}
