/*
 * Paces outgoing levels. Choose sends a level at once unless the last send was under 50 ms ago;
 * otherwise it keeps only the newest level as pending until SendDue releases it. IsSettled stays
 * false while a level is pending or for one second after the latest choice.
 */
namespace ObdaRix.Domain;

public sealed class AdjustmentPacing<TLevel>
    where TLevel : struct
{
    public static readonly TimeSpan SendInterval = TimeSpan.FromMilliseconds(50);

    public static readonly TimeSpan EchoHold = TimeSpan.FromSeconds(1);

    private MonotonicInstant? chosenAt;

    private MonotonicInstant? lastSentAt;

    private TLevel? unsent;

    public TLevel? Chosen { get; private set; }

    /// <summary>
    /// A pending send wins over the hold end, and the value is null before any choice.
    /// </summary>
    public MonotonicInstant? NextWake => this.NextSend ?? this.HoldEnds;

    private MonotonicInstant? NextSend => this.unsent is not null
        ? this.lastSentAt + SendInterval
        : null;

    private MonotonicInstant? HoldEnds => this.chosenAt + EchoHold;

    public TLevel? Choose(TLevel level, MonotonicInstant now)
    {
        this.Chosen = level;
        this.chosenAt = now;

        // Example: sent at 0 ms, chosen at 30 ms; 30 < 50, so SendDue returns the level from 50 ms
        // on.
        if (this.lastSentAt is { } lastSentAt && now < lastSentAt + SendInterval)
        {
            this.unsent = level;

            return null;
        }

        return this.Send(level, now);
    }

    public TLevel? SendDue(MonotonicInstant now)
    {
        return this.unsent is { } level && this.NextSend is { } due && now >= due
            ? this.Send(level, now)
            : null;
    }

    public bool IsSettled(MonotonicInstant now)
    {
        return this.unsent is null && (this.HoldEnds is not { } holdEnds || now >= holdEnds);
    }

    private TLevel Send(TLevel level, MonotonicInstant now)
    {
        this.unsent = null;
        this.lastSentAt = now;

        return level;
    }
}
