namespace ObdaRix.Infrastructure.Recording;

/// <summary>
/// The recording's sound: 48 kHz, two channels of 16 bits, and the mix of the sources that
/// feed it. Each source's packets are laid on one timeline by the frame they start at; the
/// mix is taken out in order, and what no source filled is silence.
/// </summary>
internal sealed class SoundMix(int sources)
{
    public const int Rate = 48_000;
    public const int Channels = 2;
    public const int BitsPerSample = 16;

    /// <summary>
    /// A packet that starts within this many frames (10 ms) of where its source's last one ended
    /// is taken to follow on from it, so stamps that jitter do not open gaps or overlaps.
    /// </summary>
    private const long Tolerance = Rate / 100;

    /// <summary>Summed samples from frame <see cref="taken"/> on; clipped only when taken out.</summary>
    private readonly List<int> pending = [];
    private readonly long?[] next = new long?[sources];
    private long taken;

    /// <summary>How long so many stereo frames play.</summary>
    public static TimeSpan TimeOf(long frames) => TimeSpan.FromTicks(frames * TimeSpan.TicksPerSecond / Rate);

    /// <summary>The stereo frame a moment falls on.</summary>
    public static long FrameAt(TimeSpan time) => time.Ticks * Rate / TimeSpan.TicksPerSecond;

    /// <summary>The frames taken out so far, which is where the next <see cref="Take"/> starts.</summary>
    public long Taken => taken;

    /// <summary>
    /// Adds a source's packet of interleaved stereo samples, starting at frame
    /// <paramref name="at"/>; empty samples stand for a silent packet. Whatever of it falls
    /// before the frames already taken out is dropped.
    /// </summary>
    public void Add(int source, ReadOnlySpan<short> pcm, long at)
    {
        long frames = pcm.Length / Channels;
        long start = next[source] is { } expected && Math.Abs(at - expected) <= Tolerance ? expected : at;
        next[source] = start + frames;
        long from = Math.Max(start, taken);
        if (from >= start + frames) return;
        int needed = (int)((start + frames - taken) * Channels);
        while (pending.Count < needed) pending.Add(0);
        int offset = (int)((from - taken) * Channels);
        for (int sample = (int)((from - start) * Channels); sample < pcm.Length; sample++)
            pending[offset++] += pcm[sample];
    }

    /// <summary>The mix from <see cref="Taken"/> up to frame <paramref name="until"/>, clipped to 16 bits.</summary>
    public short[] Take(long until)
    {
        if (until <= taken) return [];
        int count = (int)((until - taken) * Channels);
        var pcm = new short[count];
        int available = Math.Min(count, pending.Count);
        for (int sample = 0; sample < available; sample++)
            pcm[sample] = (short)Math.Clamp(pending[sample], short.MinValue, short.MaxValue);
        pending.RemoveRange(0, available);
        taken = until;
        return pcm;
    }
}
