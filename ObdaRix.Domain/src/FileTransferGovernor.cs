namespace ObdaRix.Domain;

public sealed class FileTransferGovernor
{
    private FilesLinkBudget budget;
    private long rawFrames;
    private PictureBeat? baseline;
    private long? baselineWireP95;
    private bool movedThisWindow;
    private bool movedLastWindow;
    private bool movedSinceReport;
    private bool pressuredLastWindow;
    private bool yieldedThisWindow;
    private bool waitedThisWindow;
    private bool waitedLastWindow;
    private bool isHeld;
    private MonotonicInstant pausedUntil;
    private double tokens;
    private double shortfall;
    private MonotonicInstant? refilledAt;

    public FileTransferGovernor(FilesLinkBudget budget)
    {
        this.budget = budget;
        // Starts at StartRate unless the link's ceiling is already lower.
        Allowance = BitRate.Min(Ceiling, StartRate);
    }

    public static readonly BitRate Floor = BitRate.MegabitsPerSecond(8);
    public static readonly BitRate StartRate = BitRate.MegabitsPerSecond(32);
    public static readonly BitRate RawCap = BitRate.GigabitsPerSecond(2);
    public static readonly TimeSpan BeatWindow = TimeSpan.FromSeconds(2);
    public static readonly TimeSpan LongPause = TimeSpan.FromSeconds(10);

    private static readonly BitRate Growth = BitRate.MegabitsPerSecond(8);
    private static readonly BitRate UnmeasuredLink = BitRate.MegabitsPerSecond(100);
    private static readonly BitRate UnmeasuredThunderbolt = BitRate.GigabitsPerSecond(2);
    private const double LinkShare = 0.7;
    private const double WaitedShareMargin = 0.05;
    private static readonly TimeSpan BucketDepth = TimeSpan.FromMilliseconds(100);
    private static readonly TimeSpan BucketDepthBesideRaw = TimeSpan.FromMilliseconds(10);
    private static readonly TimeSpan ReadWindow = TimeSpan.FromMilliseconds(50);
    public const int ReadBytes = 1 << 20;
    public const int ChunkBytes = 256 * 1024;
    public const int MostReadsInFlight = 8;

    /// <summary>
    /// What this link can spare for files: a fraction of the measured link, less the picture's
    /// own load and the raw frames admitted, never below <see cref="Floor"/>.
    /// </summary>
    public BitRate Ceiling => CeilingOf(budget, rawFrames);

    /// <summary>What the governor grants right now; starts at <see cref="StartRate"/>, never above the ceiling.</summary>
    public BitRate Allowance { get; private set; }

    /// <summary>How many beat windows were reported as waiting.</summary>
    public int WaitingWindows { get; private set; }

    /// <summary>
    /// Of the waiting windows, how many the governor held files back in.
    /// </summary>
    public int YieldedWindows { get; private set; }

    public int Pauses { get; private set; }

    /// <summary>
    /// How many reads the allowance justifies in flight at once: what the link moves in one read
    /// time of it, from one up to <see cref="MostReadsInFlight"/>.
    /// </summary>
    public int ReadsInFlight => (int)Math.Clamp(Allowance.BitsPerSecond / 8.0 * ReadWindow.TotalSeconds / ReadBytes, 1, MostReadsInFlight);

    /// <summary>
    /// True when a take was refused for lack of allowance this window or the last.
    /// </summary>
    public bool HoldsBackContent => waitedThisWindow || waitedLastWindow;

    /// <summary>
    /// A share of the link less the picture's load and what admitted raw frames take, never below
    /// <see cref="Floor"/>; beside raw it is capped at <see cref="RawCap"/>.
    /// </summary>
    public static BitRate CeilingOf(FilesLinkBudget budget, long rawFrames)
    {
        var link = budget.Measured
            ?? (budget.Link == LinkKind.Thunderbolt ? UnmeasuredThunderbolt : UnmeasuredLink);
        // Admitted raw frames per beat window turned into bits per second; negative counts count
        // as none.
        var raw = (long)Math.Round(1.0 * budget.RawFrameBits * Math.Max(0, rawFrames) / BeatWindow.TotalSeconds);
        // E.g. 100 Mbit/s link gives 70, less 40 picture and 10 raw leaves 20 Mbit/s for files.
        var whatFilesMayTake = new BitRate((long)Math.Round(LinkShare * link.BitsPerSecond)
            - budget.Picture.BitsPerSecond - raw);
        var ceiling = whatFilesMayTake > Floor ? whatFilesMayTake : Floor;
        return budget.IsRaw ? BitRate.Min(ceiling, RawCap) : ceiling;
    }

    public void Follow(FilesLinkBudget budget)
    {
        this.budget = budget;
        // A new budget can only lower the allowance here; growth happens in Beat.
        Allowance = BitRate.Min(Allowance, Ceiling);
    }

    public void Hold(bool held) => isHeld = held;

    public bool IsHeld => isHeld;

    /// <summary>True when the method is allowed to move more data right now. Holding always wins; a prioritized method ignores the pause.</summary>
    public bool MayMove(MonotonicInstant now, bool prioritized = false) =>
        !isHeld && (prioritized || now >= pausedUntil);

    /// <summary>
    /// Refills by elapsed time and grants up to <paramref name="bytes"/>. A prioritized method is
    /// granted at once unless held.
    /// </summary>
    public bool TryTake(int bytes, MonotonicInstant now, bool prioritized = false)
    {
        // Prioritized bytes skip the bucket and the pause, take no tokens, but still count as
        // moved for pressure checks.
        if (prioritized && !isHeld)
        {
            movedThisWindow = true;
            movedSinceReport = true;
            return true;
        }

        var depth = budget.IsRaw ? BucketDepthBesideRaw : BucketDepth;
        // The bucket holds at least one request, so a read larger than the depth can still pass
        // once it fills.
        var capacity = Math.Max(Allowance.BitsPerSecond / 8.0 * depth.TotalSeconds, bytes);
        var elapsed = refilledAt is { } refilled
            ? Math.Max(0, (now - refilled).TotalSeconds)
            : capacity * 8 / Math.Max(1, Allowance.BitsPerSecond);
        // Tokens refill even while paused or held, up to capacity.
        tokens = Math.Min(capacity, tokens + elapsed * Allowance.BitsPerSecond / 8);
        refilledAt = now;

        if (!MayMove(now))
        {
            yieldedThisWindow = true;
            return false;
        }

        // Shortfall is kept for Wait to turn into a delay.
        shortfall = Math.Max(0, bytes - tokens);
        if (shortfall > 0)
        {
            waitedThisWindow = true;
            return false;
        }

        tokens -= bytes;
        movedThisWindow = true;
        movedSinceReport = true;
        return true;
    }

    /// <summary>How long to wait for the bytes refused, or for the pause to run out, whichever is later.</summary>
    public TimeSpan Wait(MonotonicInstant now)
    {
        var byPacing = pausedUntil - now;
        // Uses the shortfall of the last refused take; after a pause it may be stale but the pause
        // term usually dominates.
        var byBandwidth = TimeSpan.FromSeconds(shortfall * 8 / Math.Max(1, Allowance.BitsPerSecond));
        return byPacing > byBandwidth ? byPacing : byBandwidth;
    }

    /// <summary>
    /// Adjusts the allowance once per beat window: halves it and pauses when the picture shows
    /// pressure against its calm baseline, grows it when files moved without pressure.
    /// </summary>
    public void Beat(PictureBeat window, bool waiting, MonotonicInstant now)
    {
        rawFrames = window.Admitted;
        // Ceiling is recomputed with this window's raw frames before any growth.
        Allowance = BitRate.Min(Allowance, Ceiling);

        if (waiting)
        {
            WaitingWindows++;
            if (yieldedThisWindow || !MayMove(now))
            {
                YieldedWindows++;
            }
        }

        // Movement last window counts too, since its effect on the picture can show a window
        // later.
        if ((movedThisWindow || movedLastWindow) && baseline is { } calm && IsPressured(window, calm))
        {
            Pressure(now);
        }
        else
        {
            pressuredLastWindow = false;
            // Only a window in which nothing moved becomes the calm baseline.
            if (!movedThisWindow)
            {
                baseline = window;
            }
            else
            {
                // Growth is 1.5x plus 8 Mbit/s, e.g. 32 becomes 56, always capped at the ceiling.
                Allowance = BitRate.Min(Ceiling, new BitRate((long)(1.5 * Allowance.BitsPerSecond) + Growth.BitsPerSecond));
            }
        }

        // The first window seeds the baseline even if files moved in it.
        baseline ??= window;
        movedLastWindow = movedThisWindow;
        movedThisWindow = false;
        yieldedThisWindow = false;
        waitedLastWindow = waitedThisWindow;
        waitedThisWindow = false;
    }

    /// <summary>Compares the reported wire time against the baseline taken while nothing moved.</summary>
    public void Report(TimeSpan wireP95, MonotonicInstant now)
    {
        var micros = (long)wireP95.TotalMicroseconds;
        // Wire time reported with no movement since the last report becomes the calm baseline.
        if (!movedSinceReport)
        {
            baselineWireP95 = micros;
            return;
        }
        movedSinceReport = false;

        // Pressure needs both 1.5x and 2 ms over calm, so tiny baselines do not trip on jitter.
        if (baselineWireP95 is { } calm && micros > 1.5 * calm && micros > calm + 2_000)
        {
            Pressure(now);
        }
    }

    private static bool IsPressured(PictureBeat window, PictureBeat calm) =>
        window.LostToLink > 0 ||
        window.LinkBusySkips > calm.LinkBusySkips ||
        window.WaitedShare > calm.WaitedShare + WaitedShareMargin;

    private void Pressure(MonotonicInstant now)
    {
        var halved = new BitRate(Allowance.BitsPerSecond / 2);
        Allowance = halved > Floor ? halved : Floor;
        // A second pressured window in a row pauses for LongPause instead of one beat window.
        pausedUntil = now + (pressuredLastWindow ? LongPause : BeatWindow);
        pressuredLastWindow = true;
        // Empties the bucket so the halved rate applies at once.
        tokens = 0;
        Pauses++;
    }
}
