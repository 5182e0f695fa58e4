using System.Buffers;
using System.Globalization;
using System.Security.Cryptography;

using ObdaRix.Domain;
#if false // no folder declares the namespace ObdaRix.Engine; nothing here is taken from it
using ObdaRix.Engine;
#endif
using ObdaRix.Wire;

namespace ObdaRix.Application;

/// <summary>
/// The Computer's part of file sharing: whether the switch is on (remembered in the Computer's local settings), which Displays offer
/// files, asking one, opening a connection to an answering one, the local file locations and the copies that run through them.
/// </summary>
public sealed class ComputerFiles : IAsyncDisposable
{
    /// <summary>How long an ask waits to be carried before it is dropped.</summary>
    public static readonly TimeSpan AskWindow = TimeSpan.FromSeconds(10);

    public static readonly SettingKey<bool> ShowsDisplayFiles = new("files.showsDisplayFiles", false);

    /// <summary>How long a failed or broken connection waits before one more is tried, so a malformed peer cannot drive an immediate
    /// redial.</summary>
    private static readonly TimeSpan RetryDelay = TimeSpan.FromSeconds(30);

    /// <summary>
    /// How often granted transfers are sampled into one copy projection. Coarse enough that several large copies still share one redraw;
    /// fine enough for speed, an ETA and the batch total.
    /// </summary>
    private static readonly TimeSpan SampleInterval = TimeSpan.FromMilliseconds(250);

    /// <summary>
    /// The sampler has no Display of its own, so it uses the default id to share the timer table
    /// with per-Display timers without colliding.
    /// </summary>
    private static readonly (InstallationId Display, FilesTimer) SamplerKey = (default, FilesTimer.Sample);

    private const string IdentityRecord = "connection.identity";
    private const int IdentitySeedLength = 32;
    private const string LogCategory = "files";

    public event Action<IReadOnlyList<DisplayFilesRow>>? Changed;

    private readonly ComputerPorts ports;
    private readonly IFilesChannels channels;
    private readonly IFileSyncRoots roots;
    private readonly string computerName;
    private readonly SerialMailbox mailbox;
    private readonly ProFeaturesGate pro;
    private readonly MailboxTimers<(InstallationId Display, FilesTimer)> timers;
    private readonly SyncRootCalls calls;
    private readonly Dictionary<InstallationId, FilesRoute> routes = [];

    /// <summary>Which displays have a local file location connected; <see cref="registered"/> holds the name each was registered under.</summary>
    private readonly HashSet<InstallationId> served = [];
    private Dictionary<InstallationId, string> registered = [];
    private readonly object identityGate = new();
    private byte[]? identitySeed;
    private bool isIdentityUnreadable;
    private IReadOnlyList<DisplayFilesRow> rows = [];
    private bool isDisposed;
    private int transfers;

    public ComputerFiles(
        ComputerPorts ports, IFilesChannels channels, IFileSyncRoots roots, ComputerStatusBoard board, string computerName)
    {
        this.ports = ports;
        this.channels = channels;
        this.roots = roots;
        this.computerName = computerName;
        mailbox = new SerialMailbox(ports.Log, ports.Clock);
        timers = new MailboxTimers<(InstallationId Display, FilesTimer)>(ports.Clock, Post);
        calls = new SyncRootCalls(this);
        pro = new ProFeaturesGate(board, mailbox, () => Apply(() => { }));
        pro.Follow();
    }

    /// <summary>The current rows, read under the mailbox.</summary>
    public IReadOnlyList<DisplayFilesRow> Current => rows;

    /// <summary>This Computer's own files identity — what a pin was trusted against. Null when it cannot be read or made; reading it does
    /// not create the pin, only the handshake presenting it does.</summary>
    public ConnectionIdentity? IdentityKey()
    {
        var seed = IdentitySeed();

        return seed == null ? null : channels.IdentityKey(seed);
    }

    public bool IsOn => ports.Settings.Read(ShowsDisplayFiles);

    /// <summary>Reads the Pro state and registers again, from what Windows kept, one file location per Display — or withdraws it when the
    /// switch is off.</summary>
    public void Start()
    {
        Post(() =>
        {
            pro.Read();

            registered = roots.Registered().ToDictionary(entry => entry.Display, entry => entry.Name);

            foreach (var display in registered.Keys.ToList())
            {
                // A Computer whose setting is off never serves; its registration goes with it.
                if (IsOn) Serve(display, registered[display]);
                else RemoveLocation(display);
            }
        });
    }

    /// <summary>Turns sharing files on or off and remembers the answer; turning it off closes every connection.</summary>
    public void SetShowsDisplayFiles(bool on)
    {
        if (on == IsOn) return;

        ports.Settings.Write(ShowsDisplayFiles, on);

        Post(() => Switched(on));
    }

    /// <summary>Reveals the Display's file location in Explorer, where it is connected. Off the mailbox.</summary>
    public Task<bool> Reveal(InstallationId display) => roots.Reveal(display);

    /// <summary>
    /// Asks again a Display the places still keep, clearing a remembered denial or a missed answer.
    /// </summary>
    public Task AskAgain(InstallationId display) => Run(() =>
    {
        // Only a route the places still keep can be asked again; any other is left unchanged.
        if (!routes.TryGetValue(display, out var route) || !Keeps(route)) return;

        route.IsDenied = false;
        route.WasNotShared = false;

        Ask(display, route, FilesAskTrigger.AskAgain);
    });

    private void Switched(bool on)
    {
        ports.Analytics.Record(new AnalyticsEvent.FilesSwitched(on));

        foreach (var (display, route) in routes)
        {
            if (on && Keeps(route)) Ask(display, route, FilesAskTrigger.SwitchTurnedOn);
            else route.PendingAsk = null;
        }

        if (on) return;

        // Withdrawing the locations comes before closing the connections, and queued uploads fail
        // as offline because they can no longer be sent.
        foreach (var display in registered.Keys.ToList()) RemoveLocation(display);

        foreach (var (display, route) in routes)
        {
            CloseFiles(display, route);
            FailUploads(route);
        }
    }

    /// <summary>
    /// Asks the display about sharing, once: the pending intent is kept until the ask is carried, and an ask that is not carried
    /// within <see cref="AskWindow"/> is dropped.
    /// </summary>
    private void Ask(InstallationId display, FilesRoute route, FilesAskTrigger trigger)
    {
        route.PendingAsk = trigger;

        timers.Arm((display, FilesTimer.Ask), AskWindow, () => AskExpired(display, route));
    }

    private void AskExpired(InstallationId display, FilesRoute route)
    {
        // An ask that was already carried or cleared leaves the route alone.
        if (route.PendingAsk == null) return;

        ports.Log.Write(LogLevel.Info, LogCategory, $"The files ask to {display} was not carried within {AskWindow.TotalSeconds:0} s and is dropped");

        route.PendingAsk = null;

        // Without a connection there is nothing left to close.
        if (route.Files == null) return;

        // An ask that went unanswered on an open connection is remembered as "not shared" so the
        // route does not redial at once.
        route.WasNotShared = true;
        route.Access = "notShared";

        CloseFiles(display, route);
    }

    /// <summary>True when what the places need to talk to a Display still exists: the switch and Pro, a connection, a Display offering
    /// files, a linked picture and an identity that has not changed.</summary>
    private bool Keeps(FilesRoute? route) =>
        IsAllowed && route is { Connection: not null, OffersFiles: true, Picture.IsLinked: true, IsIdentityChanged: false };

    /// <summary>True when something wants a connection and none is open or broken: a pending ask, or sharing that was not denied and is
    /// not already known to have gone away.</summary>
    private static bool ShouldDial(FilesRoute? route) =>
        route is { Files: null, HasFailed: false } &&
        (route.PendingAsk != null || (route is { IsSharing: true, IsDenied: false, WasNotShared: false }));

    private void SendAsk(InstallationId display, FilesRoute route, FilesConnection files, FilesAskTrigger trigger)
    {
        if (!files.SendFilesAsk())
        {
            ports.Log.Write(LogLevel.Warning, LogCategory, $"The files ask to {display} could not be sent");

            Ended(display, route, "the ask was not sent");
            Failed(display, route);

            return;
        }

        timers.Cancel((display, FilesTimer.Ask));
        ports.Analytics.Record(new AnalyticsEvent.FilesAccessAsked(trigger));

        route.PendingAsk = null;
        route.IsDenied = false;
        route.WasNotShared = false;

        ports.Log.Write(LogLevel.Info, LogCategory, $"Asked {display} to share its files ({trigger})");
    }

    private void Dial(InstallationId display, FilesRoute route)
    {
        var seed = IdentitySeed();

        // An unreadable identity fails the route without arming a retry, since the cached
        // unreadable state would only repeat the same answer.
        if (seed == null && isIdentityUnreadable)
        {
            route.HasFailed = true;

            return;
        }

        if (seed == null || route == null || route.Connection is not { } session || route.Picture is not { } picture)
        {
            // The null-forgiving operator only quiets the compiler; the retry timer it arms closes
            // over the route.
            Failed(display, route!);

            return;
        }

        var events = new ConnectionEvents(this, display);
        var opened = channels.Open(session, new FilesDial(seed, route.Trust?.Pinned), events);

        if (opened is not { } files)
        {
            Failed(display, route);

            return;
        }

        var governor = new FileTransferGovernor(picture.Budget);

        // The hold is applied before the connection exists so no transfer starts while the picture
        // is held.
        governor.Hold(picture.IsHeld);

        // The listener learns its handle only after the open succeeds; any callback that arrives
        // before then carries a mismatched handle and is dropped.
        events.Handle = files;

        route.Access = null;
        route.Files = new FilesConnection(
            channels, files, governor, ports.Clock, computerName, route.Uploads, route.LinkDefault,
            new FilesConnectionHooks(
                delay => timers.Arm((display, FilesTimer.Pump), delay, () => route.Files?.Pump()),
                reason => Broken(display, route, reason),
                folder => Relist(display, route, roots.ShownFolder(display, folder.Root, folder.Path))),
            new FilesTransferLog(ports.Log, ports.Clock, display, () => ++transfers, route.EndedTransfers));

        ports.Log.Write(LogLevel.Info, LogCategory, $"Files connection to {display} opens");
    }

    private void CloseFiles(InstallationId display, FilesRoute route)
    {
        if (route.Files != null) Ended(display, route, "closed here");
    }

    private void Ended(InstallationId display, FilesRoute route, string reason)
    {
        if (route.Files is not { } files) return;

        route.Files = null;

        timers.Cancel((display, FilesTimer.Pump));
        files.Close();

        // A denial or a "not shared" answer outlives the connection so the switches can keep
        // showing it; any other access state is forgotten on close.
        if (route.Access is not ("denied" or "notShared")) route.Access = null;

        var tally = files.Tally;

        ports.Log.Write(LogLevel.Info, LogCategory,
            $"Files connection to {display} closes ({reason}): {tally.Requests} requests, {tally.Downloads} downloads, " +
            $"{tally.Uploads} uploads, {tally.Failures} failures, {tally.BytesIn} bytes in, {tally.BytesOut} bytes out, " +
            $"{files.Governor.Pauses} pauses");

        if (tally.MovedContent)
        {
            ports.Analytics.Record(new AnalyticsEvent.FilesTransferSummary(
                AnalyticsBuckets.Frames(tally.Downloads), AnalyticsBuckets.Frames(tally.Uploads), AnalyticsBuckets.Frames(tally.Failures),
                route.Link, AnalyticsBuckets.Share(files.Governor.YieldedWindows, files.Governor.WaitingWindows)));
        }
    }

    private void Failed(InstallationId display, FilesRoute route)
    {
        route.HasFailed = true;

        timers.Arm((display, FilesTimer.Retry), RetryDelay, () => route.HasFailed = false);
    }

    private void Broken(InstallationId display, FilesRoute route, string reason)
    {
        ports.Log.Write(LogLevel.Warning, LogCategory, $"Files connection to {display} broke the files rules: {reason}");

        Ended(display, route, "broken by the Display");
        Failed(display, route);
    }

    private void OnClosed(InstallationId display, FilesRoute route, ConnectionClose close)
    {
        Ended(display, route, $"{close.Reason}");

        // Another computer under the pinned identity is not retried: it is the same refusal until the Display forgets. Access the Display
        // itself refused belongs to the switches, and any other close retries after the delay.
        if (close.Reason is ConnectionCloseReason.Untrusted)
        {
            route.IsIdentityChanged = true;

            return;
        }

        // An acknowledged close, or one after the Display refused access, does not retry; every
        // other reason waits out the retry delay.
        if (close.Reason != ConnectionCloseReason.Acknowledged && route.Access is not ("denied" or "notShared"))
        {
            Failed(display, route);
        }
    }

    private void OnOpened(InstallationId display, FilesRoute route, InstallationId? signed, ConnectionIdentity identity)
    {
        // An answer signed by a different Display than the one dialled is treated as a broken
        // connection, which also arms the retry delay.
        if (signed != display)
        {
            Broken(display, route, "another Display signed the answer");

            return;
        }

        // The first key to open a connection is the Display's identity from then on.
        if (route.Trust is { Pinned: null } trust)
        {
            trust.Pin(identity);

            // The route keeps its own copy with the pin so later dials present it, alongside
            // whatever Pin does on the trust object.
            route.Trust = trust with { Pinned = identity };
        }
    }

    private void OnReceived(InstallationId display, FilesRoute route, ushort kind, byte[] body)
    {
        var parsed = ControlMessages.Parse(kind, body, false);

        // Unknown message kinds are ignored rather than treated as a fault, so a newer Display can
        // send kinds this side does not know.
        if (parsed is ParsedControl.Refused { Fault: ControlFault.UnknownKind })
        {
            return;
        }

        if (parsed is not ParsedControl.Decoded { Message: var message })
        {
            Broken(display, route, $"a malformed message of kind {kind}");

            return;
        }

        switch (message)
        {
            case FilesAccessState access: OnAccess(display, route, access); break;

            // A reply with no open connection falls through to the default case and breaks the
            // route.
            case FilesReply reply when route.Files is { } files: files.Received(reply); break;

            case FilesChanged changed: OnChanged(display, route, changed); break;

            default: Broken(display, route, $"kind {kind} on the files connection"); break;
        }
    }

    private void OnAccess(InstallationId display, FilesRoute route, FilesAccessState access)
    {
        // The epoch and the allowed state are captured before this answer overwrites them, because
        // the relist and look-again decisions below compare against them.
        var previousEpoch = route.Epoch;
        var wasAllowed = route.Access == "allowed";

        route.Access = access.Access;

        ports.Log.Write(LogLevel.Info, LogCategory, $"{display} answers files access {access.Access}");

        switch (access.Access)
        {
            case "notShared":
                // A refusal met by a pending ask is answered with the ask; without one, nothing was shared and the connection closes.
                if (route.PendingAsk is { } trigger && route.Files is { } openFiles)
                {
                    SendAsk(display, route, openFiles, trigger);

                    return;
                }

                route.WasNotShared = true;
                CloseFiles(display, route);
                break;

            case "denied":
                route.IsDenied = true;
                route.PendingAsk = null;

                CloseFiles(display, route);
                break;

            // Awaiting approval shows the ask was carried, so the drop timer is cancelled; the
            // connection stays open for the later answer.
            case "awaitingApproval" when route.PendingAsk != null:
                timers.Cancel((display, FilesTimer.Ask));

                route.PendingAsk = null;
                break;
        }

        // Only an allowed answer that also carries an epoch and roots goes on; any other answer
        // stops here after its state is recorded.
        if (access is not { Access: "allowed", Epoch: { } epoch, Roots: { } offered })
        {
            return;
        }

        route.PendingAsk = null;
        route.WasNotShared = false;
        route.IsDenied = false;
        route.Epoch = epoch;

        // Evaluation runs before the roots are shown so a newly allowed location can be served
        // first.
        Evaluate();

        roots.ShowRoots(display, offered.Select(
            root => new FileRootFolder((uint)root.Id, root.Name, root.ReadOnly ?? false)).ToArray());

        // Listings left over from the last session describe folders that may no longer exist the same way.
        if (previousEpoch != null && previousEpoch != epoch) RelistShown(display, route);

        // A location already served that comes back from a lapse of access looks again at its mirror.
        if (previousEpoch != null && !wasAllowed && served.Contains(display)) roots.LookAgain(display);
    }

    private void OnChanged(InstallationId display, FilesRoute route, FilesChanged changed)
    {
        // A change from an earlier epoch belongs to a previous session and is ignored.
        if (changed.Epoch != route.Epoch) return;

        if (changed.All == true)
        {
            RelistShown(display, route);

            return;
        }

        foreach (var folder in changed.Changes ?? [])
        {
            Relist(display, route, roots.ShownFolder(display, (uint)folder.Root, folder.Path));
        }
    }

    /// <summary>Re-reads every folder the local location already shows, found by walking the bridge — the refresh after a change the
    /// Display could not be more precise about than "everything".</summary>
    private void RelistShown(InstallationId display, FilesRoute route)
    {
        foreach (var folder in roots.ShownFolders(display)) Relist(display, route, folder);
    }

    private void Relist(InstallationId display, FilesRoute route, FileLocation? folder)
    {
        if (folder == null || route.Files is not { } files) return;

        files.ListAll(folder, (_, entries) =>
        {
            // A folder refused or not answered leaves what was shown in place; the next change for it asks again.
            if (entries != null) roots.Refresh(display, folder, entries);
        });
    }

    /// <summary>Folds the measurement in around a place's own ruling, and pumps once after it: a gate that just lifted offers the
    /// connection new work immediately instead of waiting for a response to free a slot.</summary>
    private static void Judged(FilesConnection files, Action judge)
    {
        var pauses = files.Governor.Pauses;

        judge();

        // A rise in the pause count during the ruling means the governor paused just now, and only
        // then is the pause logged.
        if (files.Governor.Pauses > pauses) files.Log.Paused(files.Governor);

        files.Pump();
    }

    /// <inheritdoc />
    /// <remarks>
    /// Disposal stops following Pro, closes every connection and cancels every timer.
    /// </remarks>
    /// <returns>A task that finishes once the mailbox has run the Computer's stop.</returns>
    public ValueTask DisposeAsync()
    {
        pro.Dispose();

        return new ValueTask(mailbox.Run(() =>
        {
            foreach (var (display, route) in routes) CloseFiles(display, route);

            timers.CancelAll();

            isDisposed = true;
        }));
    }

    internal void Greeted(
        InstallationId display,
        string name,
        EngineSession connection,
        LinkKind link,
        bool offersFiles,
        bool isTouchDisplay,
        FilesTrust trust) =>
        Post(() =>
        {
            // A route greeted again closes its connection: the handle check in ConnectionEvents then drops the old one's messages.
            var route = routes.GetOrAdd(display);
            // Closing first and then calling Lost resets the route before the greeting's values
            // are written, so no state from the earlier link survives.
            CloseFiles(display, route);

            route.Lost();

            route.Name = name;
            route.Connection = connection;
            route.Link = link;
            route.OffersFiles = offersFiles;
            route.IsTouchDisplay = isTouchDisplay;
            route.Trust = trust;

            // A greeting with no pinned identity clears a remembered identity change.
            route.IsIdentityChanged &= trust.Pinned != null;
        });

    internal void SharingChanged(InstallationId display, bool sharing) =>
        Post(() =>
        {
            if (!routes.TryGetValue(display, out var route) || route.Connection == null) return;

            // Sharing coming on is a fresh reason to listen again: the remembered "not shared" says nothing about what is offered now.
            if (sharing && !route.IsSharing) route.WasNotShared = false;

            route.IsSharing = sharing;
        });

    internal void PictureChanged(InstallationId display, FilesPicture picture) =>
        Post(() =>
        {
            if (!routes.TryGetValue(display, out var route) || route.Connection == null) return;

            // The remembered link default follows each picture.
            route.Picture = picture;
            // The priority default is shared by reference with queued items, so changing it here
            // reaches future items made from it.
            route.LinkDefault.Prioritizes = picture.PrioritizesByDefault;

            if (route.Files is { } files)
            {
                files.Governor.Hold(picture.IsHeld);
                files.Governor.Follow(picture.Budget);
                files.Pump();
            }
        });

    internal void Beat(InstallationId display, PictureBeat beat) =>
        Post(() =>
        {
            if (!routes.TryGetValue(display, out var route) || route.Files is not { } files) return;

            Judged(files, () => files.Governor.Beat(beat, files.IsWaiting, ports.Clock.Now));
            files.Log.Beat(files.Governor, files.IsAnswered);
        });

    internal void Reported(InstallationId display, TimeSpan wireP95) =>
        Post(() =>
        {
            if (!routes.TryGetValue(display, out var route) || route.Files is not { } files) return;

            Judged(files, () => files.Governor.Report(wireP95, ports.Clock.Now));
        });

    internal void Lost(InstallationId display) => Post(() =>
    {
        if (!routes.TryGetValue(display, out var route)) return;

        CloseFiles(display, route);
        route.Lost();
    });

    internal void Forgotten(InstallationId display) => Post(() =>
    {
        if (routes.Remove(display, out var route))
        {
            CloseFiles(display, route);
            FailUploads(route);
        }

        if (registered.ContainsKey(display)) RemoveLocation(display);
    });

    /// <summary>Appends to the Computer's mailbox, the only place its state moves.</summary>
    private void Post(Action action) => mailbox.Post(() => Apply(action));

    private Task Run(Action action) => mailbox.Run(() => Apply(action));

    private void Apply(Action action)
    {
        // After disposal every queued action is dropped, including callbacks already posted from
        // connections and file locations.
        if (isDisposed) return;

        action();
        Evaluate();
    }

    private bool IsAllowed => IsOn && pro.IsAllowed;

    /// <summary>
    /// Closes connections that should not exist anymore, opens the ones that should, serves ready locations and publishes — runs after
    /// every action so the decisions never live in more than one place.
    /// </summary>
    private void Evaluate()
    {
        foreach (var (display, route) in routes)
        {
            if (!Keeps(route)) CloseFiles(display, route);
            else if (ShouldDial(route)) Dial(display, route);

            // A ready location Windows refused is not tried again here.
            if (IsOn && route is { State: DisplayFilesState.Available, Name: { } name, IsLocationRefused: false } && !served.Contains(display))
                route.IsLocationRefused = !Serve(display, name);
        }

        Publish();
        FollowTransfers();
    }

    /// <summary>Connects the named Display's visible file location and remembers it as served.</summary>
    private bool Serve(InstallationId display, string name)
    {
        if (!roots.Connect(display, name, calls))
        {
            ports.Log.Write(LogLevel.Warning, LogCategory, $"Windows refused the files location of {display}");

            return false;
        }

        served.Add(display);
        registered.TryAdd(display, name);

        return true;
    }

    /// <summary>Withdraws the Display's local file location and forgets its registration.</summary>
    private void RemoveLocation(InstallationId display)
    {
        roots.Remove(display);

        served.Remove(display);
        registered.Remove(display);
    }

    private void Publish()
    {
        var projection = IsAllowed
            // A Display remains visible while its local location is registered, even after its connection stops.
            ? routes.Where(entry => entry.Value.Connection != null || registered.ContainsKey(entry.Key))
                .Select(entry => (entry.Key, entry.Value))
                .Concat(registered.Keys.Where(display => !routes.ContainsKey(display)).Select(display => (display, new FilesRoute())))
                .Select(entry => new DisplayFilesRow(
                    entry.Item1, entry.Item2.Name ?? registered.GetValueOrDefault(entry.Item1, ""),
                    entry.Item2.State, entry.Item2.IsTouchDisplay))
                .OrderBy(row => row.Name, StringComparer.CurrentCulture)
                .ToList()
            : [];

        // Publishing is skipped when nothing changed, so listeners are not woken on every action.
        if (projection.SequenceEqual(rows)) return;

        rows = projection;
        Changed?.Invoke(projection);
    }

    /// <summary>
    /// Returns the persistent 32-byte seed the local files identity is derived from, reading the protected local store lazily and
    /// creating it when absent. Null when it cannot be read or kept; once read, the cached value keeps all later opens consistent.
    /// </summary>
    private byte[]? IdentitySeed()
    {
        lock (identityGate)
        {
            if (identitySeed != null || isIdentityUnreadable) return identitySeed;

            var stored = ports.SecureStore.Read(IdentityRecord);
            // Only a seed of exactly the expected length is accepted; a stored value of any other
            // length falls through to the status check below.
            if (stored is { Status: SecureReadStatus.Found, Value.Length: IdentitySeedLength } read)
            {
                return identitySeed = read.Value;
            }

            // Anything other than absent, including a read value of the wrong length, marks the
            // identity unreadable for the rest of the process, so later dials fail without
            // touching the store again.
            if (stored.Status != SecureReadStatus.Absent)
            {
                ports.Log.Write(LogLevel.Warning, LogCategory, "The stored files identity cannot be read; files stay off");

                isIdentityUnreadable = true;

                return null;
            }

            // A new seed is made only when nothing is stored; if writing it fails, null is
            // returned and nothing is cached, so the next call tries again.
            var generated = RandomNumberGenerator.GetBytes(IdentitySeedLength);

            return ports.SecureStore.Write(IdentityRecord, generated) ? identitySeed = generated : null;
        }
    }

    /// <summary>A Proceed parked behind other files traffic can never be sent once the link is gone: the local app must not wait on a
    /// link that may never come back.</summary>
    private void FailUploads(FilesRoute route)
    {
        while (route.Uploads.TryDequeue(out var queued)) queued.Source.Fail(SyncRootFailure.Offline);

        route.Batches.Clear();
        route.BatchFolders.Clear();
    }

    /// <summary>The open connection to ask right now — sharing allowed and connection up — and null otherwise.</summary>
    private FilesConnection? Available(InstallationId display) =>
        IsAllowed && routes.TryGetValue(display, out var route) && route is { Files: { } files, Access: "allowed" } ? files : null;

    public event Action<IReadOnlyList<FileTransferRow>, bool>? TransfersChanged;

    private readonly FileTransferRows transferRows = new();
    private readonly HashSet<int> measuring = [];
    private IReadOnlyList<FileTransferRow> publishedTransfers = [];

    /// <summary>Stops a transfer by its row id, and records the cancellation when something stopped.</summary>
    public void Cancel(int rowId) => Post(() =>
    {
        var row = transferRows.Rows.FirstOrDefault(row => row.Id == rowId);

        // Failed rows are not stopped again; analytics is recorded only when something actually
        // stopped.
        if (row is { IsCancellable: true, State: not FileTransferState.Failed } && routes.TryGetValue(row.Display, out var route) &&
            Stop(route, row))
        {
            ports.Analytics.Record(new AnalyticsEvent.FilesTransferCancelled(row.Direction, row.IsFolder));
        }
    });

    /// <summary>Moves a transfer's own priority while files are allowed; the connection learns of it too when it carries the transfer.</summary>
    public void Prioritize(int rowId, bool prioritized) => Post(() =>
    {
        // A row already at the asked priority, or one with no priority object found, is left alone
        // so analytics records only real changes.
        if (!IsAllowed || transferRows.Rows.FirstOrDefault(row => row.Id == rowId) is not { MayPrioritize: true } row ||
            row.IsPrioritized == prioritized || !routes.TryGetValue(row.Display, out var route) ||
            PriorityOf(route, row) is not { } priority)
        {
            return;
        }

        priority.Choose(prioritized);
        // A queued item has no live connection entry yet, so the connection may not know the row;
        // its own priority object is changed first.
        route.Files?.Prioritized(row.Id, prioritized);

        transferRows.SetPrioritized(row.Id, prioritized);
        PublishTransfers(false);

        ports.Analytics.Record(new AnalyticsEvent.FilesTransferPrioritized(row.Direction, row.IsFolder, prioritized));
    });

    /// <summary>Clears one row and publishes the rows again.</summary>
    public void Clear(int rowId) => Post(() =>
    {
        transferRows.Clear(rowId);
        PublishTransfers(false);
    });

    /// <summary>Tells the rows that the person closed the list, and publishes them again.</summary>
    public void ClosedByPerson() => Post(() =>
    {
        transferRows.ClosedByPerson();
        PublishTransfers(false);
    });

    /// <summary>Wraps one waiting Proceed with the context known only here — the memberships of its folder and the link's remembered
    /// default; null when its folder's batch refuses it.</summary>
    private QueuedUpload? Queued(InstallationId display, FilesRoute route, IFileUpload upload)
    {
        var now = ports.Clock.Now;
        var membership = route.Batches.Join(Names(upload.Parent), now);

        // A refused membership fails the upload as cancelled by the person.
        if (membership.IsRefused) return null;

        var batch = membership.Batch;

        // A folder upload outside any batch opens a new batch named after the folder and starts
        // measuring it, so its size can be shown.
        if (upload.IsFolder && batch == null)
        {
            var location = upload.Parent.Child(upload.Name, 0);

            // Batch ids and transfer ids come from the same counter, which is also shared with the
            // transfer log, so a row id never names two transfers.
            batch = ++transfers;
            route.Batches.Open(batch.Value, upload.Name, Names(location), new FileTransferPriority(route.LinkDefault), now);
            route.BatchFolders[batch.Value] = location;

            Measure(display, route, batch.Value);
        }

        var priority = batch is { } member ? route.Batches.PriorityOf(member) : null;

        return new QueuedUpload(upload, ++transfers, batch, priority ?? new FileTransferPriority(route.LinkDefault));
    }

    /// <summary>Arms a fixed-rate sampler while any route has something to project, so several copies share one cheap redraw and an
    /// idle place costs nothing at all.</summary>
    private void FollowTransfers()
    {
        // The sampler is armed only once at a time; it is not re-armed here while already pending,
        // and an idle state arms nothing.
        if (!timers.IsArmed(SamplerKey) &&
            routes.Values.Any(route => route.EndedTransfers.Count > 0 || (IsAllowed && route.HasTransfers)))
        {
            timers.Arm(SamplerKey, SampleInterval, SampleTransfers);
        }
    }

    /// <summary>Folds every route's granted transfers and pending items into one projection, and repairs a batch whose real size outgrew
    /// its measurement.</summary>
    private void SampleTransfers()
    {
        var now = ports.Clock.Now;
        var projection = routes.SelectMany(entry => Sampled(entry.Key, entry.Value, now)).ToList();

        // When files are not allowed an empty projection is folded, which clears the live rows.
        var changed = transferRows.Fold(IsAllowed ? projection : [], DisplayName, now);

        PublishTransfers(changed);
    }

    private List<FileTransferSample> Sampled(InstallationId display, FilesRoute route, MonotonicInstant now)
    {
        var samples = route.Files?.Samples(now) ?? [];
        var waiting = Available(display) == null ? FileTransferPhase.WaitingForDisplay : FileTransferPhase.Queued;

        samples.AddRange(route.Uploads.Select(queued => new FileTransferSample(
            queued.Transfer, display, FileTransferDirection.Upload, queued.Source.Name, queued.Batch, 0, queued.Source.Size, waiting,
            queued.IsCancellable)
            { IsPrioritized = queued.Priority.IsPrioritized }));

        // Ended transfers ride along once, until this projection takes them.
        var ended = route.EndedTransfers.ToList();

        // Ended samples are cleared as soon as they are copied, so each is reported in exactly one
        // projection.
        route.EndedTransfers.Clear();

        foreach (var sample in ended.Where(sample => sample.Batch is not null)) route.Batches.Ended(sample, now);

        var heads = route.Batches.Heads(display, samples, now);

        foreach (var head in heads)
        {
            var sum = samples.Where(sample => sample.Batch == head.Id).Aggregate(head.Done, (sum, sample) => sum + sample.Done);

            // Heads that ended release their source folder; live heads are remeasured only when
            // their bytes done exceed the measured size.
            if (head.Phase.HasEnded) route.BatchFolders.Remove(head.Id);
            else if (route.Batches.Outgrew(head.Id, sum)) Measure(display, route, head.Id);
        }

        var transferring = new List<FileTransferSample>(samples);

        transferring.AddRange(ended.Where(sample => sample.Batch is null));
        transferring.AddRange(heads);

        return transferring;
    }

    /// <summary>Measures a batch's source folder off the mailbox; the measurement lands on it when it comes.</summary>
    private void Measure(InstallationId display, FilesRoute route, int batch)
    {
        // A batch is measured at most once at a time; without a remembered folder it is not
        // measured at all.
        if (!route.BatchFolders.TryGetValue(batch, out var folder) || !measuring.Add(batch)) return;

        // The continuation posts back to the mailbox, so the result lands in order with other
        // state changes even if the measurement finishes on another thread.
        roots.LocalSize(display, folder).ContinueWith(measured =>
            Post(() =>
            {
                measuring.Remove(batch);

                if (measured is { IsCompletedSuccessfully: true, Result: { } bytes }) route.Batches.Measured(batch, bytes);
            }), TaskContinuationOptions.ExecuteSynchronously);
    }

    /// <summary>To stop a file copy is to withdraw it while it waits or cancel it on the connection; to cancel a folder copy is to cancel
    /// its batch, its waiting members and its work on the connection.</summary>
    private bool Stop(FilesRoute route, FileTransferRow row)
    {
        if (!row.IsFolder)
        {
            // A copy still queued is withdrawn locally; only one already on the connection is
            // cancelled there.
            if (StopWaiting(route, queued => queued.Transfer == row.Id)) return true;

            return route.Files?.Cancel(row.Id) == true;
        }

        // A folder row that the batches do not cancel reports nothing stopped, and its members are
        // left in place.
        if (!route.Batches.Cancel(row.Id, ports.Clock.Now)) return false;

        StopWaiting(route, queued => queued.Batch == row.Id);
        route.Files?.CancelBatch(row.Id);

        return true;
    }

    /// <summary>The priority object whose choice the connection honours, wherever the transfer currently is: its own item while the copy has
    /// not reached it, otherwise the live instance.</summary>
    private static FileTransferPriority? PriorityOf(FilesRoute route, FileTransferRow row) =>
        row.IsFolder ? route.Batches.PriorityOf(row.Id) : route.Uploads.FirstOrDefault(queued => queued.Transfer == row.Id)?.Priority ?? route.Files?.PriorityOf(row.Id);

    /// <summary>Withdraws whatever matches a not-yet-started Proceed and fails its source as cancelled; the queue keeps the rest — in
    /// order even after a mid-queue withdrawal — so a following batch's Proceed cannot be reordered ahead of its members.</summary>
    private static bool StopWaiting(FilesRoute route, Func<QueuedUpload, bool> stops)
    {
        var stopped = Withdraw(route.Uploads, stops);

        stopped.ForEach(queued => queued.Source.Fail(SyncRootFailure.CancelledByPerson));

        return stopped.Count > 0;
    }

    /// <summary>Removes the matching requests from the queue, preserving the others' order.</summary>
    private static List<QueuedUpload> Withdraw(Queue<QueuedUpload> waiting, Func<QueuedUpload, bool> takes)
    {
        // Matching is done in one pass and the queue rebuilt from the rest, which keeps the order
        // of the remaining uploads.
        var stopped = waiting.Where(takes).ToList();

        if (stopped.Count > 0)
        {
            var kept = waiting.Where(queued => !takes(queued)).ToList();

            waiting.Clear();
            kept.ForEach(waiting.Enqueue);
        }

        return stopped;
    }

    /// <summary>Publishes the projection, reporting whether the copy list appeared — the one rare change that must spring the drawer open.</summary>
    private void PublishTransfers(bool opens)
    {
        var transfers = transferRows.Rows;

        // A request to open the drawer is always published, even when the rows are unchanged.
        if (!opens && transfers.SequenceEqual(publishedTransfers)) return;

        publishedTransfers = transfers;
        TransfersChanged?.Invoke(transfers, opens);
    }

    private string DisplayName(InstallationId display) => routes.GetValueOrDefault(display)?.Name ?? registered.GetValueOrDefault(display, "");

    /// <summary>The root's number followed by the path's names.</summary>
    private static IReadOnlyList<string> Names(FileLocation location) =>
        new[] { location.Root.ToString(CultureInfo.InvariantCulture) }.Concat(location.Path).ToArray();

    // Carries the files connection's callbacks onto the mailbox, dropping those of a connection that is no longer the route's.
    private sealed class ConnectionEvents(ComputerFiles owner, InstallationId display) : IFilesChannelListener, IMediaChannelListener
    {
        public EngineFiles? Handle { get; set; }

        public void Opened(InstallationId? signed, ConnectionIdentity identity) => On(route => owner.OnOpened(display, route, signed, identity));

        public void Received(ushort kind, byte[] body) => On(route => owner.OnReceived(display, route, kind, body));

        public void Content(uint request, ulong offset, byte[] chunk) =>
            On(route => route.Files?.Content(request, offset, chunk), evaluates: false);

        public void Closed(ConnectionClose close) => On(route => owner.OnClosed(display, route, close));

        private void On(Action<FilesRoute> action, bool evaluates = true) => owner.mailbox.Post(() =>
        {
            // The handle check drops callbacks from a connection the route has since replaced, so
            // an old connection's late messages never act on the new one.
            if (owner.isDisposed || !owner.routes.TryGetValue(display, out var route) || route.Files is not { } files ||
                files.Handle != Handle) return;

            files.Heard();
            action(route);
            // A content chunk skips the full re-evaluation for speed, but if handling it replaced
            // or dropped the route's connection the decisions must still be re-run.
            if (evaluates || !ReferenceEquals(route.Files, files)) owner.Evaluate();
        });
    }

    private sealed class SyncRootCalls(ComputerFiles owner) : IFileSyncRootListener
    {
        public void List(InstallationId display, IFolderListing listing) => owner.Post(() =>
        {
            if (owner.Available(display) is { } files) files.List(listing);
            else listing.Fail(SyncRootFailure.Offline);
        });

        public void Fetch(InstallationId display, IFileFetch fetch) => owner.Post(() =>
        {
            if (owner.Available(display) is { } files) files.Fetch(fetch);
            else fetch.Fail(SyncRootFailure.Offline);
        });

        public void CancelFetch(InstallationId display, IFileFetch fetch) => owner.Post(() => owner.Available(display)?.CancelFetch(fetch));

        public void Change(InstallationId display, IItemChange change) => owner.Post(() =>
        {
            if (owner.Available(display) is { } files) files.Change(change);
            else change.Fail(SyncRootFailure.Offline);
        });

        public void Upload(InstallationId display, IFileUpload upload) => owner.Post(() =>
        {
            // Uploads are refused outright while the switch is off; otherwise they are queued even
            // with no connection and wait for one.
            if (!owner.IsOn)
            {
                upload.Fail(SyncRootFailure.Offline);

                return;
            }

            var route = owner.routes.GetOrAdd(display);

            if (owner.Queued(display, route, upload) is not { } queued)
            {
                upload.Fail(SyncRootFailure.CancelledByPerson);

                return;
            }

            route.Uploads.Enqueue(queued);

            // Pump even when nothing starts now: a connection with nothing in flight has nothing moving that would re-ask the
            // scheduler.
            owner.Available(display)?.Pump();
        });

        public void CancelUpload(InstallationId display, IFileUpload upload) => owner.Post(() =>
        {
            if (!owner.routes.TryGetValue(display, out var route)) return;

            var withdrawn = Withdrawn(route.Uploads, upload);

            // A cancellation that touches neither the queue nor the connection is ignored, so the
            // upload is not failed twice.
            if (!withdrawn && route.Files?.CancelUpload(upload) != true) return;

            upload.Fail(SyncRootFailure.Cancelled);
        });

        private static bool Withdrawn(Queue<QueuedUpload> waiting, IFileUpload upload) =>
            Withdraw(waiting, queued => ReferenceEquals(queued.Source, upload)).Count > 0;
    }

    private enum FilesTimer { Retry, Pump, Ask, Sample }
}
