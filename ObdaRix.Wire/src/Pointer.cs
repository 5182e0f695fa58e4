using System.Runtime.CompilerServices;

namespace ObdaRix.Wire;

/// <summary>
/// A pointing sample carried by <see cref="PointerEvents"/>; a press or release
/// must name its button, and a move never carries one.
/// </summary>
public sealed record PointerSample(
    string Phase, string? Button, long X, long Y, long Time)
    : ISample<PointerSample>
{
    PointerSample ISample<PointerSample>.Checked(FieldCheck check, string prefix)
    {
        // Phase is checked before Require, so the press/release test below runs on a known token.
        FieldCheck.Token(Phase, PointerPhase.All, "phase", prefix);
        FieldCheck.Token(Button, PointerButton.All, "button", prefix);
        // A press or release without a button is rejected. A move with a button is accepted, and
        // its button is dropped below.
        FieldCheck.Require(
            Button is not null || Phase is not ("press" or "release"), "button", prefix);
        // Time must be non-negative and is rejected, not clamped.
        FieldCheck.Within(Time, 0, Int64.MaxValue, "time", prefix);
        // Out-of-range coordinates are clamped, never rejected.
        return this with
        {
            Button = Phase == "move" ? null : Button,
            X = check.Clamp(X, 0, Millionths.Whole, "x", prefix),
            Y = check.Clamp(Y, 0, Millionths.Whole, "y", prefix)
        };
    }
}

/// <summary>The carrier message: a batch of <see cref="PointerSample"/>, in order.</summary>
public sealed record PointerEvents(PointerSample[] Samples) : IControlMessage
{
    /// <summary>The message kind on the wire.</summary>
    public static ushort Kind => 37;

    IControlMessage IControlMessage.Checked(FieldCheck check)
    {
        check.Samples(Samples);
        return this;
    }
}

/// <summary>
/// One trackpad scroll update: a motion delta with an optional anchor point.
/// </summary>
public sealed record Scroll(
    string Phase, string Momentum, long Dx, long Dy,
    long? X, long? Y, long Time) : IControlMessage
{
    /// <summary>The message kind on the wire.</summary>
    public static ushort Kind => 38;

    IControlMessage IControlMessage.Checked(FieldCheck check)
    {
        // Field names carry an empty prefix because a scroll is a whole message, not a sample
        // inside a batch.
        FieldCheck.Token(Phase, GesturePhase.All, "phase", "");
        FieldCheck.Token(Momentum, MomentumPhase.All, "momentum", "");
        FieldCheck.Within(Time, 0, Int64.MaxValue, "time", "");
        var (px, py) = TouchPoint.Checked(X, Y, check);
        // Deltas are signed, so they are clamped to -Millionths.Whole..Millionths.Whole.
        return this with
        {
            Dx = check.Clamp(Dx, -Millionths.Whole, Millionths.Whole, "dx", ""),
            Dy = check.Clamp(Dy, -Millionths.Whole, Millionths.Whole, "dy", ""),
            X = px,
            Y = py
        };
    }
}

/// <summary>One magnify (pinch) gesture update — see <see cref="Scroll"/>.</summary>
public sealed record Magnify(
    string Phase, long Delta, long? X, long? Y, long Time) : IControlMessage
{
    /// <summary>The message kind on the wire.</summary>
    public static ushort Kind => 39;

    IControlMessage IControlMessage.Checked(FieldCheck check)
    {
        FieldCheck.Token(Phase, GesturePhase.All, "phase", "");
        FieldCheck.Within(Time, 0, Int64.MaxValue, "time", "");
        // The anchor and the delta follow the same rules as in Scroll.
        var (px, py) = TouchPoint.Checked(X, Y, check);
        return this with { Delta = check.Clamp(Delta, -Millionths.Whole, Millionths.Whole, "delta", ""), X = px, Y = py };
    }
}
