using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using ObdaRix.Application;
using ObdaRix.Infrastructure.Interop;

namespace ObdaRix.Infrastructure.Platform;

/// <summary>
/// Tells its caller when the machine is about to sleep and when it has come back.
/// </summary>
/// <remarks>
/// Sleep and wake arrive through a callback registered with <see cref="PowerRegisterSuspendResumeNotification"/>; the end of the
/// session arrives at a message-only window that a thread of its own pumps. Dispose takes down both, the registration and the
/// window, before the handle they were given is released.
/// </remarks>
public sealed unsafe partial class PowerNotifications : IDisposable
{
    /// <summary>
    /// DEVICE_NOTIFY_CALLBACK: the recipient is a SubscribeParameters callback, not a window or
    /// service handle.
    /// </summary>
    private const uint DeviceNotifyCallback = 2;

    // PBT_APMSUSPEND and PBT_APMRESUMEAUTOMATIC, as the power manager delivers them.
    internal const uint SuspendEvent = 4;
    internal const uint ResumeAutomaticEvent = 18;

    private readonly Action willSleep;
    private readonly Action didWake;
    private readonly Action<SessionEnd> sessionEnding;
    private readonly IRestartSignal restarts;

    private readonly SubscribeParameters* parameters;
    private GCHandle<PowerNotifications> self;
    private nint registration;
    private int isAsleep;

    /*
     * WM_CLOSE is the only message the watching thread's pump accepts from anything but Windows: its own teardown must be able to end
     * a pump that nobody will close, and posting it carries no session-end meaning — that arrives as its own message while the thread is
     * up, so a forged WM_CLOSE can take away the watch but never upgrade or invent a shutdown.
     */
    private const uint CloseMessage = 0x0010;

    private const uint EndSessionMessage = 0x0016;

    // lParam bit ENDSESSION_LOGOFF: with wParam TRUE this end is the user signing out, for which the app exits but not the machine.
    private const long EndSessionLogOff = 0x8000_0000;

    // lParam bit ENDSESSION_CLOSEAPP: a Restart Manager request to close this process rather than the user logging off.
    private const long EndSessionCloseApp = 0x0000_0001;

    // GWLP_USERDATA: the index the window procedure reads its PowerNotifications back out of, because the procedure is a plain static
    // function with no receiver to close over.
    private const int UserDataIndex = -21;
    private const string WindowClassName = "ObdaRix.SessionEnd";
    private readonly ILog log;

    /*
     * How long Dispose waits for the session-end window to settle, and then for its thread to end, before moving on. A window that
     * cannot be created, or a thread that cannot start, would otherwise strand Dispose in a wait it would never return from, which is
     * the app not closing: shutdown is the one thing this method is not allowed to hang.
     */
    private static readonly TimeSpan StopLimit = TimeSpan.FromSeconds(2);

    private static readonly Lazy<bool> IsClassRegistered = new(RegisterWindowClass);

    /*
     * A message window belongs to the thread that created it, so this thread is the one every window message is delivered to and the
     * only thread the watch can answer from; without its pump no message reaches this window at all.
     */
    private readonly Thread endWatch;

    /*
     * Set once the watching thread has either put its window behind endWindow or found there is no window to stop because Windows
     * refused to make one. StopWatchingSessionEnd waits on this rather than reading endWindow too early: without it, dispose of an app
     * that closed before its watching thread got round to opening a window would find endWindow still zero and leave the thread
     * running forever.
     */
    private readonly ManualResetEventSlim endWindowSettled;

    /*
     * The one thing shared across threads, hence the one field here that is not touched by one side at a time: the watching thread
     * writes it once it has made the window, before setting endWindowSettled, and Dispose reads it only after waiting on that. Every
     * other handle this thread needs is reached from inside its own message loop.
     */
    private nint endWindow;

    public unsafe void Dispose()
    {
        // Dispose returns at once when the handle was never allocated or is already released, so a
        // second call does nothing.
        if (!self.IsAllocated)
        {
            return;
        }

        /*
         * Every subscription taken by this handle comes down here, and only then is the handle released: a registration that
         * outlived its GCHandle would hand the power manager a context it can no longer resolve.
         */
        StopWatchingSessionEnd();

        if (registration is not 0)
        {
            PowerUnregisterSuspendResumeNotification(registration);
            registration = 0;
        }

        self.Dispose();
        // Freed last, after unregistering, since the power manager may read the parameters until
        // then.
        NativeMemory.Free(parameters);
    }

    internal void Changed(uint type)
    {
        /*
         * PBT_APMSUSPEND and PBT_APMRESUMEAUTOMATIC arrive on a power-manager thread; Interlocked makes the sleep/wake transitions
         * edge-triggered, so a duplicated delivery cannot report the machine sleeping or waking twice.
         */
        if (type is SuspendEvent && Interlocked.Exchange(ref isAsleep, 1) is 0)
        {
            willSleep();
        }
        else if (type is ResumeAutomaticEvent && Interlocked.Exchange(ref isAsleep, 0) is 1)
        {
            didWake();
        }
    }

    /*
     * A static UnmanagedCallersOnly function can be taken as a native code pointer (&OnPowerEvent), which the instance method
     * Changed cannot. The managed instance is recovered from the Context word set through parameters.
     */
    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvStdcall)])]
    private static uint OnPowerEvent(nint context, uint type, nint setting)
    {
        // Nothing here catches an exception; under UnmanagedCallersOnly one escaping would end the
        // process, so the callbacks it leads to must not throw.
        GCHandle<PowerNotifications>.FromIntPtr(context).Target.Changed(type);

        // The power manager expects ERROR_SUCCESS, which is zero.
        return 0;
    }

    [LibraryImport("powrprof.dll")]
    private static partial uint PowerUnregisterSuspendResumeNotification(nint registration);

    [LibraryImport("powrprof.dll")]
    private static partial uint PowerRegisterSuspendResumeNotification(
        uint flags,
        SubscribeParameters* recipient,
        out nint registration);

    /*
     * Passed by pointer to PowerRegisterSuspendResumeNotification. Callback is a raw function pointer (see OnPowerEvent above), which
     * combined with Context's blittable nint keeps the whole struct blittable.
     */
    private struct SubscribeParameters
    {
        public delegate* unmanaged[Stdcall]<nint, uint, nint, uint> Callback;
        public nint Context;
    }

    /*
     * Sorts an ending session by why it ends: a Restart Manager request to close the app, the user signing out, or the machine
     * restarting or shutting down.
     */
    internal void SessionEnded(bool isEnding, long flags)
    {
        if (isEnding)
        {
            // CLOSEAPP is tested first, so a request that also carries the log-off bit is sorted
            // as an update.
            sessionEnding(
                (flags & EndSessionCloseApp) is not 0
                    ? SessionEnd.AppClosed
                    : (flags & EndSessionLogOff) is not 0
                        ? SessionEnd.SignOut
                        : restarts.IsRestarting() ? SessionEnd.Restart : SessionEnd.Shutdown);
        }
    }

    private void WatchSessionEnd()
    {
        var window = IsClassRegistered.Value ? HiddenWindow.Create(WindowClassName, 0) : 0;

        if (window is 0)
        {
            // Settled before logging, so Dispose waiting on it is not held up by the log write.
            endWindowSettled.Set();

            log.Write(
                LogLevel.Warning,
                "power",
                $"The session end window could not be made (error {Marshal.GetLastPInvokeError()}); " +
                "Displays are not asked to sleep at shutdown");

            return;
        }

        /*
         * The receiver goes in before a message can arrive — GWLP_USERDATA is what OnWindowMessage reads back — and the window before
         * endWindow goes up, so a message delivered to this window always finds its receiver already in place.
         */
        WindowApi.SetWindowLongPtr(window, UserDataIndex, GCHandle<PowerNotifications>.ToIntPtr(self));
        // Volatile publishes the handle to the thread that reads it in StopWatchingSessionEnd.
        Volatile.Write(ref endWindow, window);
        endWindowSettled.Set();

        /*
         * Leaving this loop is how this thread ends: WM_CLOSE destroys the window and then quits the pump, so a caller that asks for it
         * gets back a thread that is gone rather than one still running toward this line — which is what lets Dispose reclaim the receiver
         * rather than leaking it.
         */
        HiddenWindow.Pump();
    }

    private void StopWatchingSessionEnd()
    {
        /*
         * Has to wait for the creating thread to get as far as the window, or for it to give up: without the settle signal, an app that
         * closed before that happened would read endWindow as zero and leave the thread blocked in its pump until the process itself
         * is ended.
         */
        if (endWindowSettled.Wait(StopLimit))
        {
            var window = Volatile.Read(in endWindow);

            // A failed post means the window is already gone or the queue refused, so there is no
            // thread end to wait for.
            if (window != 0 && WindowApi.PostMessage(window, CloseMessage, 0, 0))
            {
                // A thread that does not end within the limit is abandoned; Dispose goes on
                // regardless.
                endWatch.Join(StopLimit);
            }
        }

        // Disposed even when the wait timed out, so a watching thread that reaches Set later would
        // throw ObjectDisposedException.
        endWindowSettled.Dispose();
    }

    /*
     * A static UnmanagedCallersOnly function can be taken as a native code pointer (&OnWindowMessage), which an instance method could
     * not. The receiver is recovered from the window's GWLP_USERDATA, set once the window is made.
     */
    [UnmanagedCallersOnly(CallConvs = [typeof(CallConvStdcall)])]
    private static nint OnWindowMessage(nint window, uint message, nuint wParam, nint lParam)
    {
        switch (message)
        {
            case CloseMessage:
            {
                // Cleared before its own receiver is destroyed, and the window before the pump is asked to quit: a message delivered
                // after that point would otherwise land on a receiver that no longer exists.
                WindowApi.SetWindowLongPtr(window, UserDataIndex, 0);
                WindowApi.DestroyWindow(window);
                WindowApi.PostQuitMessage(0);

                return 0;
            }

            // A zero user-data word means the receiver was already cleared, so the message goes to
            // DefWindowProc instead of to a released handle.
            case EndSessionMessage when WindowApi.GetWindowLongPtr(window, UserDataIndex) is var receiver and not 0:
            {
                GCHandle<PowerNotifications>.FromIntPtr(receiver)
                    .Target.SessionEnded((nint)wParam is not 0, lParam);

                return 0;
            }

            default:
            {
                return HiddenWindow.DefWindowProc(window, message, wParam, lParam);
            }
        }
    }
}
