using System.Collections.Concurrent;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Text.Json;
using System.Threading.Channels;
using Microsoft.Win32.SafeHandles;
using ObdaRix.Application;

namespace ObdaRix.Host;

/// <summary>
/// The named pipe the apps of the signed-in users attach to. Each connected app is one
/// <see cref="ConsoleClient"/>, known by the session it runs in and the user it runs as, both read
/// from the pipe itself rather than from what the app says. Messages are lines of
/// <see cref="ConsoleWireFormat"/>.
/// </summary>
internal sealed partial class HostPipeServer(ILog log) : IConsoleClients
{
    private const string Category = "console";

    /// <summary>How long the loop waits before making the pipe again when it could not.</summary>
    private static readonly TimeSpan ServerRetryPause = TimeSpan.FromSeconds(1);

    private static readonly UTF8Encoding Utf8 = new(encoderShouldEmitUTF8Identifier: false);

    private readonly ConcurrentDictionary<int, Channel<ConsoleMessage>> outgoing = new();
    private int lastClient;

    public IDisposable Serve(IConsoleClientsListener listener)
    {
        var stopping = new CancellationTokenSource();
        _ = ListenAsync(listener, stopping.Token);
        return new Serving(stopping);
    }

    public void Answer(ConsoleClient client, ConsoleAttached attached) => Send(client, attached);

    public void Released(ConsoleClient client, ConsoleReleased released) => Send(client, released);

    public void Showing(ConsoleClient client, ConsoleShowing showing) => Send(client, showing);

    // Queued, so a slow app never holds the caller; a client that has left is not written to.
    private void Send(ConsoleClient client, ConsoleMessage message)
    {
        if (outgoing.TryGetValue(client.Id, out var queue))
            queue.Writer.TryWrite(message);
    }

    private async Task ListenAsync(IConsoleClientsListener listener, CancellationToken stopping)
    {
        // The first instance claims the name, so no other process can have made the pipe first.
        var options = PipeOptions.FirstPipeInstance;
        while (!stopping.IsCancellationRequested)
        {
            NamedPipeServerStream pipe;
            try
            {
                pipe = NewServer(options);
                options = PipeOptions.None;
            }
            catch (Exception failure) when (failure is IOException or UnauthorizedAccessException)
            {
                log.Write(LogLevel.Warning, Category, $"The console pipe could not listen ({failure.GetType().Name}: {failure.Message})");
                try { await Task.Delay(ServerRetryPause, stopping).ConfigureAwait(false); }
                catch (OperationCanceledException) { return; }
                continue;
            }

            try
            {
                await pipe.WaitForConnectionAsync(stopping).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                await pipe.DisposeAsync().ConfigureAwait(false);
                return;
            }
            catch (IOException failure)
            {
                log.Write(LogLevel.Warning, Category, $"An app could not attach to the console pipe: {failure.Message}");
                await pipe.DisposeAsync().ConfigureAwait(false);
                continue;
            }

            // Each app is served on its own, so the next one can attach at once.
            _ = ServeClientAsync(pipe, listener, stopping);
        }
    }

    private async Task ServeClientAsync(NamedPipeServerStream pipe, IConsoleClientsListener listener, CancellationToken stopping)
    {
        await using var connection = pipe;
        using var reader = new StreamReader(connection, Utf8, detectEncodingFromByteOrderMarks: false, leaveOpen: true);
        ConsoleClient client;
        string? line;
        try
        {
            // Windows lets the Host see who the app is only once something was read from it: the
            // app opens with its attach.
            line = await reader.ReadLineAsync(stopping).ConfigureAwait(false);
            if (line is null)
                return;
            client = new ConsoleClient(Interlocked.Increment(ref lastClient), SessionOf(connection), UserOf(connection));
        }
        catch (Exception failure) when (failure is IOException or UnauthorizedAccessException or InvalidOperationException
            or OperationCanceledException or ObjectDisposedException)
        {
            if (!stopping.IsCancellationRequested)
                log.Write(LogLevel.Warning, Category, $"An app on the console pipe could not be told apart ({failure.GetType().Name}); it is let go");
            return;
        }

        var queue = Channel.CreateUnbounded<ConsoleMessage>(new UnboundedChannelOptions { SingleReader = true });
        outgoing[client.Id] = queue;
        var writing = WriteAsync(connection, queue.Reader, stopping);
        try
        {
            do
            {
                if (line.Length == 0)
                    continue;
                switch (ConsoleWireFormat.Read(line))
                {
                    case ConsoleAttach attach: listener.Attached(client, attach); break;
                    case ConsolePublish publish: listener.Published(client, publish); break;
                    case ConsoleTake take: listener.Take(client, take); break;
                    case ConsoleHand hand: listener.Hand(client, hand); break;
                    case ConsoleShutdown: listener.ShutDown(client); break;
                    default:
                        log.Write(LogLevel.Warning, Category, $"The app of session {client.Session} sent a line that is no message to the Host; it is ignored");
                        break;
                }
            }
            while ((line = await reader.ReadLineAsync(stopping).ConfigureAwait(false)) is not null);
        }
        catch (Exception failure) when (failure is IOException or OperationCanceledException or ObjectDisposedException)
        {
            // The app left, or the Host stops.
        }
        finally
        {
            outgoing.TryRemove(client.Id, out var _);
            queue.Writer.TryComplete();
            listener.Detached(client);
        }

        await writing.ConfigureAwait(false);
    }

    private async Task WriteAsync(Stream pipe, ChannelReader<ConsoleMessage> queue, CancellationToken stopping)
    {
        try
        {
            await foreach (var message in queue.ReadAllAsync(stopping).ConfigureAwait(false))
            {
                try
                {
                    await pipe.WriteAsync(Utf8.GetBytes(ConsoleWireFormat.Write(message) + "\n"), stopping).ConfigureAwait(false);
                    await pipe.FlushAsync(stopping).ConfigureAwait(false);
                }
                catch (Exception failure) when (failure is JsonException or NotSupportedException)
                {
                    // A message the format cannot carry is dropped; the app stays attached.
                    log.Write(LogLevel.Warning, Category, $"A {message.GetType().Name} could not be sent to an app: {failure.Message}");
                }
            }
        }
        catch (Exception failure) when (failure is IOException or OperationCanceledException or ObjectDisposedException)
        {
            // The app left; its reader ends the client.
        }
    }

    /// <summary>SYSTEM owns the pipe; users signed in on this PC may read and write it, not make it.</summary>
    private static NamedPipeServerStream NewServer(PipeOptions extra)
    {
        var security = new PipeSecurity();
        security.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null),
            PipeAccessRights.FullControl, AccessControlType.Allow));
        security.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.InteractiveSid, null),
            PipeAccessRights.ReadWrite, AccessControlType.Allow));

        return NamedPipeServerStreamAcl.Create(
            ConsoleWireFormat.PipeName,
            PipeDirection.InOut,
            NamedPipeServerStream.MaxAllowedServerInstances,
            PipeTransmissionMode.Byte,
            PipeOptions.Asynchronous | extra,
            0,
            0,
            security);
    }

    private static int SessionOf(NamedPipeServerStream pipe)
        => GetNamedPipeClientSessionId(pipe.SafePipeHandle, out var session)
            ? (int)session
            : throw new IOException($"The app's session is unknown (error {Marshal.GetLastPInvokeError()})");

    // The user is read from the app's own token, by impersonating it for the moment of the read.
    private static string UserOf(NamedPipeServerStream pipe)
    {
        string? sid = null;
        pipe.RunAsClient(() =>
        {
            using var identity = WindowsIdentity.GetCurrent();
            sid = identity.User?.Value;
        });
        return sid ?? throw new InvalidOperationException("The app's token names no user");
    }

    [LibraryImport("kernel32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static partial bool GetNamedPipeClientSessionId(SafePipeHandle pipe, out uint clientSessionId);

    private sealed class Serving(CancellationTokenSource stopping) : IDisposable
    {
        public void Dispose()
        {
            // Cancelled, not disposed: the loops still read the token as they end.
            stopping.Cancel();
        }
    }
}
