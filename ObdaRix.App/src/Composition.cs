/*
 * Builds and tears down the app's services and ties them to Windows. Commands from later launches
 * reach Open, power and session events reach the sessions, and a quit runs through QuitAsync. A
 * quit sets a shared flag that makes later quits and a late session start do nothing. It then
 * disposes the features before the sessions and the lower layers, with the engine last, and Within
 * bounds each awaited step to 3 s (10 s for the cameras). HostSystem holds the Windows side:
 * opening addresses through the shell, and the per-user registry entry that starts the app at
 * sign-in.
 */
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Security;
using Microsoft.UI.Dispatching;
using Microsoft.Win32;
using ObdaRix.Application;
using ObdaRix.Infrastructure.Account;
using ObdaRix.Infrastructure.Analytics;
using ObdaRix.Infrastructure.Camera;
using ObdaRix.Infrastructure.Discovery;
using ObdaRix.Infrastructure.Driver;
using ObdaRix.Infrastructure.Engine;
using ObdaRix.Infrastructure.Files;
using ObdaRix.Infrastructure.Input;
using ObdaRix.Infrastructure.Platform;
using ObdaRix.Infrastructure.Recording;
using ObdaRix.Infrastructure.Screenshots;
using ObdaRix.Infrastructure.Updates;
using ObdaRix.Infrastructure.WindowControl;
using ObdaRix.Presentation;
using ObdaRix.Text;
using WinRT.Interop;

namespace ObdaRix.App;

internal sealed partial class Composition
{
    /// <summary>
    /// Hosts of the links that a later launch passes in; Open compares them ignoring case, so
    /// "QUIT" matches as well.
    /// </summary>
    public const string QuitHost = "quit";
    public const string UpdateHost = "update";

    private const string Website = "https://vendor-site.example/";

    private static readonly SettingKey<string> AnalyticsInstallation = new("analytics.installation", null);
    /// <summary>
    /// Default bound for each awaited quit step; the cameras get the longer bound below.
    /// </summary>
    private static readonly TimeSpan QuitStepLimit = TimeSpan.FromSeconds(3);
    private static readonly TimeSpan CamerasQuitLimit = TimeSpan.FromSeconds(10);

    private readonly AppConfiguration configuration;
    private readonly AccountConfiguration accountConfiguration;
    private readonly RotatingLog log;
    private readonly ISettingsStore settings;
    private readonly HostSystem host;
    private readonly NativeMenuTheme menuTheme;
    private readonly DiagnosticsArchive diagnostics;
    private readonly ComputerIdentity computer;
    private readonly EngineHost engine;
    private readonly DriverConnection driver;
    private readonly WindowsLinkFacts links;
    private readonly HelperPipe helper;
    private readonly SecureInputLink secureInput;
    private readonly InputPoster input;
    private readonly TextFocusWatch textFocus;
    private readonly VirtualCameras cameras;
    private readonly BackendAnalyticsRecorder analytics;
    private readonly WindowsAccountBackend backend;
    private readonly LaunchOrder launch;
    private readonly ComputerStatusBoard board;
    private readonly ComputerSound sound;
    private readonly ComputerCamera camera;
    private readonly FileSyncRoots fileRoots;
    private readonly ComputerFiles files;
    private readonly ComputerSessions sessions;
    private readonly AccountUseCases account;
    private readonly WinSparkleUpdater? updater;
    private readonly UpdateUseCases updates;
    private readonly WindowHotKeys windowKeys;
    private readonly ComputerDesktop desktop;
    private readonly WindowFeatures windows;
    private readonly WindowHotKeys workspaceKeys;
    private readonly AppLauncher apps;
    private readonly AppIcons icons;
    private readonly WorkspaceFeatures workspaces;
    private readonly SmartPower smartPower;
    private readonly CaptureHotKeys captureKeys;
    private readonly ScreenFreezer freezer;
    private readonly ScreenshotFeature screenshots;
    private readonly ScreenRecordings recordings;
    private readonly MicrophoneList microphones;
    private readonly ReviewPrompt reviewPrompt;
    private PowerNotifications? power;
    private ConsoleNotifications? consoleNotifications;
    private NetworkReturns? network;
    private DispatcherQueue? ui;
    private PresentationShell? shell;
    /// <summary>
    /// Set once by BeginQuit and read from other threads, so it is volatile; once set,
    /// StartSessions and any further quit return at once.
    /// </summary>
    private volatile bool isQuitting;
    /// <summary>
    /// Awaited first in QuitAsync (for at most 3 s) so that teardown does not run under a session
    /// start that is still going.
    /// </summary>
    private Task sessionsStarted;

    public static string ExecutablePath =>
        Path.Combine(AppContext.BaseDirectory, "ObdaRix.exe");

    private static string DisplayHardware() =>
        GpuAdapters.Describe() + DisplayTopology.Describe();


    /// <summary>
    /// Positional, so the delegates must keep the order SystemActions expects. Actions that open
    /// something run through Task.Run, off the caller's thread. The export's token only stops the
    /// run if it is cancelled before the run begins. The plain verbosity setter applies a level
    /// without saving it, unlike ChooseLogVerbosity.
    /// </summary>
    private SystemActions HostActions() => new(
        entryPoint => Task.Run(() => BuyAsync(entryPoint)),
        () => Task.Run(() => host.Open("ms-settings:display")),
        host.OpensAtStartup,
        host.SetOpensAtStartup,
        host.StartupTurnedOffInWindows,
        () => Task.Run(() => host.Open("ms-settings:startupapps")),
        () => Task.Run(() => host.Open(Website)),
        (path, cancellation) => Task.Run(() => diagnostics.Export(path), cancellation),
        () => Task.Run(() => host.Open(configuration.Logs)),
        ChooseLogVerbosity,
        verbosity => log.Verbosity = verbosity,
        updates.CheckNow,
        updates.InstallNow,
        menuTheme.Refresh,
        Quit);

    /// <summary>
    /// Saves the level first so it survives a restart, then applies it to the running log and
    /// records the change.
    /// </summary>
    private void ChooseLogVerbosity(LogVerbosity verbosity)
    {
        settings.Write(ComputerSettings.LogVerbosity, verbosity);
        log.Verbosity = verbosity;
        analytics.Record(new AnalyticsEvent.LogVerbosityChanged(verbosity));
    }

    /// <summary>
    /// The browser purchase page is only a fallback: any checkout outcome other than Unavailable
    /// returns at once. A page that fails to open throws, and the throw surfaces through the task
    /// that HostActions hands back.
    /// </summary>
    private async Task BuyAsync(PurchaseEntryPoint entryPoint)
    {
        if (await account.BuyAsync(entryPoint, CancellationToken.None).ConfigureAwait(false)
            is not CheckoutOutcome.Unavailable)
        {
            return;
        }

        if (!host.Open(configuration.PurchasePageUrl))
        {
            throw new InvalidOperationException("The pricing page did not open.");
        }

        account.PurchasePageOpened();
    }

    private void OpenAtSignInWithSignInScreen()
    {
        // Written only when not already open at sign-in, and never removed: opening at sign-in
        // is the user's setting.
        if (!sessions.ShowsSecureScreens || host.OpensAtStartup())
        {
            return;
        }

        // A refused write is already logged inside SetOpensAtStartup, so only success is logged
        // here.
        if (host.SetOpensAtStartup(true))
        {
            log.Write(LogLevel.Info, "app", "The sign-in screen is on: the app opens at sign-in");
        }
    }

    /// <summary>
    /// A missing or unparsable value is replaced by a new id saved in "N" form (32 hex digits, no
    /// hyphens). Guid.TryParse accepts that form, so later reads return the same id.
    /// </summary>
    private Guid StoredId(SettingKey<string> key)
    {
        if (Guid.TryParse(settings.Read(key), out var id))
        {
            return id;
        }

        var fresh = Guid.NewGuid();
        settings.Write(key, fresh.ToString("N"));

        return fresh;
    }

    /// <summary>
    /// A null link means a bare second launch, which just brings the window forward. Quit, update
    /// and the final fallback are checked in that order. UI work is queued on the dispatcher, and
    /// nothing is queued before ui is set.
    /// </summary>
    public void Open(Uri? link)
    {
        if (link is null)
        {
            log.Write(LogLevel.Info, "app", "Another launch found this one running");
            ui?.TryEnqueue(() => shell?.Show());

            return;
        }

        if (link.Host.Equals(QuitHost, StringComparison.OrdinalIgnoreCase))
        {
            ui?.TryEnqueue(Quit);

            return;
        }

        if (link.Host.Equals(UpdateHost, StringComparison.OrdinalIgnoreCase))
        {
            ui?.TryEnqueue(QuitForUpdate);

            return;
        }

        // Any link that the backend does not take as a sign-in return is treated as a return from
        // checkout, and the purchase is checked again.
        if (!backend.AcceptSignInCallback(link))
        {
            account.VerifyPurchaseAsync(CancellationToken.None);
        }
    }

    /// <summary>
    /// Blocks the calling thread until the sleep notices finish or 3 s pass. Within catches
    /// failures and timeouts, so GetResult does not throw here.
    /// </summary>
    private void OnSleep() =>
        Within(sessions.SystemWillSleep(), "the sleep notices").GetAwaiter().GetResult();

    /// <summary>
    /// The label only names the step in the log if it times out or fails; every kind of end waits
    /// on the same SessionEnding task.
    /// </summary>
    private void OnSessionEnding(SessionEnd end) =>
        Within(
            sessions.SessionEnding(end),
            end switch
            {
                SessionEnd.SignOut => "the hand-over to the Host",
                SessionEnd.Shutdown => "the shutdown notices",
                SessionEnd.Restart => "the restart notices",
                _ => "the goodbyes",
            }).GetAwaiter().GetResult();

    private void OnWake()
    {
        sessions.SystemDidWake();
        smartPower.DidWake();
        account.RefreshIfStale();
    }

    private void StartSessions()
    {
        if (isQuitting)
        {
            return;
        }

        sessions.Start();
        sessions.CheckHost();
        log.Write(
            LogLevel.Info,
            "app",
            $"Sessions started {SinceLaunch()} ms after launch");
    }

    /// <summary>
    /// Uses local time on both sides, so the difference is the milliseconds since the process
    /// began.
    /// </summary>
    private static long SinceLaunch() =>
        (long)(DateTime.Now - Process.GetCurrentProcess().StartTime).TotalMilliseconds;

    private void Quit() => BeginQuit(forUpdate: false);

    /// <summary>A quit that makes way for an update.</summary>
    private void QuitForUpdate() => BeginQuit(forUpdate: true);

    /// <summary>
    /// The flag is set before QuitAsync starts, so a second quit request that arrives during
    /// teardown returns here.
    /// </summary>
    private void BeginQuit(bool forUpdate)
    {
        if (isQuitting)
        {
            return;
        }

        isQuitting = true;
        log.Write(LogLevel.Info, "app", forUpdate ? "Quitting for an update" : "Quitting");
        QuitAsync(forUpdate);
    }

    /// <summary>
    /// Each hot-key set is disposed right after the feature that uses it. The sessions say goodbye
    /// only after every feature on top of them is gone. The finally block ends the app even when an
    /// unbounded Dispose throws.
    /// </summary>
    private async Task QuitAsync(bool forUpdate)
    {
        try
        {
            await Within(sessionsStarted, "the encoder query");
            power?.Dispose();
            smartPower.Dispose();
            consoleNotifications?.Dispose();
            network?.Dispose();

            if (shell is not null)
            {
                // The last moments of the screen recording, rendered before its file is closed.
                await Within(shell.FinishRecordingAsync(), "the screen recording");
            }

            shell?.Dispose();
            await Within(windows.DisposeAsync().AsTask(), "the window shortcuts");
            windowKeys.Dispose();
            await Within(workspaces.DisposeAsync().AsTask(), "the workspaces");
            workspaceKeys.Dispose();
            await Within(desktop.DisposeAsync().AsTask(), "the control of a display");
            await Within(screenshots.DisposeAsync().AsTask(), "the capture shortcuts");
            captureKeys.Dispose();
            freezer.Dispose();
            microphones.Dispose();
            recordings.Clear();
            await Within(sessions.Quit(forUpdate), "the sessions' goodbyes");
            sessions.Dispose();
            await Within(sound.DisposeAsync().AsTask(), "the sound");
            await Within(files.DisposeAsync().AsTask(), "the files");
            fileRoots.Dispose();
            // The result is false only on a timeout. Past 10 s the cameras are left for the
            // process exit to clear.
            var camerasLeft = await Within(camera.DisposeAsync().AsTask(), "the cameras", CamerasQuitLimit);
            await Within(account.DisposeAsync().AsTask(), "the picture time");
            updater?.Dispose();
            textFocus.Dispose();
            input.Dispose();
            secureInput.Dispose();
            helper.Dispose();
            links.Dispose();

            // The virtual cameras go away with the process if the step above timed out; disposing
            // them there would pull the engine out from under its caller.
            if (camerasLeft)
            {
                cameras.Dispose();
            }
            backend.Dispose();
            analytics.Dispose();
            driver.Dispose();
            engine.Dispose();
        }
        finally
        {
            Microsoft.UI.Xaml.Application.Current.Exit();
        }
    }

    /// <summary>
    /// Waits for one step of the quit, but only so long. The sessions' own goodbye can take as long
    /// as a driver answers; waiting on it without limit let a driver that stopped answering keep all
    /// the rest of the app's work from going down with it, while the flag kept every later quit out.
    /// </summary>
    private async Task<bool> Within(Task step, string what, TimeSpan? limit = null)
    {
        // For example, with no limit the wait is 3 s, and a step that is still running then is
        // logged as "Went on without ... after 3 s".
        TimeSpan waited = limit ?? QuitStepLimit;

        try
        {
            // WaitAsync stops only the wait; the step itself keeps running after a timeout.
            await step.WaitAsync(waited);

            return true;
        }
        catch (TimeoutException)
        {
            log.Write(LogLevel.Warning, "app", $"Went on without {what} after {waited.TotalSeconds:0} s");

            return false;
        }
        catch (Exception failure)
        {
            log.Write(LogLevel.Error, "app", $"Went on after {what} failed: {failure.Message}");

            return true;
        }
    }
}

/// <summary>
/// Reads and writes the current user's Run entry and opens addresses or settings pages through the
/// Windows shell.
/// </summary>
internal sealed class HostSystem(ILog log) : IAddressOpener
{
    private const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";

    /// <summary>
    /// How Task Manager's Startup tab and Settings -> Apps -> Startup say whether an entry runs at
    /// sign-in.
    /// </summary>
    private const string StartupApprovedKey =
        @"Software\Microsoft\Windows\CurrentVersion\Explorer\StartupApproved\Run";

    /// <summary>
    /// Name of the value under both keys; StartupApproved keys its bytes by the same name.
    /// </summary>
    private const string RunValue = "ObdaRix";
    private static readonly string Executable = Path.Combine(AppContext.BaseDirectory, "ObdaRix.exe");

    /// <summary>
    /// The argument that marks a start at sign-in.
    /// </summary>
    public const string SignInStartSwitch = "--sign-in";

    public bool Open(string address)
    {
        try
        {
            // The shell picks the handler for the address. Only the handle of any process it
            // starts is disposed here; the process keeps running.
            using var process = Process.Start(new ProcessStartInfo(address) { UseShellExecute = true });

            return true;
        }
        catch (Exception failure) when (failure is Win32Exception or InvalidOperationException)
        {
            log.Write(LogLevel.Error, "host", $"Windows could not open {address} ({failure.GetType().Name})");

            return false;
        }
    }

    public bool OpensAtStartup()
    {
        using var key = Registry.CurrentUser.OpenSubKey(RunKey);

        // Counts as on only when the command contains this executable's path, ignoring case. An
        // entry that points at a copy in another folder reads as off.
        return key?.GetValue(RunValue) is string command
            && command.Contains(Executable, StringComparison.OrdinalIgnoreCase);
    }

    public bool StartupTurnedOffInWindows()
    {
        try
        {
            using var key = Registry.CurrentUser.OpenSubKey(StartupApprovedKey);
            var state = key?.GetValue(RunValue) as byte[];

            // Only the low bit of the first byte is read. A first byte of 3 reads as turned off, 2
            // reads as on, and a missing or empty value reads as on.
            return state is [var first, ..] && (first & 1) == 1;
        }
        catch (Exception failure) when (failure is UnauthorizedAccessException or IOException or SecurityException)
        {
            return false;
        }
    }

    public bool SetOpensAtStartup(bool on)
    {
        try
        {
            using var key = Registry.CurrentUser.CreateSubKey(RunKey);
            if (on)
            {
                // The path is quoted so that spaces in the install folder survive, and the switch
                // lets the start tell a sign-in launch from a user launch.
                key.SetValue(RunValue, $"\"{Executable}\" {SignInStartSwitch}");
            }
            else
            {
                // Deleting a value that is absent is not an error here, so turning off twice still
                // returns true.
                key.DeleteValue(RunValue, throwOnMissingValue: false);
            }

            return true;
        }
        catch (Exception failure) when (failure is UnauthorizedAccessException or IOException or SecurityException)
        {
            // Policy or a locked registry: the window keeps the answer it had.
            log.Write(
                LogLevel.Error,
                "host",
                $"Windows refused to turn opening at sign-in {(on ? "on" : "off")} ({failure.GetType().Name})");

            return false;
        }
    }
}
