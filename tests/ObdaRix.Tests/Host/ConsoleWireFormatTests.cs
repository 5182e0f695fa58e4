using ObdaRix.Application;
using ObdaRix.Domain;

namespace ObdaRix.Tests.Host;

/// <summary>The console messages between the users' apps and the Host, as lines on the pipe.</summary>
public sealed class ConsoleWireFormatTests
{
    private static readonly InstallationId Display = new(Guid.NewGuid());

    public static TheoryData<ConsoleMessage> Messages()
    {
        var record = ConsoleRecordStoreTests.Record();
        var shown = record.Displays.ToList();
        return new TheoryData<ConsoleMessage>
        {
            // The app's side.
            new ConsoleAttach(ConsoleMessage.ProtocolVersion),
            new ConsolePublish(record.OwnerComputer, shown, record.PrimaryDisplay, record.Entitlement!, true),
            new ConsoleTake(Display, GivesBack: true),
            new ConsoleHand([Display, new InstallationId(Guid.NewGuid())]),
            new ConsoleShutdown(),
            // The Host's side.
            new ConsoleAttached(ConsoleMessage.ProtocolVersion, shown,
                new ConsoleCounters(TimeSpan.FromMinutes(3), [ConsoleFailureCause.PeerClosed]), true, record.OwnerComputer),
            new ConsoleReleased(Display),
            new ConsoleShowing([], false),
        };
    }

    [Theory]
    [MemberData(nameof(Messages))]
    public void A_message_reads_back_from_its_line_as_the_same_message(ConsoleMessage sent)
    {
        var line = ConsoleWireFormat.Write(sent);

        var read = ConsoleWireFormat.Read(line);

        // One message is one line on the pipe, so a written message may hold no newline.
        Assert.DoesNotContain('\n', line);
        Assert.NotNull(read);
        Assert.Equal(sent.GetType(), read.GetType());
        // Messages hold lists that compare by reference, so the round trip is checked by writing
        // the read message again and comparing the lines.
        Assert.Equal(line, ConsoleWireFormat.Write(read));
    }

    [Fact]
    public void A_publish_carries_the_record_the_Host_keeps()
    {
        var record = ConsoleRecordStoreTests.Record();
        var publish = new ConsolePublish(record.OwnerComputer, record.Displays, record.PrimaryDisplay, record.Entitlement!, false);

        var read = Assert.IsType<ConsolePublish>(ConsoleWireFormat.Read(ConsoleWireFormat.Write(publish)));
        // Reading back the publish must give a record that passes the Host's own check, with the
        // pinned identity and entitlement intact.
        var kept = read.RecordOf(record.OwnerSid);

        Assert.Null(kept.Problem);
        Assert.Equal(record.Displays.Single().PinnedIdentity, kept.Displays.Single().PinnedIdentity);
        Assert.Equal(record.Entitlement, kept.Entitlement);
    }

    [Theory]
    [InlineData("{\"kind\":\"reboot\"}")]
    [InlineData("{\"kind\":\"take\"}")]
    [InlineData("{\"Version\":4}")]
    [InlineData("take")]
    public void A_line_that_is_no_known_message_reads_as_none(string line)
    {
        Assert.Null(ConsoleWireFormat.Read(line));
    }
}
