using System.Buffers;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using ObdaRix.Application;
using ObdaRix.Infrastructure.Input.Native;
using ObdaRix.Infrastructure.Interop;

namespace ObdaRix.Infrastructure.Input;

/// <summary>
/// The host's end of the helper pipe: it connects on demand, starts an absent helper, and drops every message
/// that cannot be written within a few milliseconds. Input is fire-and-forget and a keystroke that arrives late
/// is worse than one that never arrives.
/// </summary>
public sealed class HelperPipe : IInputLink
{
    private const string HelperImage = "ObdaRixInput.exe";
    private const string LogCategory = "input";
    private const uint WriteBoundMs = 4;
    private static readonly TimeSpan RetryInterval = TimeSpan.FromSeconds(2);

    // How often an absent helper may be started, at most, so that one that cannot be started is not
    // relaunched on every attempt to reach it.
    private static readonly TimeSpan LaunchInterval = TimeSpan.FromSeconds(10);

    private readonly string path;
    private readonly string serverImage;
    private readonly Func<long> ticks;
    private readonly Action<string> launch;
    private readonly ILog log;
    private readonly Lock gate = new();
    private readonly EventWaitHandle written = new(initialState: false, EventResetMode.ManualReset);

    private SafeFileHandle? pipe;
    private long lastDial = long.MinValue;
    private long lastLaunch = long.MinValue;

    public HelperPipe(ILog log)
        : this(PipePath(), Path.Combine(AppContext.BaseDirectory, HelperImage),
            () => Environment.TickCount64,
            image => ThreadPool.QueueUserWorkItem(state => Launch(state.Image, state.Log), (Image: image, Log: log),
                preferLocal: false),
            log)
    {
    }

    internal HelperPipe(string path, string serverImage, Func<long> ticks, Action<string> launch, ILog log)
    {
        this.path = path;
        this.serverImage = Path.GetFullPath(serverImage);
        this.ticks = ticks;
        this.launch = launch;
        this.log = log;
    }

    bool IInputLink.TrySend(ReadOnlySpan<byte> messages)
    {
        using var scope = gate.EnterScope();
        var pipe = Connected();
        if (pipe is null)
            return false;

        // Only a write that completes in full within the bound counts as sent.
        if (Write(pipe, written, messages))
            return true;

        log.Write(LogLevel.Warning, LogCategory, "The input helper closed its pipe or fell behind; this process injects until it is back");
        // Dropping the handle makes the next send dial again, subject to the retry interval.
        Drop();
        return false;
    }

    public void Dispose()
    {
        using var scope = gate.EnterScope();
        Drop();
        written.Dispose();
    }

    // Dials at most once per RetryInterval and starts an absent helper at most once per LaunchInterval. A pipe
    // is only used when the helper's own image serves it.
    private SafeFileHandle? Connected()
    {
        if (pipe is { } open)
            return open;

        var now = ticks();
        // The first dial is never held back, because lastDial starts as the MinValue marker; after
        // that, for example, a dial at 1000 ms blocks further dials until 3000 ms.
        if (lastDial is not long.MinValue && now - lastDial < RetryInterval.TotalMilliseconds)
            return null;

        lastDial = now;
        // Overlapped so the write can be bounded in time; identification-level impersonation
        // limits what the pipe's server can do with this process's identity.
        var dialled = Kernel32.CreateFile(path,
            Kernel32.GenericWrite | Kernel32.FileReadAttributes,
            0, 0, Kernel32.OpenExisting,
            Kernel32.FileFlagOverlapped | Kernel32.SecuritySqosPresent | Kernel32.SecurityIdentification, 0);
        if (dialled.IsInvalid)
        {
            // Only a pipe that does not exist starts the helper; other failures, such as a busy or
            // refused pipe, just wait for the next dial.
            var absent = Marshal.GetLastPInvokeError() == Kernel32.ErrorFileNotFound;
            dialled.Dispose();
            if (absent && (lastLaunch is long.MinValue || now - lastLaunch >= LaunchInterval.TotalMilliseconds))
            {
                lastLaunch = now;
                launch(serverImage);
            }
            return null;
        }

        // A pipe served by any other image is closed and not kept, so it is checked again on the
        // next dial.
        if (!IsServedBy(dialled, serverImage))
        {
            log.Write(LogLevel.Warning, LogCategory, "The input pipe is served by another program; it is not used");
            dialled.Dispose();
            return null;
        }

        pipe = dialled;
        return pipe;
    }

    // Waits at most one write bound for the helper to take the message. A write that has not finished by then
    // is cancelled and counts as a failure like any other.
    private static unsafe bool Write(SafeFileHandle pipe, EventWaitHandle done, ReadOnlySpan<byte> bytes)
    {
        // The event is manual-reset and reused across writes; only one write runs at a time
        // because callers hold the gate.
        var overlapped = new NativeOverlapped { EventHandle = done.SafeWaitHandle.DangerousGetHandle() };
        fixed (byte* data = bytes)
        {
            if (!Pipes.WriteFile(pipe, data, (uint)bytes.Length, null, &overlapped)
                && Marshal.GetLastPInvokeError() != Kernel32.ErrorIoPending)
                return false;

            if (!Pipes.GetOverlappedResultEx(pipe, &overlapped, out var transferred, WriteBoundMs, bAlertable: false))
            {
                // The overlapped structure lives on this stack frame and the buffer is pinned only
                // inside fixed, so the cancelled write must be reaped before returning.
                Kernel32.CancelIoEx(pipe.DangerousGetHandle(), &overlapped);
                // Collect it before the event goes: the kernel still references both until it reports back.
                Pipes.GetOverlappedResultEx(pipe, &overlapped, out _, uint.MaxValue, bAlertable: false);
                return false;
            }

            // A partial write fails, and the caller then drops the pipe.
            return transferred == (uint)bytes.Length;
        }
    }

    // Compares the image of the process serving the pipe, since another program could create a pipe by
    // that name.
    private static bool IsServedBy(SafeFileHandle pipe, string image)
        => Kernel32.GetNamedPipeServerProcessId(pipe, out var process)
           && string.Equals(Kernel32.ImagePathOf(process), image, StringComparison.OrdinalIgnoreCase);

    private void Drop()
    {
        pipe?.Dispose();
        pipe = null;
    }

    private static string PipePath()
    {
        using var process = Process.GetCurrentProcess();
        // One pipe name per session keeps hosts in different sessions from reaching each other's
        // helper.
        return @"\\.\pipe\ObdaRix.Input." + process.SessionId.ToString(CultureInfo.InvariantCulture);
    }

    // Started through the shell so that Windows can ask for elevation; a refusal is only logged.
    private static void Launch(string image, ILog log)
    {
        // A missing image is skipped silently; the launch interval still applies to it.
        if (!File.Exists(image))
            return;

        try
        {
            // The returned process handle is not needed, so it is disposed at once.
            Process.Start(new ProcessStartInfo(image) { UseShellExecute = true })?.Dispose();
        }
        catch (Win32Exception exception)
        {
            log.Write(LogLevel.Warning, LogCategory,
                $"Windows did not start the input helper: error {exception.NativeErrorCode}");
        }
    }
}

/// <summary>
/// Places and shows windows through the helper, because a window of an elevated process can only be moved by
/// a process at least as elevated.
/// </summary>
public sealed class HelperWindowPlacer : IElevatedWindowPlacer
{
    // How long to keep trying while a helper that has just been started creates its pipe.
    private static readonly TimeSpan StartWait = TimeSpan.FromSeconds(3);

    private static readonly TimeSpan AttemptInterval = TimeSpan.FromMilliseconds(100);

    private readonly IInputLink link;
    private readonly TimeSpan wait;

    public HelperWindowPlacer(HelperPipe helper) : this(helper, StartWait)
    {
    }

    internal HelperWindowPlacer(IInputLink link, TimeSpan wait)
    {
        this.link = link;
        this.wait = wait;
    }

    public bool TrySetBounds(nint window, ObdaRix.Domain.DesktopRect bounds)
        => Send(Message(window, 0) with
        {
            X = bounds.X, Y = bounds.Y, Width = bounds.Width, Height = bounds.Height,
        });

    public bool TryShow(nint window, bool maximise)
        => Send(Message(window, maximise ? 2u : 1u));

    private static SdInputWindowMessage Message(nint window, uint command)
        => new()
        {
            Magic = 0x50494453,
            Version = 0x00010007,
            Kind = 7,
            Command = command,
            Window = (ulong)window,
        };

    // A helper that has just been started is still creating its pipe; it has to be waited for rather than
    // assumed absent.
    private bool Send(SdInputWindowMessage message)
    {
        ReadOnlySpan<byte> bytes = System.Runtime.InteropServices.MemoryMarshal.AsBytes(
            new ReadOnlySpan<SdInputWindowMessage>(in message));
        // With the three-second wait and 100 ms pauses, about thirty attempts are made; the pipe's
        // own two-second dial interval also applies, so only a few of them actually dial.
        var deadline = Environment.TickCount64 + (long)wait.TotalMilliseconds;
        while (!link.TrySend(bytes))
        {
            if (Environment.TickCount64 >= deadline)
                return false;

            Thread.Sleep(AttemptInterval);
        }

        return true;
    }
}
