namespace ObdaRix.Domain;

/// <summary>
/// Closed set of sound states: the private constructor means only the nested records can derive
/// from it.
/// </summary>
public abstract record SoundFact
{
    public sealed record NotConnected(bool IsSwitchedOn) : SoundFact;
    public sealed record Off : SoundFact;
    public sealed record Starting : SoundFact;
    public sealed record On : SoundFact;
    public sealed record Unavailable(SoundUnavailableReason Reason) : SoundFact;

    /// <summary>
    /// Blocks derivation outside this record, so a switch over the five cases stays complete.
    /// </summary>
    private SoundFact() { }

    /// <summary>
    /// Reflects what the user asked for, not what plays: Starting and a switched-on NotConnected
    /// count as on.
    /// </summary>
    public bool IsOn => this is On or Starting or NotConnected { IsSwitchedOn: true };

    /// <summary>
    /// Classify the sound state. The checks run in order: the PC has no output, the display is
    /// not connected, the display does not share sound, the display cannot play, sending has
    /// failed, and only then the send loop's own state.
    /// </summary>
    /// <param name="canPlay">
    /// Whether the display can play sound, or null when unknown.
    /// </param>
    public static SoundFact Of(
        bool pcHasOutput,
        bool isGreeted,
        bool sharesSound,
        bool? canPlay,
        bool hasFailed,
        bool isSwitchedOn,
        bool isSending) =>
        !pcHasOutput ? new Unavailable(SoundUnavailableReason.PcHasNoOutput)
        : !isGreeted ? new NotConnected(isSwitchedOn)
        : !sharesSound ? new Unavailable(SoundUnavailableReason.DisplayNeedsUpdate)
        : canPlay == false ? new Unavailable(SoundUnavailableReason.DisplayCannotPlay)
        : hasFailed ? new Unavailable(SoundUnavailableReason.Failed)
        : isSending ? new On()
        : !isSwitchedOn ? new Off()
        : new Starting();
}
