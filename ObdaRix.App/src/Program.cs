using System.Runtime.InteropServices;
using Microsoft.UI.Dispatching;
using ObdaRix.Application;
using ObdaRix.Infrastructure.Account;
using ObdaRix.Infrastructure.Files;
using ObdaRix.Infrastructure.Platform;
using ObdaRix.Presentation;
using ObdaRix.Text;
using WinRT;
using WinRT.Interop;

namespace ObdaRix.App;

internal static class Program
{
    // Rotation bounds the log's disk footprint to about 20 MB on owner machines.
    private const long LogFileBytes = 4 * 1024 * 1024;
    private const int KeptLogFiles = 5;

    [STAThread]
    private static int Main(string[] args)
    {
        // Must run before any WinRT object is created.
        ComWrappersSupport.InitializeComWrappers();

        var configuration = AppConfiguration.Load();

        var log = new RotatingLog(configuration.Logs, LogFileBytes, KeptLogFiles, TimeProvider.System, name: "obdarix.log");
        // These hooks are installed before anything else can fail, so even failures during
        // start-up reach the log.
        AppDomain.CurrentDomain.UnhandledException += (_, failure) =>
            log.Write(LogLevel.Error, "app", $"Crashed: {failure.ExceptionObject}");
        TaskScheduler.UnobservedTaskException += (_, failure) =>
            log.Write(LogLevel.Error, "app", $"Unobserved task failure: {failure.Exception}");

        // Removing synced files never claims the single instance or builds the app. It only
        // removes the file roots and exits.
        if (args.Contains("--remove-files"))
        {
            using var roots = new FileSyncRoots(
                log,
                Composition.ExecutablePath,
                new JsonSettingsStore(configuration.Settings, log));
            roots.RemoveAll();

            return 0;
        }

        var server = Account(configuration);
        var scheme = server.Scheme;

        // Update and quit requests only signal the running instance and never start one. They exit
        // with 1 when no instance answered.
        var hostLink = args.Contains("--update") ? Composition.UpdateHost
            : args.Contains("--quit") ? Composition.QuitHost
            : null;
        if (hostLink is not null)
        {
            var reached = InstanceHandoff.Pass(scheme, new Uri($"{scheme}://{hostLink}"));

            return reached ? 0 : 1;
        }

        // Set before the handoff can call it: the claim listens, and a link can arrive between that
        // and the composition being built.
        Composition? composition = null;

        // A null claim means another instance already holds it.
        using var claim = InstanceHandoff.Claim(scheme, link => composition?.Open(link), log);
        if (claim is null)
        {
            // A start at sign-in may find one already running, and nothing to ask for a window.
            if (args.Contains("--console") || args.Contains(HostSystem.SignInStartSwitch))
            {
                return 0;
            }

            // The first argument that parses as an absolute URI is passed on. When there is none,
            // a null link asks the running instance to show its window.
            Uri? link = args.Select(arg => Uri.TryCreate(arg, UriKind.Absolute, out var address) ? address : null)
                .FirstOrDefault(address => address is not null);

            // Exits with 1 when the running instance could not be reached.
            return InstanceHandoff.Pass(scheme, link) ? 0 : 1;
        }

        // Built behind the handoff: nothing is constructed before knowing that no instance
        // is already running.
        composition = new Composition(configuration, server, log);

        Microsoft.UI.Xaml.Application.Start(_ =>
        {
            // Installed before the App is built, so awaits that start on the UI thread resume
            // there.
            SynchronizationContext.SetSynchronizationContext(
                new DispatcherQueueSynchronizationContext(DispatcherQueue.GetForCurrentThread()));
            new App(composition).UnhandledException += (_, failure) =>
                log.Write(LogLevel.Error, "app", $"Crashed: {failure.Exception}");
        });

        // Reached only after Application.Start returns, which happens once the app has exited.
        return 0;
    }

    private static AccountConfiguration Account(AppConfiguration configuration)
    {
        var words = new Words(new ResourceLoaderText());

        return AccountConfiguration.Production(configuration.Google, words.Account.BrowserReturn);
    }
}
