using System.Text.Json.Serialization;

namespace ObdaRix.Domain;

/// <summary>A rectangle inside the mirrored image: from its left edge, from its top edge.</summary>
public readonly record struct PictureRect(double X, double Y, double Width, double Height);

/// <summary>
/// Where the thing being typed into sits, where its caret is, and whether its contents should not be
/// shown.
/// </summary>
[JsonUnmappedMemberHandling(JsonUnmappedMemberHandling.Disallow)]
public sealed record FocusedTextField(DesktopFrame Frame, DesktopFrame? Caret, bool IsSecure);

/// <summary>What the desktop has to say about the field being typed into — server to phone.</summary>
[JsonUnmappedMemberHandling(JsonUnmappedMemberHandling.Disallow)]
public sealed record TextFocusReport(PictureRect Frame, PictureRect? Caret, bool IsSecure, bool Reveals);

/// <summary>
/// From the places on the desktop to the places in the mirrored image.
///
/// A place is reported as where it is on the mirrored monitor — a fraction of it — so two devices whose
/// images differ in size agree about it, because a fraction of one is the same place on the other.
/// </summary>
public static class TextFocusPlacement
{
    /// <summary>How close a tap may be to the field's edge and still count as a tap on it.</summary>
    public const double RevealMargin = 8;

    /// <summary>
    /// What the phone should know about the focused field just now, or nothing at all: <paramref name="field"/>
    /// and <paramref name="monitor"/> are both upper-left-relative device points, <paramref name="tap"/>
    /// is where the finger came down as a fraction of <paramref name="monitor"/>, and the answer is the
    /// field and its caret clipped to <paramref name="monitor"/> and given as fractions of it. Nothing when
    /// the monitor is empty or the field lies outside it.
    ///
    /// Reveals is set when the tap came down on the field itself, within <see cref="RevealMargin"/> of it.
    /// </summary>
    public static TextFocusReport? Report(FocusedTextField field, DesktopFrame monitor, PicturePoint? tap)
    {
        // Fractions of an empty monitor would be meaningless, so there is nothing to report.
        if (monitor.Width <= 0 || monitor.Height <= 0) return null;
        if (field.Frame.ClippedTo(monitor) is not { } frame) return null;

        // The tap fraction is mapped back to desktop points against the unclipped field. For
        // example, with monitor X 100 and width 1000, a tap at 0.5 lands at 600.
        var reveals = tap is { } tapPoint && field.Frame.Contains(
            new DesktopPosition(monitor.X + tapPoint.X * monitor.Width, monitor.Y + tapPoint.Y * monitor.Height),
            RevealMargin);

        // A caret off the monitor becomes null while the field is still reported.
        return new TextFocusReport(
            frame.FractionOf(monitor),
            field.Caret?.ClippedTo(monitor)?.FractionOf(monitor),
            field.IsSecure,
            reveals);
    }
}

/// <summary>
/// What to put on the wire now, given what was last sent and what is being asked about.
/// </summary>
public abstract record TextFocusStep
{
    /// <summary>
    /// The private constructor keeps the step kinds limited to the three nested records.
    /// </summary>
    private TextFocusStep() { }

    public sealed record Send(TextFocusReport? Report) : TextFocusStep;

    /// <summary>Say nothing, and come back at <paramref name="Until"/> to say it.</summary>
    public sealed record Hold(MonotonicInstant Until) : TextFocusStep;

    public sealed record Nothing : TextFocusStep;
}

/// <summary>
/// The throttle: what is allowed to go to the phone, none closer than
/// <see cref="TextFocusOutbox.Interval"/> apart.
///
/// Reports are compared without <c>Reveals</c>: an unchanged report goes out again only when it reveals
/// and a tap is still waiting for its reveal. A held report that reveals keeps revealing when the report
/// replacing it is about the same field.
/// </summary>
public sealed class TextFocusOutbox
{
    /// <summary>The most often a new report may go out.</summary>
    public static readonly TimeSpan Interval = TimeSpan.FromMilliseconds(100);

    private TextFocusReport? sent;
    private MonotonicInstant? sentAt;

    private bool isHolding;
    private TextFocusReport? held;

    private bool awaitsReveal;

    /// <summary>A tap asks for a reveal, once, until a report that reveals is sent.</summary>
    public void Tapped() => awaitsReveal = true;

    public TextFocusStep Offer(TextFocusReport? report, MonotonicInstant now)
    {
        // A reveal already held for a field survives a newer report about the same field, so a
        // replacement report does not drop a tap's reveal before it is sent.
        if (isHolding && held?.Reveals == true && report is not null && Field(report) == Field(held))
            report = report with { Reveals = true };

        // Reveals is ignored here, and two nulls count as equal, so repeated "no field" offers
        // after a null was sent produce Nothing.
        if (Field(report) == Field(sent))
        {
            // Nothing new for the phone, unless a tap is still waiting for its reveal.
            if (report is not { Reveals: true } || !awaitsReveal)
            {
                // Anything held is dropped because the latest offer already matches what the phone
                // has, so sending the held report would move the phone backwards.
                isHolding = false;
                held = null;
                return new TextFocusStep.Nothing();
            }
        }

        // A later offer inside the interval replaces any earlier held one, so only the newest goes
        // out. For example, sent at 1000 ms and offered at 1040 ms gives Hold until 1100 ms.
        if (sentAt is { } last && now < last + Interval)
        {
            isHolding = true;
            held = report;
            return new TextFocusStep.Hold(last + Interval);
        }

        return SendNow(report, now);
    }

    /// <summary>
    /// A call before the interval has passed, or with nothing held, is a no-op. The held report may
    /// be null, and then sending it clears the phone.
    /// </summary>
    public TextFocusStep Release(MonotonicInstant now)
        => isHolding && sentAt is { } last && now >= last + Interval
            ? SendNow(held, now)
            : new TextFocusStep.Nothing();

    /// <summary>The places and the mask are what is compared; somebody asking is not.</summary>
    private static TextFocusReport? Field(TextFocusReport? report)
        => report is null ? null : report with { Reveals = false };

    private TextFocusStep SendNow(TextFocusReport? report, MonotonicInstant now)
    {
        sent = report;
        sentAt = now;
        isHolding = false;
        held = null;
        // Only a report that reveals settles the tap. A non-revealing send leaves the tap waiting.
        if (report?.Reveals == true) awaitsReveal = false;
        return new TextFocusStep.Send(report);
    }
}
