using System.IO.Pipes;
using System.Text;
using System.Text.Json;
using System.Threading.Channels;
using ObdaRix.Application;

namespace ObdaRix.Infrastructure.Platform;

/// <summary>
/// The app's end of the Host's named pipe (\\.\pipe\ObdaRix.Host): lines of <see cref="ConsoleWireFormat"/>,
/// opened with the app's attach. The link waits for the Host while it does not run, and attaches again
/// whenever the pipe breaks.
/// </summary>
public sealed class ConsoleHostLink(ILog log) : IConsoleHost
{
    private const string Category = "console";

    /// <summary>How long one attempt waits for the Host's pipe to take the link.</summary>
    private static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(1);

    /// <summary>How long the link waits before trying again when the Host could not be reached or left.</summary>
    private static readonly TimeSpan RetryPause = TimeSpan.FromSeconds(2);

    private static readonly UTF8Encoding Utf8 = new(encoderShouldEmitUTF8Identifier: false);

    /// <summary>What goes to the Host now connected; null while none is.</summary>
    private Channel<Outgoing>? outgoing;

    public IDisposable Attach(IConsoleHostListener listener)
    {
        var stopping = new CancellationTokenSource();
        _ = FollowAsync(listener, stopping.Token);
        return new Following(stopping);
    }

    public void Publish(ConsolePublish publish) => Send(publish, null);

    public void Take(ConsoleTake take) => Send(take, null);

    public Task Hand(ConsoleHand hand)
    {
        var had = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        Send(hand, had);
        return had.Task;
    }

    public void ShutDown() => Send(new ConsoleShutdown(), null);

    // Queued, so a slow Host never holds the caller. With no Host there is nobody to tell: what it
    // needs, it is told again once it attaches.
    private void Send(ConsoleMessage message, TaskCompletionSource? had)
    {
        if (Volatile.Read(ref outgoing) is not { } queue || !queue.Writer.TryWrite(new(message, had)))
            had?.TrySetResult();
    }

    private async Task FollowAsync(IConsoleHostListener listener, CancellationToken stopping)
    {
        while (!stopping.IsCancellationRequested)
        {
            await using (var pipe = new NamedPipeClientStream(".", ConsoleWireFormat.PipeName, PipeDirection.InOut, PipeOptions.Asynchronous))
            {
                var connected = false;
                try
                {
                    await pipe.ConnectAsync(ConnectTimeout, stopping).ConfigureAwait(false);
                    connected = true;
                }
                catch (OperationCanceledException)
                {
                    return;
                }
                catch (TimeoutException)
                {
                    // The Host does not run.
                }
                catch (Exception failure) when (failure is IOException or UnauthorizedAccessException)
                {
                    log.Write(LogLevel.Warning, Category, $"The Host's pipe could not be reached ({failure.GetType().Name}: {failure.Message})");
                }

                if (connected && await FollowConnectedAsync(pipe, listener, stopping).ConfigureAwait(false))
                {
                    log.Write(LogLevel.Info, Category, "The link to the Host broke");
                    listener.Detached();
                }
            }

            try { await Task.Delay(RetryPause, stopping).ConfigureAwait(false); }
            catch (OperationCanceledException) { return; }
        }
    }

    /// <summary>Serves one connection until it breaks (true) or the link is let go (false).</summary>
    private async Task<bool> FollowConnectedAsync(NamedPipeClientStream pipe, IConsoleHostListener listener, CancellationToken stopping)
    {
        var queue = Channel.CreateUnbounded<Outgoing>(new UnboundedChannelOptions { SingleReader = true });
        try
        {
            // The Host tells an app apart only once it has read from it: the attach goes first.
            await WriteLineAsync(pipe, new ConsoleAttach(ConsoleMessage.ProtocolVersion), stopping).ConfigureAwait(false);
        }
        catch (Exception failure) when (failure is IOException or ObjectDisposedException)
        {
            return true;
        }
        catch (OperationCanceledException)
        {
            return false;
        }

        Volatile.Write(ref outgoing, queue);
        var writing = WriteAsync(pipe, queue.Reader, stopping);
        using var reader = new StreamReader(pipe, Utf8, detectEncodingFromByteOrderMarks: false, leaveOpen: true);
        try
        {
            while (await reader.ReadLineAsync(stopping).ConfigureAwait(false) is { } line)
            {
                if (line.Length == 0)
                    continue;
                switch (ConsoleWireFormat.Read(line))
                {
                    case ConsoleAttached attached: listener.Attached(attached); break;
                    case ConsoleReleased released: listener.Released(released); break;
                    case ConsoleShowing showing: listener.Showing(showing); break;
                    default:
                        log.Write(LogLevel.Warning, Category, "The Host sent a line that is no message to an app; it is ignored");
                        break;
                }
            }
        }
        catch (Exception failure) when (failure is IOException or OperationCanceledException or ObjectDisposedException)
        {
            // The Host left, or the link is let go.
        }
        finally
        {
            Interlocked.CompareExchange(ref outgoing, null, queue);
            queue.Writer.TryComplete();
        }

        await writing.ConfigureAwait(false);
        // Whatever the Host did not get ends here: a hand waits for no Host that is gone.
        while (queue.Reader.TryRead(out var left))
            left.Had?.TrySetResult();
        return !stopping.IsCancellationRequested;
    }

    private async Task WriteAsync(NamedPipeClientStream pipe, ChannelReader<Outgoing> queue, CancellationToken stopping)
    {
        try
        {
            await foreach (var (message, had) in queue.ReadAllAsync(stopping).ConfigureAwait(false))
            {
                try
                {
                    await WriteLineAsync(pipe, message, stopping).ConfigureAwait(false);
                    // A hand is done once the Host has read it, not when it was written.
                    if (had is not null)
                        pipe.WaitForPipeDrain();
                }
                catch (Exception failure) when (failure is JsonException or NotSupportedException)
                {
                    // A message the format cannot carry is dropped; the link goes on.
                    log.Write(LogLevel.Warning, Category, $"A {message.GetType().Name} could not be sent to the Host: {failure.Message}");
                }
                finally
                {
                    had?.TrySetResult();
                }
            }
        }
        catch (Exception failure) when (failure is IOException or OperationCanceledException or ObjectDisposedException)
        {
            // The Host left; the reader ends the connection.
        }
    }

    private static async Task WriteLineAsync(Stream pipe, ConsoleMessage message, CancellationToken stopping)
    {
        await pipe.WriteAsync(Utf8.GetBytes(ConsoleWireFormat.Write(message) + "\n"), stopping).ConfigureAwait(false);
        await pipe.FlushAsync(stopping).ConfigureAwait(false);
    }

    private readonly record struct Outgoing(ConsoleMessage Message, TaskCompletionSource? Had);

    private sealed class Following(CancellationTokenSource stopping) : IDisposable
    {
        public void Dispose()
        {
            // Cancelled, not disposed: the loops still read the token as they end.
            stopping.Cancel();
        }
    }
}
