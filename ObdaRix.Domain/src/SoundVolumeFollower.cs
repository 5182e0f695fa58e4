namespace ObdaRix.Domain;

/// <summary>
/// Decides whether this display may follow the sound output's volume or change level,
/// with failure isolation, debouncing, and per-display echo suppression.
/// Pure logic; all timing is pushed in.
/// </summary>
public sealed class SoundVolumeFollower
{
    /// <summary>How many written levels are kept as expected echoes; the oldest is dropped
    /// beyond that.</summary>
    private const int PendingEchoes = 4;

    private readonly List<SoundVolume> echoes = [];
    private AdjustmentPacing<SoundVolume> pacing = new();

    /// <summary>The level last read from the sound output, the baseline for "this
    /// report is a change made elsewhere."</summary>
    private SoundVolume? output;

    /// <summary>The level after the last write sent, for suppressing the readings the
    /// display repeats before it has taken a later one.</summary>
    private SoundVolume? written;

    /// <summary>Whether the level and mute may be followed. False while the start is being
    /// established.</summary>
    private bool isConfirmed;

    /// <summary>Where the start settled, while it is still being reached.</summary>
    private SoundVolume? start;

    /// <summary>What the display last reported about whether it can set the level and the
    /// mute.</summary>
    private (bool CanSetLevel, bool CanSetMute)? settable;

    /// <summary>The level the display is to be asked for on the next connected observation.</summary>
    private SoundVolume? wanted;

    /// <summary>The millisecond at which the work in hand must be looked at again.</summary>
    public MonotonicInstant? NextWake => this.pacing.NextWake;

    /// <summary>Records a reported level and carries the work in hand forward.</summary>
    /// <param name="report">The level the display reported; null while it cannot.</param>
    /// <param name="current">The sound output's level, or null while it is detached.</param>
    /// <param name="isConnected">Whether a session is established, since a jump may not
    /// reach a display still connecting.</param>
    /// <param name="now">The present as monotonic milliseconds.</param>
    /// <returns>What to send on, as null components.</returns>
    public SoundVolumeActions Observe(
        DisplayVolumeReport? report, SoundVolume? current, bool isConnected, MonotonicInstant now)
    {
        // The previous reading is kept so that only a change between two consecutive readings
        // counts as an output change; the first reading after a gap never does.
        var previousOutput = this.output;
        this.output = current;

        // Without both a display reading and an attached output there is nothing to compare, so
        // all state is dropped and the next pair starts afresh.
        if (report is not { Volume: { } reported } || current is not { } output)
        {
            this.StopFollowing();
            return default;
        }

        // Runs before the start is settled, so a settability change in this same report is taken
        // into account by Begin below.
        this.RestartOnNewSettability((report.CanSetLevel, report.CanSetMute));
        if (previousOutput is { } earlier && output != earlier)
        {
            // Echo matching happens before Begin and before the nudge below, so a returning echo
            // is consumed instead of being read as a change made elsewhere.
            this.OutputChanged(output);
        }

        // Once both readings are in, the start is decided ahead of any following.
        if (this.start is null && !this.isConfirmed)
        {
            this.Begin(reported, output, report);
        }

        SoundVolume? setLevel = null;

        if (isConnected)
        {
            if (this.wanted is { } due)
            {
                // A wanted level goes through pacing rather than straight out, so rapid output
                // changes are spaced rather than each sent at once.
                setLevel = this.pacing.Choose(due, now);
            }

            // Cleared even when pacing held it back, because pacing now owns the level; outside a
            // session it is kept for the next connected observation.
            this.wanted = null;

            setLevel ??= this.pacing.SendDue(now);
        }

        // A settled pacing round is replaced with a fresh one, which lets the nudge branch below
        // act again once no paced change is in hand.
        if (this.pacing.Chosen is not null && this.pacing.IsSettled(now))
        {
            this.pacing = new();
        }

        // The target is the start while it is being reached, otherwise the display's reading.
        var level = this.start ?? reported;
        SoundVolume? nudgedTo = null;

        // Matches rather than equality is used to compare output and target, so a reading that
        // only nearly equals the start still confirms.
        if (!this.isConfirmed && output.Matches(level))
        {
            // The output has reached the start: following may begin.
            this.isConfirmed = true;
            this.start = null;
        }
        else if (isConnected && (!this.isConfirmed || this.pacing.Chosen is null)
                 && !output.Matches(level) && this.written != level)
        {
            // Unless a paced change is in hand, the output is moved to the target once,
            // and the write is remembered as an expected echo.
            nudgedTo = level;
            this.written = level;
            this.echoes.Add(level);
            // With more than four writes outstanding the oldest is dropped, as its echo is taken
            // to be lost.
            if (this.echoes.Count > PendingEchoes)
            {
                this.echoes.RemoveAt(0);
            }
        }

        return new(nudgedTo, setLevel);
    }

    /// <summary>Records that a write the sender could not hand to the transport,
    /// so the answer it never gets is not taken for the stream's echo.</summary>
    public void WriteFailed()
    {
        if (this.echoes.Count > 0)
        {
            // The most recent write is the one that failed, so only the last expected echo is
            // removed.
            this.echoes.RemoveAt(this.echoes.Count - 1);
        }

        this.written = null;
    }

    /// <summary>Takes an output change that matches a pending write as its echo; otherwise
    /// forgets the echoes and, once confirmed, asks the display for the new level.</summary>
    private void OutputChanged(SoundVolume current)
    {
        // An echo may arrive after earlier ones were skipped, so it and everything older are
        // removed together.
        var position = this.echoes.FindIndex(value => value.Matches(current));
        if (position >= 0)
        {
            this.echoes.RemoveRange(0, position + 1);
            return;
        }

        // A change that matches no pending write came from elsewhere, so older expected echoes are
        // no longer trusted.
        this.echoes.Clear();
        this.written = null;
        // Before confirmation the start is still being reached, so a change made elsewhere is not
        // passed on to the display.
        if (this.isConfirmed)
        {
            this.wanted = current;
        }
    }

    /// <summary>Settles the start: the display's level and mute where the display can set
    /// them, the output's otherwise, and asks the display for it when it differs from what
    /// the display reports.</summary>
    private void Begin(SoundVolume reported, SoundVolume current, DisplayVolumeReport report)
    {
        // Example: a display that can set its level but not its mute, reporting 0.5 unmuted
        // against an output at 0.8 muted, starts at 0.5 muted and is asked for that.
        var start = new SoundVolume(
            report.CanSetLevel ? reported.LevelMillionths : current.LevelMillionths,
            report.CanSetMute ? reported.IsMuted : current.IsMuted);

        this.start = start;
        if (start != reported)
        {
            this.wanted = start;
        }
    }

    /// <summary>Discards an unfinished decision when the display's reported settability
    /// changes.</summary>
    private void RestartOnNewSettability((bool CanSetLevel, bool CanSetMute) next)
    {
        // The first report only records settability; only a change from a known earlier value
        // restarts the decision.
        if (this.settable is { } previous && previous != next)
        {
            this.isConfirmed = false;
            this.start = null;
        }

        this.settable = next;
    }

    /// <summary>Forgets everything, for when there is nothing left to follow.</summary>
    private void StopFollowing()
    {
        this.pacing = new();
        this.echoes.Clear();
        this.written = null;
        this.isConfirmed = false;
        this.start = null;
        this.settable = null;
        this.wanted = null;
    }
}
