using System.IO.Pipes;
using System.Diagnostics;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using ObdaRix.Application;

namespace ObdaRix.Infrastructure.Platform;

/// <summary>
/// Carries a second launch's link to the launch that is already running.
/// </summary>
/// <remarks>
/// <para>
/// Exactly one launch owns the pipe. A later launch passes its link to that owner and leaves, so the user keeps the
/// one window they already have.
/// </para>
/// <para>
/// Before writing, a sender checks that the pipe is owned by its own user, so a link is never handed to a pipe that
/// someone else made.
/// </para>
/// </remarks>
public sealed class InstanceHandoff : IDisposable
{
    /// <summary>
    /// How long a sender may take to reach the owner, and how long a connected sender may take to finish its message — past
    /// it the message is abandoned rather than holding up the next launch's hand-off.
    /// </summary>
    private static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(2);

    /// <summary>
    /// How long the owner waits before making the pipe again when it could not — left without a pause, that loop would spin
    /// forever on a machine where the pipe no longer opens.
    /// </summary>
    private static readonly TimeSpan ServerRetryPause = TimeSpan.FromSeconds(1);

    /// <summary>
    /// A message, link plus terminator, must fit in this many bytes; a longer one fills the buffer
    /// before its newline and is dropped.
    /// </summary>
    private const int LongestMessage = 32_768;
    private const string LogCategory = "instance";

    private readonly string pipeName;
    private readonly string scheme;
    private readonly Action<Uri?> received;
    private readonly ILog log;
    private readonly CancellationTokenSource stopping = new();

    /// <summary>The server ServeAsync awaits — handed over by Claim, replaced before the listening pass ends.</summary>
    private NamedPipeServerStream waiting;

    private InstanceHandoff(
        string scheme,
        NamedPipeServerStream first,
        Action<Uri?> received,
        ILog log)
    {
        pipeName = PipeName(scheme);
        this.scheme = scheme;
        this.received = received;
        this.log = log;
        waiting = first;

        // Started without being awaited: the loop runs for the life of the instance and ends
        // through stopping, and its faults are logged inside it rather than surfaced here.
        ServeAsync();
    }

    /// <summary>Takes the pipe for this launch, or returns null when another launch already holds it.</summary>
    public static InstanceHandoff? Claim(string scheme, Action<Uri?> received, ILog log)
    {
        try
        {
            // FirstPipeInstance makes the create fail when the name already exists, which is how a
            // second launch learns it is not the owner.
            return new(scheme, NewServer(PipeName(scheme), PipeOptions.FirstPipeInstance), received, log);
        }
        catch (UnauthorizedAccessException)
        {
            return null;
        }
        catch (IOException)
        {
            return null;
        }
    }

    /// <summary>Passes the launch's link to the launch that owns the pipe; false when no owner answered.</summary>
    public static bool Pass(string scheme, Uri? link)
    {
        try
        {
            using var client = new NamedPipeClientStream(".", PipeName(scheme), PipeDirection.Out);
            client.Connect(ConnectTimeout);

            // The pipe's owner must be this process's user; a pipe made under any other account
            // gets no link.
            if (!CurrentUser().Equals(client.GetAccessControl().GetOwner(typeof(SecurityIdentifier))))
            {
                return false;
            }

            // The newline is the terminator the owner reads up to; with no link an empty line is
            // sent, which the owner delivers as null.
            client.Write(Encoding.UTF8.GetBytes((link?.AbsoluteUri ?? string.Empty) + "\n"));
            return true;
        }
        catch (IOException)
        {
            return false;
        }
        catch (TimeoutException)
        {
            return false;
        }
        catch (UnauthorizedAccessException)
        {
            return false;
        }
    }

    public void Dispose()
    {
        // Cancelling first lets the loop leave through its cancellation catch rather than logging
        // the disposed server as a failed hand-off.
        stopping.Cancel();
        waiting.Dispose();
    }

    /// <summary>
    /// One pipe per session: two users on one machine each get their own window to activate, and a handoff answered on someone else's
    /// desktop would be worse than no window at all.
    /// </summary>
    private static string PipeName(string scheme)
    {
        using var process = Process.GetCurrentProcess();

        // For example a scheme of "display" in session 2 gives "ObdaRix.display.2".
        return $"ObdaRix.{scheme}.{process.SessionId}";
    }

    /// <summary>The pipe is owned by the current user, and only that user is granted access to it.</summary>
    private static NamedPipeServerStream NewServer(string name, PipeOptions extra)
    {
        var owner = CurrentUser();
        var security = new PipeSecurity();
        security.SetOwner(owner);
        security.AddAccessRule(new PipeAccessRule(owner, PipeAccessRights.FullControl, AccessControlType.Allow));

        // In-only and asynchronous, so WaitForConnectionAsync and ReadAsync honour the
        // cancellation token; MaxAllowedServerInstances lets the next server exist while the
        // previous one is still being read.
        return NamedPipeServerStreamAcl.Create(
            name,
            PipeDirection.In,
            NamedPipeServerStream.MaxAllowedServerInstances,
            PipeTransmissionMode.Byte,
            PipeOptions.Asynchronous | extra,
            0,
            0,
            security);
    }

    private static SecurityIdentifier CurrentUser()
    {
        using var identity = WindowsIdentity.GetCurrent();

        return identity.User ?? throw new InvalidOperationException("The process token names no user");
    }

    private async Task ServeAsync()
    {
        while (!stopping.IsCancellationRequested)
        {
            var connected = waiting;

            try
            {
                await connected.WaitForConnectionAsync(stopping.Token).ConfigureAwait(false);

                /*
                 * The next server is made before the message is read, or a client arriving in that gap would meet a pipe
                 * with nobody behind it.
                 */
                var next = await NextServerAsync().ConfigureAwait(false);
                // From here waiting and connected differ, which the finally block uses to know the
                // connected server is no longer the one being listened on.
                waiting = next;

                switch (await ReadAsync(connected).ConfigureAwait(false))
                {
                    // A null read, from a timeout, an early close or an oversized message, is
                    // dropped without a callback.
                    case { } link:
                        Deliver(link);
                        break;
                }
            }
            catch (OperationCanceledException) when (stopping.IsCancellationRequested)
            {
                return;
            }
            catch (Exception fault)
            {
                /*
                 * The loop has no caller to rethrow to: a connection the pipe refused, or a message that could not be read, end one
                 * hand-off and nothing else, so the next launch can still reach this window.
                 */
                log.Write(LogLevel.Warning, LogCategory, $"A hand-off from another launch failed ({fault.GetType().Name})");

                // Still equal means the failure came before a replacement was made, so one is made
                // here; otherwise the loop would wait again on the broken server.
                if (ReferenceEquals(waiting, connected))
                {
                    waiting = await NextServerAsync().ConfigureAwait(false);
                }
            }
            finally
            {
                // Disposed only once a replacement is waiting; when cancellation returned early,
                // waiting is still this server and Dispose owns it.
                if (!ReferenceEquals(waiting, connected))
                {
                    await connected.DisposeAsync().ConfigureAwait(false);
                }
            }
        }
    }

    private async Task<NamedPipeServerStream> NextServerAsync()
    {
        for (;;)
        {
            try
            {
                return NewServer(pipeName, PipeOptions.None);
            }
            catch (IOException fault)
            {
                /*
                 * Making the next pipe is the loop's only way to keep answering: until it exists, every later launch finds nobody
                 * waiting for it.
                 */
                log.Write(LogLevel.Warning, LogCategory, $"The hand-off pipe could not listen again ({fault.GetType().Name})");

                // Throws OperationCanceledException once stopping is cancelled, which ServeAsync's
                // cancellation catch turns into the end of the loop.
                await Task.Delay(ServerRetryPause, stopping.Token).ConfigureAwait(false);
            }
            catch (UnauthorizedAccessException fault)
            {
                log.Write(LogLevel.Warning, LogCategory, $"The hand-off pipe could not listen again ({fault.GetType().Name})");

                await Task.Delay(ServerRetryPause, stopping.Token).ConfigureAwait(false);
            }
        }
    }

    private void Deliver(string message)
    {
        // An empty message is a launch that came without a link; null still reaches the callback
        // so the running window can be brought forward.
        if (message.Length == 0)
        {
            received(null);
            return;
        }

        // The scheme compares without regard to case, as URI schemes do.
        if (Uri.TryCreate(message, UriKind.Absolute, out var link) &&
            link.Scheme.Equals(scheme, StringComparison.OrdinalIgnoreCase))
        {
            received(link);
            return;
        }

        log.Write(LogLevel.Warning, LogCategory, "A hand-off from another launch carried an address outside the app's scheme");
    }

    private async Task<string?> ReadAsync(Stream pipe)
    {
        using var timeout = CancellationTokenSource.CreateLinkedTokenSource(stopping.Token);
        // The same two-second limit as connecting bounds how long one sender can hold the loop.
        timeout.CancelAfter(ConnectTimeout);

        var buffer = new byte[LongestMessage];
        var length = 0;

        try
        {
            while (length < buffer.Length)
            {
                var read = await pipe.ReadAsync(buffer.AsMemory(length), timeout.Token).ConfigureAwait(false);

                if (read is 0)
                {
                    break;
                }

                length += read;

                // Searches the whole filled prefix each pass, so a terminator split across reads
                // is still found.
                var separator = Array.IndexOf(buffer, (byte)'\n', 0, length);

                if (separator >= 0)
                {
                    // Bytes after the first newline are ignored; Trim also takes off a carriage
                    // return sent before it.
                    return Encoding.UTF8.GetString(buffer, 0, separator).Trim();
                }
            }
        }
        catch (OperationCanceledException) when (!stopping.IsCancellationRequested)
        {
            /*
             * A sender that connects and writes nothing would hold this loop, and every launch queued behind it, for as long as the
             * client keeps the pipe open. Dropping that one hand-off keeps the window reachable.
             */
            return null;
        }

        /*
         * Reaching here means the sender closed without a terminator, or filled the buffer without one; neither is delivered.
         */
        return null;
    }
}
