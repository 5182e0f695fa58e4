using ObdaRix.Application;
using ObdaRix.Infrastructure.Platform;

namespace ObdaRix.Tests.Infrastructure;

public sealed class RotatingLogTests
{
    [Fact]
    public void RollsAtItsSizeAndKeepsItsFileCount()
    {
        using var folder = new TempFolder();
        // Each file holds 300 bytes and three are kept, counting the current one.
        using var log = new RotatingLog(folder.Path, fileBytes: 300, keptFiles: 3, TimeProvider.System, "host.log");

        for (var line = 0; line < 40; line++)
        {
            log.Write(LogLevel.Info, "test", $"line {line:00}");
        }

        var files = Directory.GetFiles(folder.Path).Select(Path.GetFileName).Order().ToList();
        // Forty lines overflow three 300-byte files, yet only three files remain, so the oldest
        // rolled files are dropped.
        Assert.Equal(["host.1.log", "host.2.log", "host.log"], files);
        // No file may be empty or pass its 300-byte size.
        Assert.All(files, name => Assert.InRange(new FileInfo(folder.File(name!)).Length, 1, 300));
        Assert.Contains("line 39", File.ReadAllText(folder.File("host.log")));
        // The older the file, the older its lines: the newest rolled one ends where the current one begins.
        Assert.DoesNotContain("line 39", File.ReadAllText(folder.File("host.1.log")));
    }

    [Theory]
    [InlineData(LogVerbosity.Standard, false)]
    [InlineData(LogVerbosity.Detailed, true)]
    public void WritesDebugRecordsOnlyWhenDetailed(LogVerbosity verbosity, bool written)
    {
        using var folder = new TempFolder();
        using var log = new RotatingLog(folder.Path, 4096, 2, TimeProvider.System, "app.log") { Verbosity = verbosity };

        // The Debug record is written only at Detailed verbosity, while the Warning is always
        // written.
        log.Write(LogLevel.Debug, "test", "detail");
        log.Write(LogLevel.Warning, "test", "warning");

        var text = File.ReadAllText(folder.File("app.log"));
        Assert.Contains("[test] warning", text);
        Assert.Equal(written, text.Contains("detail"));
    }
}
