using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Infrastructure.Platform;

namespace ObdaRix.Tests.Infrastructure;

public sealed class JsonSettingsStoreTests
{
    private static readonly SettingKey<int> Count = new("test.count", 7);

    [Fact]
    public void SettingsAndKnownDisplaysReadBackFromTheFile()
    {
        using var folder = new TempFolder();
        var path = folder.File("settings.json");
        var display = new KnownDisplay(new InstallationId(Guid.NewGuid()), "Studio tablet", true, []);

        var written = new JsonSettingsStore(path, new TestLog());
        written.Write(Count, 42);
        new JsonKnownDisplays(written).Save(display);

        // A second store on the same path shows the values reached the file, not only memory.
        var read = new JsonSettingsStore(path, new TestLog());
        Assert.Equal(42, read.Read(Count));
        var known = Assert.Single(new JsonKnownDisplays(read).Load());
        Assert.Equal((display.Id, display.Name, display.OptedOutOfAutomaticConnection), (known.Id, known.Name, known.OptedOutOfAutomaticConnection));
    }

    [Fact]
    public void AnUnreadableFileIsSetAsideAndDefaultsApply()
    {
        using var folder = new TempFolder();
        var path = folder.File("settings.json");
        File.WriteAllText(path, "{ not json");
        var log = new TestLog();

        var store = new JsonSettingsStore(path, log);

        Assert.Equal(7, store.Read(Count));
        // The unreadable content is kept word for word beside the file, under the ".unreadable"
        // suffix.
        Assert.Equal("{ not json", File.ReadAllText(path + ".unreadable"));
        Assert.Contains(log.Lines, line => line.Contains("set aside"));
        // After the bad file is set aside, writing makes a fresh file that reads back.
        store.Write(Count, 3);
        Assert.Equal(3, new JsonSettingsStore(path, log).Read(Count));
    }
}
