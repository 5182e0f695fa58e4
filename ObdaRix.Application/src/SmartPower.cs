using System.Collections.Concurrent;
using System.Collections.Immutable;
using ObdaRix.Domain;
using ObdaRix.Wire;

namespace ObdaRix.Application;

/// <summary>
/// Sleep & Wake Displays: remembers the hardware addresses of Displays that went to sleep and,
/// when the Computer launches or recovers, sends wake datagrams on the round's schedule until
/// each Display says hello or the round ends.
/// </summary>
public sealed class SmartPower : IDisposable
{
    private const string LogCategory = "power";
    public static readonly SettingKey<bool> SleepsAndWakesDisplays = new("power.sleepsAndWakesDisplays", true);
    private static readonly SettingKey<List<WakeTarget>> Targets = new("power.wakeTargets", []);

    private readonly ComputerPorts ports;
    private readonly IWakePacketSender packets;
    private readonly ComputerStatusBoard board;
    private readonly SerialMailbox mailbox;
    private readonly MailboxTimers<InstallationId> timers;
    private readonly ConcurrentDictionary<InstallationId, WakeRound> rounds = new();

    private readonly HashSet<InstallationId> unheard = [];
    private readonly object targetsGate = new();

    /// <summary>The datagram sent to a Display's own wake port, naming this Computer's installation.</summary>
    private volatile byte[] wakeCall;

    /// <summary>How many Displays are still unheard, so the network thread only posts to the mailbox while a wake round is underway.</summary>
    private int unheardCount;

    /// <summary>The Computer wakes its displays once its Pro actually unlocks, not in the Control Plane's constructor.</summary>
    private int hasWokenAtLaunch;

    /// <summary>The Computer's Pro status, read across threads with the worker's fences; <see cref="IsActive"/> is the one place that reads them together.</summary>
    private int proFeatures = (int)ProFeatureState.Locked;

    public SmartPower(ComputerPorts ports, IWakePacketSender packets, ComputerStatusBoard board,
        InstallationId computer)
    {
        this.ports = ports;
        this.packets = packets;
        this.board = board;
        wakeCall = WakeCall(computer);
        mailbox = new SerialMailbox(ports.Log, ports.Clock);
        timers = new MailboxTimers<InstallationId>(ports.Clock, mailbox.Post);
    }

    public event Action? Changed;

    public bool IsOn => ports.Settings.Read(SleepsAndWakesDisplays);

    /// <summary>The feature runs only while it is switched on and Pro features are on.</summary>
    internal bool IsActive => IsOn && Volatile.Read(ref proFeatures) == (int)ProFeatureState.Allowed;

    public void Start()
    {
        board.Changed += OnStatusChanged;
        // The current status is applied right away, because Changed may not fire again if Pro is
        // already on.
        OnStatusChanged(board.Current);
    }

    /// <summary>
    /// Timers are cancelled on the mailbox rather than directly, so the cancel is ordered after any
    /// work already posted.
    /// </summary>
    public void Dispose() { board.Changed -= OnStatusChanged; mailbox.Post(timers.CancelAll); }

    /// <summary>Switching off forgets the remembered wake targets and ends any rounds.</summary>
    public void SetOn(bool isOn)
    {
        if (IsOn == isOn) return;
        ports.Settings.Write(SleepsAndWakesDisplays, isOn);
        ports.Analytics.Record(new AnalyticsEvent.SleepsAndWakesDisplaysSwitched(isOn));
        Changed?.Invoke();
        if (isOn) return;
        // The lock keeps this clear from racing with Store or Forget rewriting the same list.
        lock (targetsGate) ports.Settings.Write(Targets, []);
        // Rounds are ended on the mailbox, because rounds, unheard and timers are only touched
        // there.
        mailbox.Post(EndRounds);
    }

    /// <summary>The Computer has woken: its remembered Displays are woken too.</summary>
    public void DidWake() => Wake();

    /// <summary>
    /// A sleep this Computer asked for found a Display that answered: its addresses are remembered
    /// for when there is a reason to wake it, and the cause becomes an Analytics event.
    /// </summary>
    internal void Asked(InstallationId display, IReadOnlyList<HardwareAddress> addresses, int? wakePort, DisplaySleepCause cause)
    {
        Store(display, addresses, wakePort);
        ports.Analytics.Record(new AnalyticsEvent.DisplaySleepRequested(cause));
        ports.Log.Write(LogLevel.Info, LogCategory, $"Asked {display} to sleep ({cause}); {addresses.Count} wake addresses");
    }

    /// <summary>A Display reported asleep without being asked to: its address is still remembered, but there is no questioning to report.</summary>
    internal void Slept(InstallationId display, IReadOnlyList<HardwareAddress> addresses, int? wakePort)
    {
        Store(display, addresses, wakePort);
        ports.Log.Write(LogLevel.Info, LogCategory, $"{display} slept by itself; {addresses.Count} wake addresses");
    }

    /// <summary>A remembered Display reported new addresses or a new wake port: its entry is updated.</summary>
    internal void AddressesChanged(InstallationId display,
        IReadOnlyList<HardwareAddress> addresses, int? wakePort)
    {
        lock (targetsGate)
        {
            var stored = ports.Settings.Read(Targets);
            var target = stored.Find(target => target.Display == display);
            if (target is not null
                && (!target.Addresses.SequenceEqual(addresses) || target.WakePort != wakePort))
            {
                // Only an existing entry is rewritten; a Display not yet remembered is never added
                // here.
                var updated = stored.Select(target =>
                    target.Display == display ? target with { Addresses = addresses, WakePort = wakePort } : target);
                ports.Settings.Write(Targets, updated.ToList());
            }
        }
    }

    /// <summary>Whether a wake round is underway for the Display.</summary>
    internal bool IsWaking(InstallationId display) => rounds.ContainsKey(display);

    /// <summary>A heard token: the Display has said hello, so no more packets are sent for it.</summary>
    internal void Heard(InstallationId display, MonotonicInstant connectionOpenedAt)
    {
        // This is read without the mailbox so network threads only post while some Display is
        // unheard. The mailbox check on the unheard set is the one that decides.
        if (Volatile.Read(ref unheardCount) == 0) return;
        mailbox.Post(() =>
        {
            if (!unheard.Contains(display)) return;
            // A token from before the round began is the connection the sleep request closed as the display went down.
            if (rounds.TryGetValue(display, out var round))
                Finish(display, connectionOpenedAt < round.StartedAt
                    ? DisplayWakeOutcome.KeptConnection : DisplayWakeOutcome.Reconnected);
            // Forget runs even when no round is found, so the stored addresses are dropped and the
            // unheard count falls to match the set.
            Forget(display);
        });
    }

    /// <summary>The Computer took a new installation: the wake call names it from now on.</summary>
    internal void Adopt(InstallationId computer) => wakeCall = WakeCall(computer);

    /// <summary>The datagram a Display's wake port answers to, naming this Computer's installation.</summary>
    private static byte[] WakeCall(InstallationId computer) =>
        new ObdaRix.Wire.WakeCall(computer.Value.ToString("D")).Datagram();

    /// <summary>Forgets a Display: its remembered addresses go, and any wake round for it ends.</summary>
    public void Forget(InstallationId display)
    {
        lock (targetsGate)
        {
            var stored = ports.Settings.Read(Targets);
            if (stored.Exists(target => target.Display == display))
                ports.Settings.Write(Targets, stored.Where(target => target.Display != display).ToList());
        }
        mailbox.Post(() =>
        {
            if (rounds.TryRemove(display, out _)) timers.Cancel(display);
            unheard.Remove(display);
            Volatile.Write(ref unheardCount, unheard.Count);
        });
    }

    /// <summary>Addresses that turn out to be wrong are corrected the next time their Display sleeps while asked.</summary>
    private void Store(InstallationId display, IReadOnlyList<HardwareAddress> addresses, int? wakePort)
    {
        lock (targetsGate)
        {
            var now = ports.Clock.WallNow;
            var fresh = new WakeTarget(display, addresses, now, wakePort);
            // Expired entries are pruned whenever a new one is stored, so the list does not grow
            // with stale Displays.
            ports.Settings.Write(Targets,
                WakeTargets.Storing(WakeTargets.Fresh(ports.Settings.Read(Targets), now), fresh).ToList());
        }
    }

    private void OnStatusChanged(ComputerStatus status)
    {
        // The status is written before the wake is posted, so IsActive inside the posted work sees
        // it.
        Volatile.Write(ref proFeatures, (int)status.ProFeatures);
        // The exchange lets only the first report of Pro turning on start the launch wake. Later
        // flips from off to on do not wake again; DidWake covers recovery.
        if (status.ProFeatures == ProFeatureState.Allowed && Interlocked.Exchange(ref hasWokenAtLaunch, 1) == 0)
            Wake();
    }

    private void Wake() => mailbox.Post(() =>
    {
        // The check runs inside the mailbox because the setting or the Pro status may have changed
        // since the wake was posted.
        if (!IsActive) return;
        // Expired targets are dropped from the store before the round starts.
        IReadOnlyList<WakeTarget> targets;
        lock (targetsGate)
        {
            var stored = ports.Settings.Read(Targets);
            targets = WakeTargets.Fresh(stored, ports.Clock.WallNow);
            // The store is rewritten only when pruning removed something, which avoids a settings
            // write on every wake.
            if (targets.Count != stored.Count) ports.Settings.Write(Targets, targets.ToList());
        }

        foreach (var target in targets)
        {
            // A new round replaces any round already running for the Display. The old round's
            // armed timer, keyed by the same Display, then finds and continues this one.
            rounds[target.Display] = new WakeRound(ports.Clock.Now);
            unheard.Add(target.Display);
            // Step 0 sends at once; later steps are armed from inside SendPackets.
            SendPackets(target.Display, 0);
        }

        Volatile.Write(ref unheardCount, unheard.Count);
        if (targets.Count > 0) ports.Log.Write(LogLevel.Info, LogCategory, $"Waking {targets.Count} Displays");
    });

    /// <summary>
    /// One send of the round, on the mailbox: a wake packet to each remembered address, plus the
    /// wake call to the Display's own wake port, then the next step is armed or the round ends.
    /// </summary>
    private void SendPackets(InstallationId display, int step)
    {
        // A display that was heard has been untracked since; a later round's timers find nothing here.
        if (!rounds.TryGetValue(display, out var round)) return;
        WakeTarget? target;
        // The target is read again on every step, so addresses updated during a round are used by
        // the next send.
        lock (targetsGate) target = ports.Settings.Read(Targets).Find(stored => stored.Display == display);

        // Each address gets a wake packet on port 9, and the Display's own wake port, if one is
        // known, gets the wake call. The failure counts from each send are added up; a target
        // forgotten since the round began sends nothing and still walks the schedule.
        var failures = (target?.Addresses ?? []).Sum(address => packets.Send(WakePacket.For(address), 9))
                       + (target?.WakePort is { } port ? packets.Send(wakeCall, port) : 0);
        // Only the first failing send of a round is logged, so a long schedule does not repeat the
        // warning.
        if (failures > 0 && !round.HasLoggedFailure)
        {
            round.HasLoggedFailure = true;
            ports.Log.Write(LogLevel.Warning, LogCategory,
                $"Wake datagrams for {display} could not leave on {failures} interfaces");
        }

        var schedule = WakeTargets.RoundSchedule;
        // The schedule holds absolute offsets from the round's start, so each timer waits only the
        // gap between this step and the next. A schedule of 0, 2 and 6 seconds arms waits of 2 and
        // then 4 seconds; the last step ends the round as still asleep.
        if (step + 1 < schedule.Length)
            timers.Arm(display, schedule[step + 1] - schedule[step], () => SendPackets(display, step + 1));
        else
            Finish(display, DisplayWakeOutcome.NoAnswer);
    }

    private void Finish(InstallationId display, DisplayWakeOutcome outcome)
    {
        // Removing the round before the timer is cancelled makes any callback already queued
        // return at once in SendPackets.
        rounds.TryRemove(display, out _);
        timers.Cancel(display);
        ports.Analytics.Record(new AnalyticsEvent.DisplayWakeFinished(outcome));
        ports.Log.Write(LogLevel.Info, LogCategory, $"Wake round for {display}: {outcome}");
    }

    private void EndRounds()
    {
        timers.CancelAll();
        rounds.Clear();
        unheard.Clear();
        Volatile.Write(ref unheardCount, 0);
    }

    /// <summary>One Display's waking, from the question to its answer or the round's end.</summary>
    private sealed class WakeRound(MonotonicInstant startedAt)
    {
        public MonotonicInstant StartedAt { get; } = startedAt;
        public bool HasLoggedFailure { get; set; }
    }
}
