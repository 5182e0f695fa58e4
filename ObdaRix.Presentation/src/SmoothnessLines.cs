using System.Globalization;
using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Text;

namespace ObdaRix.Presentation;

/// <summary>
/// What the window says about a picture check, as one complete card, turned
/// into the words a person reads. All in this presentation layer: the grid is
/// told nothing of how the measurement is explained, and only words a person
/// reads live here. The decisions behind them - whether the test mayn't start,
/// whether what came back is what was asked, what the result means, and what to
/// try - are all made in <see cref="DisplaySmoothness"/> and
/// <see cref="SmoothnessPolicy"/>: here the words are only translated into the
/// window language, or filled into the rule.
/// </summary>
public sealed class SmoothnessLines
{
    // An owner, so these translate names and links into words: never the domain
    // itself, which keeps no words at all (only the terms written for the text).
    private readonly Words _words;

    private readonly StatusLines _lines;

    public SmoothnessLines(Words words, StatusLines lines)
    {
        _words = words;
        _lines = lines;
    }

    private SmoothnessText Text => _words.Smoothness;

    /// <summary>
    /// The test in words, for one monitor: an empty question before the first
    /// check, the account of a run in the middle of time passing, the verdict
    /// with its reading and its time afterwards (with what to try when it busts
    /// the link, the picture, or the smoothness), or what stopped before a
    /// verdict - the picture being taken from the display, a thing attached
    /// meanwhile, the measurement not having come out as asked, or switching
    /// picture off after a check. Not with the source's name, which the check
    /// box already says. `checkingOther` is the line naming what else is being
    /// measured, when something is - the card is then behind a wait, so the
    /// verdict's own time going by is not shown, and nothing of the old verdict
    /// stays either: it was for a picture no longer there.
    /// </summary>
    public ResultCard Card(
        DisplaySmoothness? smoothness, string displayName, string? checkingOther, DateTimeOffset now)
    {
        SmoothnessCheckState state = smoothness?.State ?? SmoothnessCheckState.NotChecked;

        // A running check with a Moving progress gets a determinate bar; any other running
        // progress falls through to the indeterminate one below.
        if (state is SmoothnessCheckState.Running { Progress: SmoothnessCheckProgress.Moving moving })
        {
            // Rounded up, so a last second shows before it is done and reads
            // "0 s", rather than hanging on "1 s" until it is.
            long secondLeft = (long)Math.Ceiling(moving.TimeLeft.TotalSeconds);

            return new ResultCard(
                Text.Running, Text.SecondsLeft(secondLeft), null, false, true, moving.Fraction);
        }

        // Progress is null here, which the card reads as the indeterminate bar, and the detail is
        // left empty.
        if (state is SmoothnessCheckState.Running)
        {
            // The seconds to come are not worked out yet; the test's own time
            // until they are does not move, which reads as nothing.
            return new ResultCard(Text.Running, "", null, false, true, null);
        }

        // Drawn only from the stored result and the given `now`, so redrawing the same state gives
        // the same card; only the warning flag depends on the verdict, set only for DoesNotHold.
        if (state is SmoothnessCheckState.Finished { Result: var result } && checkingOther is null)
        {
            // Always on its showing, so each check's is what is read: the
            // verdict is not re-made at the time the card is drawn from, which
            // drawing more often or with the clock read again, both, would turn
            // into a test that looks different each time.
            return new ResultCard(
                ResultLine(result),
                CheckedLine(result, now),
                Hint(result),
                result.Verdict == SmoothnessVerdict.Choppy,
                false,
                0);
        }

        if (state is SmoothnessCheckState.Interrupted { Interruption: var interruption })
        {
            // An interruption always draws as a warning, with no hint and no bar, whatever stopped
            // it.
            return new ResultCard(Text.Interrupted, Interruption(interruption, displayName), null, true, false, 0);
        }

        // A null smoothness reads as NotChecked and as unable to check, so a monitor with nothing
        // recorded asks for a picture rather than offering the test.
        return new ResultCard(
            Text.NotChecked, NotCheckedMessage(smoothness?.CanCheck ?? false, displayName, checkingOther), null, false, false, 0);
    }

    /// <summary>
    /// The send card's block for a state - its words and which button comes up
    /// with them, not the words of <see cref="ResultCard"/>: this is a second
    /// measurement, and `Card`'s name is what draws the window's own.
    /// </summary>
    public ShareView Share(SmoothnessShareState state)
    {
        // Order matters: each specific pattern sits before its general one (Shown before any
        // Sending, Offline before any Failed), since a switch takes the first match.
        return state switch
        {
            SmoothnessShareState.OfferState =>
                ShareView.None with { ShowsAsk = true },

            // The view's one sentence names this result, so telling whether it
            // is the one beside must be the same call as the one that sends it.
            SmoothnessShareState.Sending { Source: SmoothnessShareSource.Ask } =>
                ShareView.None with { ShowsAsk = true, IsSending = true },
            SmoothnessShareState.Sending =>
                ShareView.None with { ShowsButton = true, IsSending = true },
            SmoothnessShareState.ReadyState =>
                ShareView.None with { ShowsButton = true },
            SmoothnessShareState.SharedState =>
                ShareView.None with { IsShared = true },
            SmoothnessShareState.Failed { Reason: SmoothnessShareFailure.Offline } =>
                ShareView.None with { ShowsButton = true, Failure = Text.ShareOffline },
            SmoothnessShareState.Failed =>
                ShareView.None with { ShowsButton = true, Failure = Text.ShareUnavailable },
            _ => ShareView.None,
        };
    }

    /// <summary>
    /// The verdict with its reading and its max latency - one line, whether it
    /// is met or not: the surprise is what is read out, on a line holding only
    /// it, rather than the whole card going red with the reading kept. What the
    /// measurement was checked against goes on the checked line, not here. The
    /// colour and the window's own sentence about it are the grid's, not put
    /// here; the line's place holds it, with the card turned red.
    /// </summary>
    public string ResultLine(SmoothnessResult result)
    {
        SmoothnessMeasurement measurement = result.Measurement;
        int frames = measurement.WholeFramesPerSecond;

        // The cap only mattered for a rate kept down for advanced colour.
        string reading =
            result.Stream.Codec != CodecKind.Raw || result.Stream.IsFullColour
                ? Text.FramesOfCap(frames, result.TargetFrameRate.FramesPerSecond)
                : Text.FramesPerSecond(frames);

        // Capacity 2 is only a starting size; a latency makes it three.
        var details = new List<string>(2) { reading };

        // Zero drops has its own wording rather than a count of 0.
        details.Add(measurement.FramesDropped == 0
            ? Text.NoneDropped : Text.Dropped(measurement.FramesDropped));

        // A missing latency reading yields null and is left off, so the line has two details or
        // three.
        string? latency = _lines.WholeMilliseconds(measurement.Latency?.Median);
        if (latency is not null)
        {
            details.Add(latency);
        }

        return Text.VerdictLine(result.Verdict, details);
    }

    /// <summary>
    /// Away in time from where it was read from: a verdict saved on a monitor
    /// that was since switched off (later, at that time of day, on a day not
    /// recorded since) is still seen against today. The clock a minute later is
    /// not reason to write it again. What was then measured goes after the time,
    /// as where that picture was going - with anything other than the bar
    /// rebuilt - and colour, only when the test was of that
    /// (`Aiming at Full HD h.265 Lossless ultrawide · advanced RGB`).
    /// </summary>
    public string CheckedLine(SmoothnessResult result, DateTimeOffset now)
    {
        // Moved into the caller's offset first, so "same day" compares calendar dates as the user
        // sees them: a check at 23:30 UTC read at 01:00 in UTC+2 falls on the same local day.
        DateTimeOffset checkedAt = result.CheckedAt.ToOffset(now.Offset);
        // Same local day shows only the short time ("t"); any other day shows date and time ("g"),
        // both in the current culture.
        string when = checkedAt.Date == now.Date
            ? Text.CheckedAt(checkedAt.ToString("t", CultureInfo.CurrentCulture))
            : Text.CheckedOn(checkedAt.ToString("g", CultureInfo.CurrentCulture));

        var pieces = new List<string>(2) { _lines.LinkName(result.Stream.Link), _words.Quality.Named(result.Stream.Level) };
        if (result.Stream.IsFullColour)
        {
            pieces.Add(Text.FullColour);
        }

        // The time is the seed, so each piece is paired onto it in order: time, link, level, then
        // full colour when it applies.
        return pieces.Aggregate(when, _words.Catalog.Pair);
    }

    /// <summary>
    /// What to try when the result came back short, or `null`
    /// when there is nothing to try - the category result always, so that
    /// finding out is the same test whatever answered it. Coming out as asked
    /// but not keeping up is needing a lower rate or keeping frames from being
    /// lost - left off there, since the video setting is already low and the
    /// responsiveness one is the same as the quality; the bar is an encode that
    /// keeps up, and a video setting that already does is not the one to turn -
    /// and coming out away from what was asked means the link is the limit:
    /// what it could not carry (a setting, with that setting name), what it can,
    /// or a quicker link, guessed from what this device says it can carry
    /// rather than claimed.
    /// </summary>
    public string? Hint(SmoothnessResult result)
    {
        // What the manual said: one place to try, so nothing is guessed from
        // the measurement.
        if (result.Advice is { } advice)
        {
            // Advice from the result wins over any verdict, so even a holding result can carry a
            // hint.
            return Advice(advice);
        }

        // Without advice, a hint is given only for a Marginal verdict; a held or failed one gets
        // none.
        if (result.Verdict != SmoothnessVerdict.MostlySmooth)
        {
            return null;
        }

        // Worked out before the switch because only the WithinBudget case uses it, and that case
        // is skipped when no budget comes back.
        string? latency = _lines.WholeMilliseconds(SmoothnessPolicy.LatencyBudget(result.Stream));

        switch (result.Shortfall)
        {
            case SmoothnessShortfall.FrameRate:
                return Text.NeedsFrameRate(result.TargetFrameRate.FramesPerSecond);
            case SmoothnessShortfall.Dropped:
                return Text.NeedsNoDrops;
            // When the budget has no whole-millisecond form this case does not match and the
            // method returns null.
            case SmoothnessShortfall.Latency when latency is not null:
                return Text.NeedsLatency(latency);
        }

        // Any other shortfall, or none, gives no hint.
        return null;
    }

    /// <summary>
    /// Which setting names a manual answers - only one, so guessing is the
    /// manual's job too, and a link none of these names asks to be looked into
    /// rather than a guessed other setting. The names are the window's own, for
    /// a change made under them. Turning off the picture's quality changes what
    /// the picture is, and with it whether its own check can run, so the name
    /// goes with the instruction rather than another link being chosen instead.
    /// </summary>
    private string Advice(SmoothnessAdvice advice)
    {
        // An advice value not listed falls back to the general suggestion to try lower.
        return advice switch
        {
            SmoothnessAdvice.LowerQuality => Text.TryLevel(_words.Quality.Named(QualityLevel.Low)),
            SmoothnessAdvice.StandardColour => Text.TryStandardColour(_words.Settings.Advanced),
            SmoothnessAdvice.PreferThunderbolt => Text.TryPreferThunderbolt(_words.Settings.PreferThunderbolt, _words.Settings.Connection),
            SmoothnessAdvice.PreferredConnection => Text.TryPreferredConnection(_words.Settings.PreferredConnection, _words.Settings.Advanced),
            _ => Text.TryLower,
        };
    }

    /// <summary>
    /// What the measurement stopped for - only what that was while it was
    /// running, the card being read from then, not a later one off the window
    /// being busy with something else.
    /// </summary>
    private string Interruption(SmoothnessInterruption interruption, string displayName)
    {
        // An interruption not listed reads as nothing having been measured.
        return interruption switch
        {
            SmoothnessInterruption.PictureLost => Text.PictureLost(displayName),
            SmoothnessInterruption.StreamChanged => Text.StreamChanged,
            SmoothnessInterruption.PatternNotShown => Text.PatternNotShown(displayName),
            SmoothnessInterruption.Mirrored => Text.Mirrored(displayName),
            _ => Text.NothingMeasured,
        };
    }

    /// <summary>
    /// The result before this app's own check ran, or still cannot: if the
    /// picture is not the one being shown - off (the reason it cannot run
    /// either), or showing the same thing at another rate, which the measurement
    /// would be of the wrong stream - for want of a picture, so the hint is the
    /// same as while one is attached; a test arriving while another is busy says
    /// so rather than waiting on it; otherwise it is told this monitor has not
    /// been checked yet, and what checking involves (the app's measurement, next
    /// to the reading).
    /// </summary>
    private string NotCheckedMessage(bool canCheck, string displayName, string? checkingOther)
    {
        // Another running check takes precedence over whether this monitor could be checked.
        if (checkingOther is not null)
        {
            return Text.OtherRunning(checkingOther);
        }

        return canCheck ? Text.NotCheckedMessage(displayName) : Text.NeedsPicture(displayName);
    }
}
