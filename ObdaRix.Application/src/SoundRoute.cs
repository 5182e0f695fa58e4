using ObdaRix.Domain;
using ObdaRix.Wire;

namespace ObdaRix.Application;

/// <summary>
/// What the computer knows about one display's sound: whether they share it, the
/// sound connection, and the latest reports of the display.
/// </summary>
internal sealed class SoundRoute : MediaRoute
{
    /// <summary>
    /// Set only by a greeting, so it holds the value of the latest session.
    /// </summary>
    public bool SharesSound { get; private set; }

    /// <summary>The picture of this pairing reached the screen.</summary>
    public bool ShowsPicture { get; set; }

    /// <summary>The display's latest state report.</summary>
    public SoundState? State { get; set; }

    /// <summary>The display's latest volume report.</summary>
    public DisplayVolumeReport? Volume { get; set; }

    /// <summary>What the computer applied to the sending stream at the last write.</summary>
    public SoundLevel? AppliedLevel { get; set; }

    /// <summary>Whether the display says it can play the stream, if it has spoken.</summary>
    public bool? CanPlay => State is { } state ? state.Playback == "ready" : null;

    public void Greeted(EngineSession connection, LinkKind link, bool sharesSound)
    {
        Greeted(connection, link);
        SharesSound = sharesSound;
        // A new session must report its picture again before sound may start.
        ShowsPicture = false;
    }

    public override void Detach()
    {
        base.Detach();
        // After detaching, the next media gets its level written again, even if the value is
        // unchanged.
        AppliedLevel = null;
    }

    public override void Lost()
    {
        base.Lost();
        ShowsPicture = false;
        // The old state report is dropped, so CanPlay returns null until the display reports
        // again.
        State = null;
    }
}
