using System.Collections.Concurrent;
using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Infrastructure.Input.Native;

namespace ObdaRix.Infrastructure.Input;

/// <summary>
/// Reads and watches the text field that has the keyboard focus on this process's desktop,
/// through UI Automation on a thread of its own in the multithreaded apartment. A watch looks
/// again a few times a second and tells its listeners when the field, its caret or its secrecy
/// changed.
/// </summary>
public sealed class TextFocusWatch : ITextFocusWatch, IDisposable
{
    private static readonly TimeSpan LookInterval = TimeSpan.FromMilliseconds(250);
    private const uint AutomationTimeoutMs = 1000;

    private readonly BlockingCollection<Action<IUIAutomation?>> work = new();
    private readonly Thread thread;
    private readonly Lock gate = new();
    private readonly List<ITextFocusListener> listeners = [];
    private readonly Timer look;
    private FocusedTextField? last;

    public TextFocusWatch()
    {
        look = new Timer(_ =>
        {
            // A tick that comes as the watch is disposed finds the work closed and looks no more.
            try { work.Add(Look); }
            catch (InvalidOperationException) { }
        }, null, Timeout.Infinite, Timeout.Infinite);
        thread = new Thread(Run) { IsBackground = true, Name = "ObdaRix text focus" };
        thread.Start();
    }

    /// <summary>The focused text field; a task that ends with null when there is none.</summary>
    public Task<FocusedTextField> Read()
    {
        var read = new TaskCompletionSource<FocusedTextField>(TaskCreationOptions.RunContinuationsAsynchronously);
        try
        {
            work.Add(automation => read.TrySetResult(ReadWith(automation)!));
        }
        catch (InvalidOperationException)
        {
            read.TrySetResult(null!);
        }
        return read.Task;
    }

    public IDisposable Watch(ITextFocusListener listener)
    {
        lock (gate)
        {
            listeners.Add(listener);
            if (listeners.Count == 1) look.Change(TimeSpan.Zero, LookInterval);
        }
        return new Subscription(this, listener);
    }

    public void Dispose()
    {
        look.Dispose();
        work.CompleteAdding();
        if (Thread.CurrentThread != thread) thread.Join();
    }

    private void Run()
    {
        UIAutomation.JoinMultithreadedApartment();
        IUIAutomation? automation = null;
        try
        {
            var created = UIAutomation.Create();
            // A program that stops answering holds a read for at most the timeout.
            created.SetConnectionTimeout(AutomationTimeoutMs);
            created.SetTransactionTimeout(AutomationTimeoutMs);
            automation = created;
        }
        catch (Exception failure) when (failure is System.Runtime.InteropServices.COMException or InvalidCastException)
        {
            // Without UI Automation every read answers that nothing has the focus.
        }

        foreach (var item in work.GetConsumingEnumerable()) item(automation);
    }

    private static FocusedTextField? ReadWith(IUIAutomation? automation)
    {
        if (automation is null) return null;
        try
        {
            return FocusedFieldReader.Read(automation);
        }
        catch (System.Runtime.InteropServices.COMException)
        {
            // The element went away while it was read, or its program did not answer in time.
            return null;
        }
    }

    private void Look(IUIAutomation? automation)
    {
        var now = ReadWith(automation);
        ITextFocusListener[] targets;
        lock (gate)
        {
            if (now == last || listeners.Count == 0) return;
            last = now;
            targets = [.. listeners];
        }
        foreach (var listener in targets) listener.FocusChanged();
    }

    private void Unwatch(ITextFocusListener listener)
    {
        lock (gate)
        {
            if (listeners.Remove(listener) && listeners.Count == 0)
            {
                look.Change(Timeout.Infinite, Timeout.Infinite);
                last = null;
            }
        }
    }

    private sealed class Subscription(TextFocusWatch watch, ITextFocusListener listener) : IDisposable
    {
        public void Dispose() => watch.Unwatch(listener);
    }
}
