using System.IO.Compression;
using ObdaRix.App;
using ObdaRix.Application;
using ObdaRix.Infrastructure.Platform;
using ObdaRix.Tests.Infrastructure;

namespace ObdaRix.Tests.App;

public sealed class AppTests
{
    [Fact]
    public void TheShippedSettingsNameTheVendorSiteAndNoGoogleClient()
    {
        // appsettings.json comes to this folder from the app's output, as it lies beside ObdaRix.exe.
        var configuration = AppConfiguration.Load();

        Assert.Null(configuration.Google);
        Assert.StartsWith("https://vendor-site.example/", configuration.AppcastUrl);
        Assert.StartsWith("https://vendor-site.example/", configuration.PurchasePageUrl);
        Assert.Equal(
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ObdaRix", "Logs"),
            configuration.Logs);
    }

    [Fact]
    public void TheDiagnosticsArchiveHoldsTheLogBeingWrittenTheSettingsAndTheHardware()
    {
        // The log folder path is built with the same helper that builds file paths.
        using var folder = new TempFolder();
        var logs = folder.File("Logs");
        // The log stays open for writing, as the app's own log does while the archive is made.
        using var log = new RotatingLog(logs, 4096, 2, TimeProvider.System, "obdarix.log");
        log.Write(LogLevel.Info, "app", "Quitting");
        File.WriteAllText(folder.File("settings.json"), "{}");

        new DiagnosticsArchive(logs, folder.File("settings.json"), () => "GPU: test").Export(folder.File("out.zip"));

        using var archive = ZipFile.OpenRead(folder.File("out.zip"));
        // Entries are sorted ordinally so the check does not depend on the order in which the
        // archive wrote them.
        Assert.Equal(["Logs/obdarix.log", "hardware.txt", "settings.json"], archive.Entries.Select(entry => entry.FullName).Order(StringComparer.Ordinal));
        using var text = new StreamReader(archive.GetEntry("Logs/obdarix.log")!.Open());
        Assert.Contains("[app] Quitting", text.ReadToEnd());
    }

    [Fact]
    public async Task TheLaunchRunsItsStepsInOrderPastOneThatFails()
    {
        var log = new TestLog();
        var ran = new List<string>();

        // The failing middle step throws synchronously. Run must catch it, log it and still run
        // the next step.
        await new LaunchOrder(log).Run(
            ("the first", () => ran.Add("first")),
            ("the pick", () => throw new InvalidOperationException("no card")),
            ("the sessions", () => ran.Add("sessions")));

        Assert.Equal(["first", "sessions"], ran);
        // The failure is logged with the step's own label, so the label must read naturally after
        // "At launch,".
        Assert.Contains(log.Lines, line => line.StartsWith("Error app At launch, the pick failed"));
    }
}
