using System;

namespace ObdaRix.Domain;

/// <summary>
/// The glanceable connection verdict, decided from loss alone — never from the age of anyone's last frame. A healthy
/// practice is silent: no frame moves when there is nothing to draw, so silence on the channel means nothing. Loss is
/// the honest signal. The verdict appears once the loss rate rises above <see cref="StartsAbovePerSecond" />, holds
/// while it stays at or above <see cref="EndsBelowPerSecond" />, and leaves only after the loss has stayed below that
/// for <see cref="CalmSpan" />, so it does not blink on and off at the line.
/// </summary>
public sealed class FrameLossWatch
{
    /// <summary>A window's frame shortfall counts as genuine loss above this rate — comfortably above a bad
    /// link's background misses, safely below a visible gap.</summary>
    public const double StartsAbovePerSecond = 1;

    /// <summary>… and the verdict only starts to go once the rate has dropped below this again — never chatters
    /// at the line.</summary>
    public const double EndsBelowPerSecond = 0.5;

    /// <summary>The loss figure is only counted over a span longer than this — a half-second sliver otherwise reads
    /// as tens of frames per second from one stalled frame landing in it.</summary>
    public static readonly TimeSpan CountedSpan = TimeSpan.FromSeconds(2);

    /// <summary>How long the loss must stay absent before the verdict leaves the user — the networking doc's rule
    /// for every connection change: level-triggered, and slow to leave.</summary>
    public static readonly TimeSpan CalmSpan = TimeSpan.FromSeconds(3);

    /// <summary>How long the computer's own loss figure counts after a report: far longer than between a loss
    /// episode's reports, far shorter than a "trouble" episode's.</summary>
    public static readonly TimeSpan ReportLifetime = TimeSpan.FromSeconds(10);

    /// <summary>
    /// Null means no verdict is shown; otherwise it holds the lost frames per second last shown,
    /// always at least one.
    /// </summary>
    private int? stated;
    private MonotonicInstant? calmSince;
    private MonotonicInstant? judgedAt;

    /// <summary>The frame-shortfall rate a measured wait of <paramref name="span"/> shows `frames` failed attempts over,
    /// or null while the wait is not yet longer than <see cref="CountedSpan" /> — its first frame (or a lull) must not
    /// dress a dozen frames in a huge rate. This is the one measurement both cameras word their loss with, so the line
    /// the computer reports (<see cref="Combined" />) can be the line the user reads.</summary>
    public static double? Rate(long frames, TimeSpan span) =>
        span > CountedSpan ? Math.Max(frames, 0L) / span.TotalSeconds : null;

    /// <summary>Both link directions' counted rates as the one line the user reads, or null when neither is trusted —
    /// one direction's undercount (<see cref="DisplayCamera.UncountedFramesSinceLastFrame" />) must not hide the other's
    /// loss, so an uncounted side contributes nothing.</summary>
    public static double? Combined(double? computer, double? display) =>
        computer is null && display is null ? null : (computer ?? 0) + (display ?? 0);

    /// <summary>Feeds the measured loss (<see cref="Combined" />) in <paramref name="lostPerSecond" />, or null when
    /// nothing was counted, and returns the lost frames per second to show, or null when there is no verdict.</summary>
    public int? Judge(double? lostPerSecond, MonotonicInstant now)
    {
        // A gap this long since the last call means there was no evidence while it passed, so the old verdict can
        // no longer be *sustained* loss: start fresh rather than let a seconds-old verdict bridge all of it.
        if (judgedAt is { } last && now - last > CalmSpan)
        {
            // A call after more than three seconds of silence drops the verdict before this call's
            // loss is weighed, so it must come first; a high rate now starts a fresh verdict.
            End();
        }

        judgedAt = now;

        // The verdict starts above the first line and holds while the loss stays at or above the second one.
        double lost = lostPerSecond ?? 0;
        // The verdict starts only above one per second but holds down to half a loss per second,
        // so a rate hovering near one keeps a verdict it already has rather than blinking it on
        // and off.
        if (lost > StartsAbovePerSecond || stated is not null && lost >= EndsBelowPerSecond)
        {
            calmSince = null;
            // Rounding can drop a held rate below one; for example 0.6 rounds to 1 but 0.4 would
            // round to 0, so the old figure is kept rather than showing zero lost frames.
            double rounded = Math.Round(lost);
            // Clamping to int.MaxValue keeps an enormous rate from overflowing the cast.
            stated = rounded >= 1
                ? (int)Math.Min(rounded, int.MaxValue)
                : stated;
        }
        else if (stated is not null)
        {
            // The loss is gone: the verdict leaves once it has stayed gone for the calm span.
            calmSince ??= now;
            // The calm clock starts at the first quiet call and is cleared by any lossy call, so
            // only an unbroken three seconds of quiet ends the verdict.
            if (now - calmSince.Value >= CalmSpan)
            {
                End();
            }
        }

        // Null input counts as zero loss, so calls with nothing counted still let a standing
        // verdict calm down and leave.
        return stated;
    }

    private void End()
    {
        stated = null;
        calmSince = null;
    }
}
