namespace ObdaRix.Domain;

/// <summary>
/// What a GIF of a recording is made of: how big the picture is, and that it is
/// short.
/// </summary>
public sealed record GifPlan(PixelSize Output)
{
    /// <summary>The longest recording a GIF is made of.</summary>
    public static readonly TimeSpan MaxLength = TimeSpan.FromSeconds(30);

    /// <summary>At most this many pixels across.</summary>
    public const int MaxWidth = 1280;

    /// <summary>The rate the frames play at.</summary>
    public const int FramesPerSecond = 15;

    /// <summary>The plan for a segment kept from a <paramref name="video"/> of the given size, at most <see cref="MaxWidth"/> wide.</summary>
    public static GifPlan For(PixelSize video) => new(RecordingPlan.Fit(video, MaxWidth));

    /// <summary>Whether a recording of <paramref name="length"/> fits <see cref="MaxLength"/>.</summary>
    public static bool Allows(TimeSpan length) => length <= MaxLength;

    /// <summary>
    /// How many frames of this rate a segment of <paramref name="length"/> is made
    /// of, at least one.
    /// </summary>
    public static int Ticks(TimeSpan length)
        => Math.Max(1, (int)Math.Ceiling(length.TotalSeconds * FramesPerSecond - 1e-9));

    /// <summary>The time of frame number <paramref name="tick"/>.</summary>
    public static TimeSpan TickTime(int tick) => TimeSpan.FromSeconds((double)tick / FramesPerSecond);

    /// <summary>The delay a frame shown from <paramref name="from"/> to <paramref name="to"/> is held for, in hundredths of a second.</summary>
    public static int Delay(int from, int to)
        => Hundredths(to) - Hundredths(from);

    /// <summary>
    /// When frame <paramref name="tick"/> is due, rounded to the 1/100 second GIF
    /// counts delays in, so the delays add up without drift.
    /// </summary>
    private static int Hundredths(int tick)
        => (int)Math.Round((double)tick * 100 / FramesPerSecond, MidpointRounding.AwayFromZero);
}
