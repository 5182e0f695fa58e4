using System.Runtime.InteropServices;
using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Infrastructure.Input.Native;

namespace ObdaRix.Infrastructure.Input;

/// <summary>
/// Input and questions for the secure desktop (sign-in, lock and elevation screens), which only
/// the engine's secure input reaches: it posts input messages there, tells where the focused
/// text field and the monitors stand, and says when the focus moves.
/// </summary>
public sealed class SecureInputLink : IInputLink, IMonitorBounds, IDisposable
{
    public delegate bool WriteMessages(ReadOnlySpan<byte> messages);

    public delegate bool QueryMessage(ReadOnlySpan<byte> query, Span<byte> answer);

    private const uint Magic = 0x50494453u;
    private const uint Version = 0x00010007u;
    private const uint FocusQuery = 8;
    private const uint BoundsQuery = 9;
    private const uint Found = 1, HasCaret = 2, IsSecure = 4;

    private readonly WriteMessages write;
    private readonly QueryMessage query;
    private readonly Action release;
    private readonly Action<Action?> watch;
    private readonly Lock gate = new();
    private readonly List<ITextFocusListener> listeners = [];

    /// <param name="write">Posts input messages on the secure desktop.</param>
    /// <param name="query">Asks one question and fills its answer.</param>
    /// <param name="release">Lets go of whatever input the secure desktop still holds.</param>
    /// <param name="watch">Calls its argument whenever the focus moves; null ends that.</param>
    public SecureInputLink(WriteMessages write, QueryMessage query, Action release, Action<Action?> watch)
        => (this.write, this.query, this.release, this.watch) = (write, query, release, watch);

    public bool TrySend(ReadOnlySpan<byte> messages) => write(messages);

    /// <summary>The text field that has the focus on the secure desktop, or null when none has or nothing answered.</summary>
    public FocusedTextField? Focus()
    {
        if (Ask(new SdSecureQuery { Magic = Magic, Version = Version, Kind = FocusQuery }) is not { } answer)
            return null;
        return new FocusedTextField(
            new DesktopFrame(answer.X, answer.Y, answer.Width, answer.Height),
            (answer.Flags & HasCaret) != 0 ? new DesktopFrame(answer.CaretX, answer.CaretY, 0, answer.CaretHeight) : null,
            (answer.Flags & IsSecure) != 0);
    }

    public MonitorBounds? Bounds(MonitorOutput output)
    {
        var asked = new SdSecureQuery
        {
            Magic = Magic,
            Version = Version,
            Kind = BoundsQuery,
            TargetId = output.TargetId,
            AdapterLow = (uint)output.Adapter.Luid,
            AdapterHigh = (int)(output.Adapter.Luid >> 32),
        };
        return Ask(asked) is { } answer
            ? new MonitorBounds(answer.X, answer.Y, answer.Width, answer.Height, answer.Dpi > 0 ? answer.Dpi / 96.0 : 1.0)
            : null;
    }

    /// <summary>Tells the listener each time the focus on the secure desktop moves.</summary>
    public IDisposable Watch(ITextFocusListener listener)
    {
        lock (gate)
        {
            listeners.Add(listener);
            // The engine is asked to watch only while someone listens.
            if (listeners.Count == 1) watch(Moved);
        }
        return new Subscription(this, listener);
    }

    public void Dispose()
    {
        lock (gate)
        {
            if (listeners.Count > 0) watch(null);
            listeners.Clear();
        }
        release();
    }

    /// <summary>The answer to one question, when the engine gave one of that kind that found something.</summary>
    private SdSecureAnswer? Ask(SdSecureQuery asked)
    {
        SdSecureAnswer answer = default;
        if (!query(MemoryMarshal.AsBytes(new ReadOnlySpan<SdSecureQuery>(in asked)),
                MemoryMarshal.AsBytes(new Span<SdSecureAnswer>(ref answer))))
            return null;
        return answer.Magic == Magic && answer.Kind == asked.Kind && (answer.Flags & Found) != 0 ? answer : null;
    }

    private void Moved()
    {
        ITextFocusListener[] targets;
        lock (gate) targets = [.. listeners];
        foreach (var listener in targets) listener.FocusChanged();
    }

    private void Unwatch(ITextFocusListener listener)
    {
        lock (gate)
        {
            if (listeners.Remove(listener) && listeners.Count == 0) watch(null);
        }
    }

    private sealed class Subscription(SecureInputLink link, ITextFocusListener listener) : IDisposable
    {
        public void Dispose() => link.Unwatch(listener);
    }
}
