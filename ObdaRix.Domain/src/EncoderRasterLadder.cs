namespace ObdaRix.Domain;

/// <summary>
/// One encoder's load over a window it was fed frames across. The ladder refuses a window too sparse
/// to tell load from idle.
/// </summary>
public sealed record EncoderLoadWindow(
    TimeSpan Period,
    int FramesEncoded,
    TimeSpan? EncodeMedian,
    int EncodesInFlight,
    PixelSize Raster,
    FrameRate FrameRate,
    bool IsIdle);

/// <summary>Which way the ladder moved: up to a sharper rung, or down to a cheaper one.</summary>
public enum RasterStep
{
    Down,
    Up,
}

/// <summary>
/// One decision to re-raster. <paramref name="EncodesInFlight"/> is alongside the median rather than
/// netted into it because they are different figures: the median is how long one encode takes,
/// in-flight is how many ran at once in this window.
/// </summary>
public sealed record RasterChange(
    RasterStep Step,
    TimeSpan EncodeMedian,
    int EncodesInFlight,
    TimeSpan FrameInterval);

/// <summary>
/// How the compressed path spends pixels: one rung is one step in <see cref="Shares"/>, deeper rungs
/// cheaper, and the rung's raster follows from the budget rather than stored beside it. Sustained
/// overload steps the ladder down, sustained room steps it back up, and <see cref="EncoderFailed"/>
/// steps it down at once.
/// </summary>
public sealed class EncoderRasterLadder
{
    /// <summary>The rungs' share of the budget's raster, most to least.</summary>
    private static readonly (int Numerator, int Denominator)[] Shares = [(1, 1), (3, 4), (5, 8), (1, 2)];

    /// <summary>The rung with the lowest raster, and so the one the steps bottom out on.</summary>
    public static int LowestRung => Shares.Length - 1;

    /// <summary>The raster rule and panel the current rungs were chosen for; a different one starts the ladder over.</summary>
    private System.ValueTuple<CompressedRasterRule?, DisplayPanel>? budget;

    /// <summary>The sharpest rung the ladder may climb back to.</summary>
    private int highestAllowedRung;

    // What limited the link last, so a different codec is read as a fresh start rather than remembered on.
    private CodecKind? limitedBy;
    private int overloadedInARow;
    private int roomyInARow;

    // Whether the last move was a climb, so a step straight back down locks out the rung it climbed to.
    private bool lastStepWasUp;

    /// <summary>The rung the ladder currently sits on.</summary>
    public int Rung { get; private set; }

    /// <summary>A shallow copy of this ladder's state.</summary>
    public EncoderRasterLadder Copy() => (EncoderRasterLadder)MemberwiseClone();

    /// <summary>The deepest rung a link limit or a failing encoder has required.</summary>
    public int EncoderRung { get; private set; }

    /// <summary>The rung for this level and panel: the ladder's rung (or the encoder rung when motion need not stay smooth) when the budget matches, otherwise the full raster.</summary>
    public int RungFor(QualityLevel level, DisplayPanel panel, bool keepsMotionSmooth = true)
    {
        var budget = this.budget;
        var (raster, _) = Budget(level, panel);
        // A budget for another rule or panel means the stored rungs were chosen for a different
        // raster, so the full raster (rung 0) is reported instead.
        if (budget.HasValue && budget.Value == (raster, panel)) {
            return keepsMotionSmooth ? Rung : EncoderRung;
        }

        return 0;
    }

    /// <summary>
    /// Spends the window's reading, and names what it decided (null when it decided nothing). A rung needs
    /// two busy windows of sustained overload to step down and twelve quiet ones to step up; a hopelessly
    /// overloaded window steps down at once. While <paramref name="held"/>, only that last step is taken.
    /// </summary>
    public RasterChange Observe(EncoderLoadWindow window, QualityLevel level, DisplayPanel panel, bool held)
    {
        // Adopting first means a changed level or panel resets the rungs before this window is
        // judged against them.
        Adopt(Budget(level, panel));
        if (held) {
            Hold();
        }

        // Sparse windows are ignored: at 60 fps over 2 s, fewer than 60 frames encoded (half of
        // 120) means the median says nothing about pace.
        if (window.IsIdle || window.EncodeMedian is not { } median || median <= TimeSpan.Zero
                           || !window.FrameRate.IsValid || window.FramesEncoded < BusyWindowShare * window.Period.TotalSeconds * window.FrameRate.FramesPerSecond) {
            return null;
        }

        var interval = TimeSpan.FromSeconds(1.0 / window.FrameRate.FramesPerSecond);
        // Zero or negative in-flight counts are treated as one encode, so the division below never
        // divides by zero.
        var encodes = Math.Max(1, window.EncodesInFlight);
        RasterChange Change(RasterStep step) => new(step, median, encodes, interval);

        // Encodes running at once share the frame interval between them.
        var share = median / encodes / interval;
        var canGoDown = CanStepDown(Rung, window.Raster, panel);

        // An encode far past the frame interval has to get off this raster now.
        if (share > CollapsedShare && canGoDown) {
            // The collapse check runs before the held check, so a hopeless window steps down even
            // while the ladder is held.
            return Take(Change(RasterStep.Down));
        }

        if (held) {
            return null;
        }

        // Both counters reset on any window outside their band, so only consecutive windows count
        // towards a step.
        overloadedInARow = share > OverloadedShare ? overloadedInARow + 1 : 0;
        roomyInARow = share < RoomyShare ? roomyInARow + 1 : 0;
        if (overloadedInARow >= OverloadedWindows && canGoDown) {
            return Take(Change(RasterStep.Down));
        }

        // Climbing stops at highestAllowedRung, which a down step right after a climb raises to
        // lock out the rung that overloaded.
        if (roomyInARow >= RoomyWindows && Rung > highestAllowedRung) {
            return Take(Change(RasterStep.Up));
        }

        return null;
    }

    /// <summary>
    /// Holds the ladder at or below <paramref name="rung"/>, and remembers the codec that required it.
    /// </summary>
    public void Limit(int rung, QualityLevel level, DisplayPanel panel, CodecKind codec)
    {
        Adopt(Budget(level, panel));
        // The deepest link-driven rung any stream needs, never relaxed by another's better link.
        Rung = Math.Max(Rung, rung);
        EncoderRung = Math.Max(EncoderRung, rung);
        // The climb ceiling moves down with the limit so the ladder cannot climb back past it.
        highestAllowedRung = Math.Max(highestAllowedRung, rung);
        limitedBy = codec;
        Hold();
    }

    /// <summary>
    /// An encoder failed at this raster, so this takes a rung down now, and returns whether one moved so a
    /// repeating caller knows when it has hit the floor and should stop trying.
    /// </summary>
    public bool EncoderFailed(PixelSize raster, QualityLevel level, DisplayPanel panel, CodecKind preferred, bool keepsMotionSmooth)
    {
        Adopt(Budget(level, panel));
        // When motion need not stay smooth the failure is counted against the encoder rung rather
        // than the smooth-motion rung.
        var target = keepsMotionSmooth ? Rung : EncoderRung;
        if (!CanStepDown(target, raster, panel)) {
            return false;
        }

        // Limit also records the preferred codec, so Follow can later clear this if another codec
        // takes over.
        Limit(target + 1, level, panel, preferred);
        return true;
    }

    /// <summary>Starts the ladder over when a different codec is now preferred than the one that limited it.</summary>
    public void Follow(CodecKind preferred)
    {
        // A ladder never limited has no codec and so is never reset here.
        if (limitedBy is { } was && was != preferred) {
            Reset();
        }
    }

    /// <summary>Puts the ladder back on the encoder rung.</summary>
    public void Settle()
    {
        Rung = EncoderRung;
        highestAllowedRung = EncoderRung;
        lastStepWasUp = false;
        Hold();
    }

    /// <summary>
    /// The raster a rung renders at: its share of <paramref name="normal"/>, but when that falls below
    /// <paramref name="floor"/> pixels, the floor if it fits in the normal raster, otherwise the normal raster.
    /// </summary>
    public static PixelSize Raster(PixelSize normal, int rung, PixelSize floor)
    {
        var (numerator, denominator) = Shares[Math.Clamp(rung, 0, Shares.Length - 1)];
        // Integer division rounds down: 1921 wide at rung 1 gives 1440, not 1440.75.
        var proposed = new PixelSize(normal.Width * numerator / denominator, normal.Height * numerator / denominator);
        if (proposed.PixelCount >= floor.PixelCount) {
            return proposed;
        }

        // A floor larger than the normal raster itself would inflate it, so the normal raster stands instead.
        return floor.FitsIn(normal) ? floor : normal;
    }

    private static bool CanStepDown(int rung, PixelSize raster, DisplayPanel panel)
    {
        if (rung >= LowestRung) {
            return false;
        }

        // Stepping down only helps while the raster is still wider than the panel's surface.
        return raster.Width > panel.SurfaceSize.Width;
    }

    private static (CompressedRasterRule? Rule, DisplayPanel Panel) Budget(QualityLevel level, DisplayPanel panel) =>
        (CompressedLevelTable.Entry(level)?.Raster, panel);

    private void Adopt((CompressedRasterRule? Rule, DisplayPanel Panel) next)
    {
        if (budget == next) {
            return;
        }

        Reset();
        budget = next;
    }

    private void Reset()
    {
        budget = null;
        limitedBy = null;
        EncoderRung = 0;
        Settle();
    }

    private void Hold()
    {
        overloadedInARow = 0;
        roomyInARow = 0;
    }

    private RasterChange Take(RasterChange change)
    {
        if (change.Step == RasterStep.Down) {
            if (lastStepWasUp) {
                // Stepping down straight after a climb marks the climbed-to rung as too costly, so
                // the ladder stops one rung below it.
                highestAllowedRung = Rung + 1;
            }
            Rung++;
        } else {
            // Up steps are only taken while Rung is above highestAllowedRung, which is never below
            // zero, so Rung stays non-negative.
            Rung--;
        }

        lastStepWasUp = change.Step == RasterStep.Up;
        Hold();
        return change;
    }

    /// <summary>An encode near the whole interval or past it overloads its rung.</summary>
    public const double OverloadedShare = 0.9;

    /// <summary>Below this share an encoder has room to give a rung back.</summary>
    public const double RoomyShare = 0.4;

    /// <summary>A median past two intervals steps down at once, without waiting out the count.</summary>
    public const double CollapsedShare = 2.0;

    /// <summary>A window with less than this share of its frames done is too sparse, and its median is not the encoder's pace.</summary>
    public const double BusyWindowShare = 0.5;

    /// <summary>Busy windows to step down.</summary>
    public const int OverloadedWindows = 2;

    /// <summary>Quiet ones to step back up.</summary>
    public const int RoomyWindows = 12;

}
