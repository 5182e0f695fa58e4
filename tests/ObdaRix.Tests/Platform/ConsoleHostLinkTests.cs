using System.IO.Pipes;
using System.Threading.Channels;
using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Host;
using ObdaRix.Infrastructure.Platform;
using ObdaRix.Tests.Host;
using ObdaRix.Tests.Infrastructure;

namespace ObdaRix.Tests.Platform;

/// <summary>The app's link to the Host's pipe, against a pipe that speaks the Host's lines.</summary>
public sealed class ConsoleHostLinkTests
{
    /// <summary>
    /// Every await below is bounded by this, so a link that never connects or never answers fails
    /// the test instead of hanging it.
    /// </summary>
    private static readonly TimeSpan Patience = TimeSpan.FromSeconds(10);

    [Fact]
    public async Task The_link_attaches_hears_the_Host_tells_it_and_notices_when_it_leaves()
    {
        var display = new InstallationId(Guid.NewGuid());
        var heard = new Listener();
        var link = new ConsoleHostLink(new TestLog());
        // The test plays the Host by opening the server end under the shared pipe name, with room
        // for one client, before the link is attached.
        var host = new NamedPipeServerStream(ConsoleWireFormat.PipeName, PipeDirection.InOut, 1,
            PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        using var attached = link.Attach(heard);

        await host.WaitForConnectionAsync().WaitAsync(Patience);
        var reader = new StreamReader(host);
        // The wire is one message per line ending in "\n". AutoFlush sends each line as soon as it
        // is written rather than leaving it buffered.
        var writer = new StreamWriter(host) { AutoFlush = true, NewLine = "\n" };
        // The first line the link sends is its attach with the protocol version, checked below.
        var first = ConsoleWireFormat.Read((await reader.ReadLineAsync().WaitAsync(Patience))!);
        await writer.WriteLineAsync(ConsoleWireFormat.Write(new ConsoleReleased(display)));
        link.Take(new ConsoleTake(display, GivesBack: true));
        var taken = ConsoleWireFormat.Read((await reader.ReadLineAsync().WaitAsync(Patience))!);
        var released = await heard.Next();
        // Closing the server end is the Host leaving, so the listener should next hear "detached".
        await host.DisposeAsync();

        Assert.Equal(new ConsoleAttach(ConsoleMessage.ProtocolVersion), first);
        Assert.Equal(new ConsoleReleased(display), released);
        Assert.Equal(new ConsoleTake(display, GivesBack: true), taken);
        Assert.Equal("detached", await heard.Next());
    }

    [Fact]
    public async Task A_PC_display_published_while_signed_out_reaches_the_Hosts_record()
    {
        var kept = ConsoleRecordStoreTests.Record();
        // A null DeviceKind must survive the pipe and the store unchanged.
        var pc = kept.Displays.Single() with { DeviceKind = null };
        var link = new ConsoleHostLink(new TestLog());
        var host = new NamedPipeServerStream(ConsoleWireFormat.PipeName, PipeDirection.InOut, 1,
            PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        using var attached = link.Attach(new Listener());
        await host.WaitForConnectionAsync().WaitAsync(Patience);
        var reader = new StreamReader(host);
        // Skip the attach line so the next line read is the publish.
        await reader.ReadLineAsync().WaitAsync(Patience);

        link.Publish(new ConsolePublish(kept.OwnerComputer, [pc], pc.Id, Entitlement: null, true));
        var read = Assert.IsType<ConsolePublish>(ConsoleWireFormat.Read((await reader.ReadLineAsync().WaitAsync(Patience))!));
        await host.DisposeAsync();
        using var folder = new TempFolder();
        var store = new ConsoleRecordStore(folder.File("record.json"), new TestLog());

        Assert.True(store.Save(read.RecordOf(kept.OwnerSid)));
        var record = store.Load();
        Assert.Null(record!.Entitlement);
        Assert.Null(record.Displays.Single().DeviceKind);
    }

    [Fact]
    public void A_hand_with_no_Host_to_take_it_is_done_at_once()
    {
        var link = new ConsoleHostLink(new TestLog());

        // With no Host attached, the hand must complete at once rather than wait for a reply that
        // cannot come.
        Assert.True(link.Hand(new ConsoleHand([new InstallationId(Guid.NewGuid())])).IsCompletedSuccessfully);
    }

    private sealed class Listener : IConsoleHostListener
    {
        /// <summary>
        /// Unbounded, so TryWrite never refuses a callback and events queue in the order they were
        /// heard.
        /// </summary>
        private readonly Channel<object> events = Channel.CreateUnbounded<object>();

        public async Task<object> Next() => await events.Reader.ReadAsync().AsTask().WaitAsync(Patience);

        public void Attached(ConsoleAttached attached) => events.Writer.TryWrite(attached);
        public void Released(ConsoleReleased released) => events.Writer.TryWrite(released);
        public void Showing(ConsoleShowing showing) => events.Writer.TryWrite(showing);
        /// <summary>
        /// Detached carries no message, so a string marker stands in the queue.
        /// </summary>
        public void Detached() => events.Writer.TryWrite("detached");
    }
}
