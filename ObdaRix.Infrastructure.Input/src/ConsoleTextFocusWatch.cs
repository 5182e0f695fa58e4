/*
 * Gives the focused text field from an own focus watch or from a secure input link, and tells
 * listeners of focus changes through both. The constructor without an own watch fixes the
 * reachability test to false, so every read goes to the link.
 */
using ObdaRix.Application;
using ObdaRix.Domain;

namespace ObdaRix.Infrastructure.Input;

public sealed class ConsoleTextFocusWatch : ITextFocusWatch
{
    private readonly ITextFocusWatch? own;
    private readonly SecureInputLink secure;
    private readonly Func<bool> isReachable;

    public ConsoleTextFocusWatch(TextFocusWatch own, SecureInputLink secure)
        : this(own, secure, InputDesktop.IsReachable)
    {
    }

    public ConsoleTextFocusWatch(SecureInputLink secure)
        : this(null, secure, () => false)
    {
    }

    internal ConsoleTextFocusWatch(ITextFocusWatch? own, SecureInputLink secure, Func<bool> isReachable)
    {
        this.own = own;
        this.secure = secure;
        this.isReachable = isReachable;
    }

    /// <summary>
    /// Without an own watch, or while its desktop cannot be reached, the
    /// focused field comes from the secure link.
    /// </summary>
    public Task<FocusedTextField> Read()
    {
        if (own is null || !isReachable())
        {
            // Task.Run runs the synchronous Focus call off the caller's thread and wraps its
            // result in a task.
            return Task.Run(() => secure.Focus());
        }

        return own.Read();
    }

    public IDisposable Watch(ITextFocusListener listener)
    {
        if (own is not null)
        {
            // Both subscriptions stay live together; disposing the returned object ends the own
            // watch first, then the link's.
            return new Both(own.Watch(listener), secure.Watch(listener));
        }

        return secure.Watch(listener);
    }

    private sealed class Both(IDisposable first, IDisposable second) : IDisposable
    {
        public void Dispose()
        {
            first.Dispose();
            second.Dispose();
        }
    }
}
