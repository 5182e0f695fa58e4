using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Host;
using ObdaRix.Tests.Infrastructure;

namespace ObdaRix.Tests.Host;

/// <summary>The console record the Host keeps between runs.</summary>
public sealed class ConsoleRecordStoreTests
{
    private const string Owner = "S-1-5-21-1000-2000-3000-1001";

    /// <summary>
    /// Shared with the wire format tests as a record that passes every check.
    /// </summary>
    internal static ConsoleRecord Record(string owner = Owner)
    {
        var display = new InstallationId(Guid.NewGuid());
        var measurement = new LinkMeasurement(LinkKind.Thunderbolt, BitRate.MegabitsPerSecond(900), BitRate.MegabitsPerSecond(1200),
            new DelaySummary(TimeSpan.FromMilliseconds(2), TimeSpan.FromMilliseconds(5), TimeSpan.FromMilliseconds(9)),
            1, false, TimeSpan.FromSeconds(8), DateTimeOffset.UnixEpoch, BitRate.MegabitsPerSecond(20_000));
        return new ConsoleRecord(owner, new InstallationId(Guid.NewGuid()),
            [new ConsoleDisplay(display, "Studio iPad", "tablet", [measurement],
                new Dictionary<LinkKind, QualityLevel> { [LinkKind.Thunderbolt] = QualityLevel.Highest }, 3,
                Convert.ToBase64String(new byte[ConsoleRecord.PinLength]), true, false, KeyboardMouse: false)],
            display, new SignedEntitlement("header.claims.signature"), ShowsSignInScreen: false);
    }

    [Fact]
    public void A_saved_record_reads_back_as_it_was_written()
    {
        using var folder = new TempFolder();
        var written = Record();

        Assert.True(new ConsoleRecordStore(folder.File("Console/record.json"), new TestLog()).Save(written));
        var read = new ConsoleRecordStore(folder.File("Console/record.json"), new TestLog()).Load();

        Assert.NotNull(read);
        Assert.Equal((written.OwnerSid, written.OwnerComputer, written.PrimaryDisplay, written.Entitlement, written.ShowsSignInScreen),
            (read.OwnerSid, read.OwnerComputer, read.PrimaryDisplay, read.Entitlement, read.ShowsSignInScreen));
        var (was, now) = (written.Displays.Single(), read.Displays.Single());
        // Measurements and Qualities are collections, which record equality compares by reference,
        // so they are compared apart from the other fields.
        Assert.Equal(was with { Measurements = now.Measurements, Qualities = now.Qualities }, now);
        Assert.Equal(was.Measurements, now.Measurements);
        Assert.Equal(was.Qualities, now.Qualities);
        Assert.Null(read.Problem);
    }

    [Fact]
    public void A_record_that_fails_its_check_is_not_written()
    {
        using var folder = new TempFolder();
        var log = new TestLog();

        // The failed check stops the save before anything is written, and the log names the
        // reason.
        Assert.False(new ConsoleRecordStore(folder.File("record.json"), log).Save(Record(owner: "not a SID")));

        Assert.False(File.Exists(folder.File("record.json")));
        Assert.Contains(log.Lines, line => line.Contains("not a user SID"));
    }

    [Theory]
    [InlineData("{\"OwnerSid\":\"nobody\"}")]
    [InlineData("not JSON")]
    [InlineData("null")]
    public void A_stored_record_that_does_not_read_or_fails_its_check_is_refused(string stored)
    {
        using var folder = new TempFolder();
        File.WriteAllText(folder.File("record.json"), stored);

        Assert.Null(new ConsoleRecordStore(folder.File("record.json"), new TestLog()).Load());
    }

    [Fact]
    public void A_stored_record_with_a_bad_owner_is_refused()
    {
        using var folder = new TempFolder();
        var store = new ConsoleRecordStore(folder.File("record.json"), new TestLog());
        Assert.True(store.Save(Record()));
        // The saved file is rewritten by hand, so the owner check must run again on load and not
        // only on save.
        File.WriteAllText(folder.File("record.json"), File.ReadAllText(folder.File("record.json")).Replace(Owner, "S-1-5"));

        Assert.Null(store.Load());
    }
}
