/*
 * Registers global shortcuts from one background thread that owns a hidden window and its message
 * loop. Callers on other threads queue jobs, post the 0x8000 message to that window and block
 * until the loop runs them, so the registered set is only touched on the loop thread. A hotkey
 * message to the window calls pressed with the shortcut id taken from WParam. If the window can't
 * be made, every call returns its fallback instead.
 */
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Infrastructure.Interop;
using Native = ObdaRix.Infrastructure.WindowControl.Native;

namespace ObdaRix.Infrastructure.WindowControl;

/// <summary>
/// Owns the thread and hidden window that register global shortcuts and receive their messages.
/// </summary>
internal sealed class HotKeyThread : IDisposable
{
    private const int Success = 0;

    private readonly ILog log;
    private readonly Action<int> pressed;
    private readonly ConcurrentQueue<Action> work = new();
    /// <summary>
    /// Run completes this with the window handle or 0; OnThread waits on it, so no call proceeds
    /// before creation has succeeded or failed.
    /// </summary>
    private readonly TaskCompletionSource<nint> created = new();
    /// <summary>
    /// Ids currently registered on the window; read and changed only inside jobs on the loop
    /// thread.
    /// </summary>
    private readonly HashSet<int> registered = [];

    public HotKeyThread(string name, ILog log, Action<int> pressed)
    {
        this.log = log;
        this.pressed = pressed;
        new Thread(Run) { IsBackground = true, Name = $"{name} shortcuts" }.Start();
    }

    internal static HotKeyRegistration Result(bool isRegistered, int error)
    {
        // Success wins whatever the error; only error 1409 is reported as Taken, and any other
        // failure as Failed.
        return isRegistered
            ? HotKeyRegistration.Succeeded
            : error == 1409 ? HotKeyRegistration.Taken : HotKeyRegistration.Failed;
    }

    internal static uint Flags(ShortcutModifiers modifiers)
    {
        // 0x4000 is always set and one bit is ORed in per modifier; Control|Shift gives
        // 0x4000|0x0002|0x0004 = 0x4006.
        return (0x4000u | (modifiers.HasFlag(ShortcutModifiers.Alt) ? 0x0001u : 0u) |
                (modifiers.HasFlag(ShortcutModifiers.Control) ? 0x0002u : 0u) |
                (modifiers.HasFlag(ShortcutModifiers.Shift) ? 0x0004u : 0u) |
                (modifiers.HasFlag(ShortcutModifiers.Win) ? 0x0008u : 0u));
    }

    public IReadOnlyDictionary<int, HotKeyRegistration> Register(
        IEnumerable<(int Id, ShortcutModifiers Modifiers, uint Key)> keys, Predicate<int> replaces)
    {
        return OnThread(window =>
        {
            // Ids matched by replaces are released before the new keys are registered, so those
            // ids can be registered again.
            Release(window, replaces);
            var results = new Dictionary<int, HotKeyRegistration>();
            foreach (var (id, modifiers, key) in keys)
            {
                var ok = Native.User32.RegisterHotKey(window, id, Flags(modifiers), key);
                // The last error is read right after the failed call, before another P/Invoke can
                // overwrite it; a repeated id overwrites its earlier entry.
                results[id] = Result(ok, ok ? Success : Marshal.GetLastPInvokeError());
                if (ok)
                {
                    registered.Add(id);
                }
            }
            return (IReadOnlyDictionary<int, HotKeyRegistration>)results;
        }, () => keys.ToDictionary(key => key.Id, _ => HotKeyRegistration.Failed));
    }

    public void Unregister(Predicate<int> which)
    {
        OnThread(window =>
        {
            Release(window, which);
            return true;
        }, () => true);
    }

    public void Dispose()
    {
        OnThread(window =>
        {
            Release(window, _ => true);
            WindowApi.DestroyWindow(window);
            WindowApi.PostQuitMessage(0);
            return true;
        }, () => true);
    }

    private void Release(nint window, Predicate<int> which)
    {
        foreach (var id in registered.Where(id => which(id)))
        {
            Native.User32.UnregisterHotKey(window, id);
        }
        // Removal follows the loop because the set can't change while Where enumerates it.
        registered.RemoveWhere(which);
    }

    private T OnThread<T>(Func<nint, T> job, Func<T> without)
    {
        // Blocks until Run has created the window. Calls must come from another thread, because
        // the caller waits for the loop thread to run the job.
        var window = created.Task.GetAwaiter().GetResult();
        if (window == 0)
        {
            return without();
        }
        var done = new TaskCompletionSource<T>();
        work.Enqueue(() =>
        {
            // Exceptions from the job are stored in the task and rethrown to the waiting caller by
            // GetResult.
            try { done.SetResult(job(window)); }
            catch (Exception ex) { done.SetException(ex); }
        });
        // If posting fails, the caller gets the fallback instead of waiting on a job that may not
        // run.
        return WindowApi.PostMessage(window, 0x8000u, 0, 0) ? done.Task.GetAwaiter().GetResult() : without();
    }

    private void Run()
    {
        var window = HiddenWindow.Create("STATIC", -3);
        if (window == 0)
        {
            log.Write(LogLevel.Error, "windows", $"The shortcuts' window could not be made: error {Marshal.GetLastPInvokeError()}");
        }
        // Set even on failure, so callers waiting in OnThread get 0 and take their fallbacks.
        created.SetResult(window);
        // The loop ends when GetMessage returns 0 or less, as it does after Dispose posts quit.
        while (window != 0 && WindowApi.GetMessage(out var message, 0, 0u, 0u) > 0)
        {
            if (message.Window == window && message.Message == 0x0312u)
            {
                pressed((int)message.WParam);
            }
            else if (message.Window == window && message.Message == 0x8000u)
            {
                // One wake-up drains the whole queue, so a later wake-up may find its job already
                // done; draining an empty queue does nothing.
                while (work.TryDequeue(out var job))
                {
                    job();
                }
            }
            else
            {
                WindowApi.DispatchMessage(message);
            }
        }
    }
}
