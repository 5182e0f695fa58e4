using System.Collections.Concurrent;
using ObdaRix.Domain;
using ObdaRix.Wire;

namespace ObdaRix.Application;

/// <summary>
/// This computer's sound — the one volume and the one device it follows.
///
/// <para>
/// It renders nothing itself. It serialises on its own mailbox and tells the rest of
/// the application what each display does by emitting analytics and reports.
/// </para>
/// </summary>
public sealed partial class ComputerSound : IOutputVolumeListener, IAsyncDisposable
{
    private readonly ComputerPorts ports;
    private readonly IMediaChannels media;
    private readonly IOutputVolume volume;
    private readonly SerialMailbox mailbox;
    private readonly MediaStatisticsLines lines;
    /// <summary>
    /// Keyed by display. A route is created on the first greeting or report and is never removed,
    /// so later reports and the published list still cover displays that were lost.
    /// </summary>
    private readonly Dictionary<InstallationId, SoundRoute> routes = [];
    /// <summary>
    /// Read off the mailbox by Health and WriteStatisticsLines, hence concurrent. Earlier holds the
    /// statistics of the previous Health read, null until the first one.
    /// </summary>
    private readonly ConcurrentDictionary<InstallationId, (EngineMedia Media, MediaStatistics? Earlier)> sending = [];
    /// <summary>
    /// Each display and reason pair is recorded in analytics once per lifetime of this object,
    /// however often the report repeats.
    /// </summary>
    private readonly HashSet<(InstallationId Display, SoundUnavailableReason Reason)> recorded = [];
    private readonly MailboxTimers<InstallationId> volumeWake;
    private IDisposable? volumeWatch;
    private bool isDisposed;
    private InstallationId? followed;
    private VolumeReading? reading;
    private IReadOnlyList<DisplaySound> reports = [];
    private SoundVolumeFollower follower = new();

    /// <summary>Which display is to follow the output.</summary>
    public static readonly SettingKey<string?> PlayingDisplay =
        new("sound.display", null);

    /// <summary>The per-display sound states, on the sound mailbox.</summary>
    public event Action<IReadOnlyList<DisplaySound>>? Changed;

    /// <summary>The latest report of every display.</summary>
    public IReadOnlyList<DisplaySound> Current => reports;

    public ComputerSound(ComputerPorts ports, IMediaChannels media, IOutputVolume volume)
    {
        this.ports = ports;
        this.media = media;
        this.volume = volume;
        mailbox = new SerialMailbox(ports.Log, ports.Clock);
        lines = new MediaStatisticsLines(ports, media, MediaChannel.Sound);
        volumeWake = new MailboxTimers<InstallationId>(ports.Clock, Post);
    }

    /// <summary>The display being followed, if any.</summary>
    public InstallationId? Playing
        => Guid.TryParse(ports.Settings.Read(PlayingDisplay), out var id) ? new InstallationId(id) : null;

    /// <summary>Starts watching the output.</summary>
    public void Start() => Post(StartWatchingVolume);

    /// <summary>Chooses the display that is to follow the output.</summary>
    public void Choose(InstallationId display, bool on)
        => Post(() =>
        {
            // Turning one display on replaces any other choice. Turning it off clears the setting
            // only if that display is the one chosen, so a late "off" never undoes a newer choice.
            if (on) ports.Settings.Write(PlayingDisplay, display.Value.ToString("D"));
            else if (Playing == display) ports.Settings.Write(PlayingDisplay, null);
        });

    public ValueTask DisposeAsync()
        => new(mailbox.Run(() =>
        {
            StopWatchingVolume();
            // Set inside the mailbox run, so actions posted after disposal return before touching
            // routes or the volume.
            isDisposed = true;
        }));

    /// <summary>A display was greeted: its route exists from this moment.</summary>
    internal void Greeted(
        InstallationId display, EngineSession connection, LinkKind link, bool sharesSound)
        => Post(() =>
        {
            var route = routes.GetOrAdd(display);
            // A second greeting closes the sound of the earlier session before the route takes the
            // new connection, so media is never left open on a stale session.
            Close(display, route);
            route.Greeted(connection, link, sharesSound);
        });

    /// <summary>The picture of this pairing reached the screen.</summary>
    internal void PictureShown(InstallationId display)
        => Post(() =>
        {
            // A picture report that arrives with no live connection is ignored, so it cannot count
            // toward a later session.
            if (routes.TryGetValue(display, out var route) && route.Connection is not null)
                route.ShowsPicture = true;
        });

    /// <summary>The display reported its state.</summary>
    internal void Received(InstallationId display, SoundState state)
        => Post(() => routes.GetOrAdd(display).State = state);

    /// <summary>The display reported its volume.</summary>
    internal void Received(InstallationId display, SoundVolumeState state)
        => Post(() => routes.GetOrAdd(display).Volume = new DisplayVolumeReport(
            state.LevelMillionths is { } level
                ? new SoundVolume(level, state.Muted) : null,
            state.LevelSettable,
            state.MuteSettable));

    /// <summary>The sound connection went away from the greeting side.</summary>
    internal void Lost(InstallationId display)
        => Post(() =>
        {
            // A loss for a display never greeted is ignored rather than creating a route.
            if (!routes.TryGetValue(display, out var route)) return;
            Close(display, route);
            route.Lost();
        });

    /// <summary>The display's sound came to a stop.</summary>
    internal void Ended(InstallationId display)
        => Post(() =>
        {
            if (routes.TryGetValue(display, out var route))
                route.Volume = null;
        });

    /// <summary>The traffic the sending media received since the last read.</summary>
    internal SoundHealth? Health(InstallationId display)
    {
        if (!sending.TryGetValue(display, out var entry)) return null;
        if (media.ReadStatistics(entry.Media) is not { } statistics) return null;
        // Stores the new reading only if the entry is unchanged. If the channel was reopened or
        // closed meanwhile, the fresh entry is kept.
        sending.TryUpdate(display, (entry.Media, statistics), entry);
        var earlier = entry.Earlier;
        // Differences are clamped at zero so that counters restarting with a new channel never
        // give negative traffic. For example, 40 packets after an earlier 100 reports 0, not -60.
        return new SoundHealth(
            Math.Max(0, statistics.Packets - (earlier?.Packets ?? 0)),
            Math.Max(0, statistics.Dropped - (earlier?.Dropped ?? 0)),
            Math.Max(0, (long)(statistics.Silence - (earlier?.Silence ?? TimeSpan.Zero)).TotalMicroseconds),
            new Distribution(
                Math.Max(0, (long)statistics.LatencyMedian.TotalMicroseconds),
                Math.Max(0, (long)statistics.LatencyPercentile95.TotalMicroseconds),
                null));
    }

    internal void WriteStatisticsLines()
        => lines.Write(sending.Select(entry => (entry.Key, entry.Value.Media)));

    private void Post(Action action)
        => mailbox.Post(() =>
        {
            // Every action, then Evaluate, runs one at a time on the mailbox, so none of the
            // fields below need locks.
            if (isDisposed) return;
            action();
            // Each event is followed by a full re-evaluation, so routes, level, volume and report
            // always reflect the latest state.
            Evaluate();
        });

    /// <summary>
    /// The sound follows the chosen display; the other displays carry no sound at all.
    /// A pairing that may play gets a sound connection; one that has failed is closed.
    /// </summary>
    private void Evaluate()
    {
        var playing = Playing;
        foreach (var (display, route) in routes)
        {
            // CanPlay must be true, not merely unreported, so sound waits until the display says
            // it is ready. Media is opened only for the chosen display.
            var wanted =
                display == playing
                && PcHasOutput
                && route is { SharesSound: true, ShowsPicture: true }
                    and { CanPlay: true, HasFailed: false }
                    and { Connection: not null };
            if (!wanted)
            {
                Close(display, route);
            }
            else if (route.Media is null)
            {
                // Safe because the pattern above bound a non-null Connection whenever wanted is
                // true.
                Open(display, route, route.Connection!.Value);
            }
            // Runs for every route, but returns early for routes with no open media.
            ApplyLevel(route);
        }
        FollowVolume(playing);
        Publish(playing);
    }

    /// <summary>Dials the display's sound connection; a refusal is not retried.</summary>
    private void Open(InstallationId display, SoundRoute route, EngineSession connection)
    {
        var listener = new ChannelEnd(this, display);
        if (media.Open(connection, MediaChannel.Sound, display, listener) is not { } opened)
        {
            // The failure is kept on the route, and HasFailed then keeps Evaluate from dialling
            // again.
            route.DialFailed();
            ports.Log.Write(LogLevel.Warning, "sound",
                $"The sound connection to {display} could not be dialled");
            return;
        }
        route.Media = opened;
        route.Listener = listener;
        // No earlier statistics yet, so the first Health reading counts from zero.
        sending[display] = (opened, null);
        ports.Analytics.Record(
            new AnalyticsEvent.SoundStarted(route.Link, OutputClass(route.State?.Output)));
        ports.Log.Write(LogLevel.Info, "sound", $"Sound to {display} starts over {route.Link}");
    }

    private void Close(InstallationId display, SoundRoute route)
    {
        if (route.Media is not { } opened) return;
        media.Close(opened);
        route.Detach();
        sending.TryRemove(display, out _);
        ports.Log.Write(LogLevel.Info, "sound", $"Sound to {display} stops");
    }

    /// <summary>
    /// The sound connection ended; only the end the route still listens to counts.
    /// </summary>
    private void OnChannelEnded(InstallationId display, IMediaChannelListener end, ConnectionClose close)
    {
        // Only the listener the route still holds counts. An end from a channel already replaced
        // or closed does nothing.
        if (!routes.TryGetValue(display, out var route) || !route.ChannelEnded(end)) return;
        sending.TryRemove(display, out _);
        ports.Log.Write(LogLevel.Warning, "sound", $"The sound connection to {display} ended: {close.Reason}");
    }

    private void Publish(InstallationId? playing)
    {
        var report = routes.Select(entry => new DisplaySound(
            entry.Key,
            Classify(entry.Value),
            entry.Value.State?.Muted ?? false,
            entry.Value.Connection is not null && entry.Value.State?.Playback == "turnedOff"))
            .ToList();
        foreach (var entry in report)
            if (entry.Fact is SoundFact.Unavailable unavailable
                && recorded.Add((entry.Display, unavailable.Reason)))
                ports.Analytics.Record(new AnalyticsEvent.SoundUnavailable(unavailable.Reason));
        // Subscribers are told only when the report actually differs from the last one published.
        if (report.SequenceEqual(reports)) return;
        reports = report;
        Changed?.Invoke(report);
    }

    private static SoundOutputClass OutputClass(string? output) => output switch
    {
        "builtIn" => SoundOutputClass.BuiltIn,
        "headphones" => SoundOutputClass.Headphones,
        "bluetooth" => SoundOutputClass.Bluetooth,
        "airPlay" => SoundOutputClass.AirPlay,
        "displayCable" => SoundOutputClass.DisplayCable,
        "usb" => SoundOutputClass.Usb,
        _ => SoundOutputClass.Other
    };

    /// <summary>
    /// Arrives off the mailbox. Posting it keeps reading single-threaded and triggers a
    /// re-evaluation.
    /// </summary>
    void IOutputVolumeListener.Changed(VolumeReading? changed)
        => Post(() => reading = changed);

    private void StartWatchingVolume()
    {
        volumeWatch = volume.Watch(this);
        reading = volume.Read();
    }

    private void StopWatchingVolume()
    {
        volumeWatch?.Dispose();
        volumeWatch = null;
        // Cancels any pending wake so that a timer firing after disposal cannot post work.
        volumeWake.CancelAll();
    }

    private SoundVolume? Output => reading is { } read
        ? SoundVolume.FromScalar(read.State.Level, read.State.IsMuted)
        : null;

    /// <summary>
    /// The display records what the computer plays and adds its own gain; the loopback
    /// stream is touched only when the applied level changes.
    /// </summary>
    private void ApplyLevel(SoundRoute route)
    {
        if (route.Media is not { } medium) return;
        // Divides out the loopback gain only when the display reports its own volume. For example,
        // a loopback gain of 0.5 gives a gain of 2. A gain of zero or below falls back to 1 to
        // avoid dividing by zero.
        var gain = route.Volume is not null && reading is { } read && read.LoopbackGain > 0d
            ? 1d / read.LoopbackGain : 1d;
        var level = new SoundLevel(gain, Output is { IsSilent: true });
        // Skips the write when the level is unchanged, so the stream is not touched on every
        // evaluation.
        if (route.AppliedLevel == level) return;
        media.SetSoundLevel(medium, level);
        route.AppliedLevel = level;
    }

    /// <summary>
    /// Follows the playing display's volume reports and writes the output; a new playing
    /// display starts a new follower.
    /// </summary>
    private void FollowVolume(InstallationId? playing)
    {
        if (playing != followed)
        {
            // A fresh follower ensures timing and failure state are not carried over from the
            // previous display.
            follower = new SoundVolumeFollower();
            followed = playing;
        }
        var route = playing is { } display
            ? routes.GetValueOrDefault(display) : null;
        var actions = follower.Observe(
            route?.Volume, Output, route?.Connection is not null, ports.Clock.Now);
        if (actions.Write is { } write && !volume.Write(
            new VolumeState(write.Scalar, write.IsMuted)))
            follower.WriteFailed();
        if (actions.Send is { } report && route?.Connection is { } connection)
            ports.Connections.Send(connection,
                new SoundVolumeRequest(report.LevelMillionths, report.IsMuted));
        // At most one wake is armed. The empty action only serves to post a re-evaluation when the
        // follower asks for it.
        volumeWake.CancelAll();
        if (playing is { } sounding && follower.NextWake is { } due)
            volumeWake.Arm(sounding, due - ports.Clock.Now, () => { });
    }

    private sealed class ChannelEnd(ComputerSound sound, InstallationId display)
        : IMediaChannelListener
    {
        public void Closed(ConnectionClose close)
            => sound.Post(() => sound.OnChannelEnded(display, this, close));
    }
}
