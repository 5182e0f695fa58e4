using ObdaRix.Domain;

namespace ObdaRix.Application;

// Which machine draws the console, and on which Displays.
//
// While a streamed app is on the console, the Host yields, and the app shows the console
// itself. Otherwise the Host draws it on the record's Displays.
public sealed partial class HostConsole : IConsoleClientsListener, IDisposable
{
    private const string Category = "console";

    private readonly IConsoleClients clients;
    private readonly IConsoleSessions consoleSessions;
    private readonly IConsoleRecords records;
    private readonly IEntitlementVerifier verifier;
    private readonly IConsoleAppStarter appStarter;     // launches the app, when none is attached
    private readonly IRestartSignal restarts;
    private readonly Func<ConsoleRecord, IConsoleStreams> streamsFor;
    private readonly ComputerStatusBoard board;
    private readonly ConsoleTally tally;
    private readonly IClock clock;
    private readonly ILog log;

    private readonly SerialMailbox mailbox;
    private readonly MailboxTimers<HostTimer> timers;

    private enum HostTimer { EntitlementChange, SigningOut }

    // Everything below is read and written on the mailbox.
    private ConsoleRecord? record;                                  // the record we have adopted, if any
    private EntitlementSnapshot? entitlement;
    private readonly Dictionary<int, ConsoleClient> apps = [];
    private bool showsConsole;
    private ConsoleState? console;                                  // the console session and its user
    private IReadOnlyList<InstallationId> streaming = [];           // Displays whose sessions are connected now
    private IConsoleStreams? streams;                                // drawing the console, if we are
    private ConsoleRecord? shown;                                    // what the streams were drawing
    private ConsoleUser? appStartedFor;                              // asked the launcher for an app
    private ConsoleUser? appCameFor;                                 // withdrew for an app
    private MonotonicInstant startedAt;                              // when this Host did
    private ConsoleUser? handedFor;                                  // an app handed over, until someone else
    private int? signingOut;                                         // the console under a sign-out's five seconds
    private bool isYielded;
    private bool isRetiring;
    private bool isEnding;
    private bool isShutdownNoticed;
    private Task quitting = Task.CompletedTask;

    private IDisposable? serving;
    private IDisposable? watching;

    public HostConsole(
        IConsoleClients clients,
        IConsoleSessions consoleSessions,
        IConsoleRecords records,
        IEntitlementVerifier verifier,
        IConsoleAppStarter appStarter,
        IRestartSignal restarts,
        Func<ConsoleRecord, IConsoleStreams> streamsFor,
        ComputerStatusBoard board,
        ConsoleTally tally,
        IClock clock,
        ILog log)
    {
        this.clients = clients;
        this.consoleSessions = consoleSessions;
        this.records = records;
        this.verifier = verifier;
        this.appStarter = appStarter;
        this.restarts = restarts;
        this.streamsFor = streamsFor;
        this.board = board;
        this.tally = tally;
        this.clock = clock;
        this.log = log;

        mailbox = new SerialMailbox(log, clock);
        timers = new MailboxTimers<HostTimer>(clock, mailbox.Post);
    }

    // ---------------------------------------------------------------------------
    // Starting
    // ---------------------------------------------------------------------------

    // Starts on the mailbox: adopt what the record holds, then follow the board and the
    // console sessions. Sequential, because the adoption has to land before the first decision.
    public void Start()
    {
        mailbox.Post(() =>
        {
            startedAt = clock.Now;

            var loaded = records.Load();
            record = loaded;
            entitlement = Verified(loaded);
            log.Write(LogLevel.Info, Category, loaded is null
                ? "No console record"
                : $"The console record holds {loaded.Displays.Count} Displays");

            board.Changed += OnBoard;
            serving = clients.Serve(this);
            watching = consoleSessions.Watch(state => mailbox.Post(() =>
            {
                console = state;
                Follow();
            }));
        });
    }

    // The Host's end: settles, then waits until every stream is gone. Idempotent.
    public async Task Quit(bool forUpdate)
    {
        await mailbox.Run(() => EndForGood(forUpdate)).ConfigureAwait(false);
        await quitting.ConfigureAwait(false);
    }

    // Windows woke from sleep; the streams, if any, are told.
    public void SystemDidWake()
    {
        mailbox.Post(() => streams?.SystemDidWake());
    }

    // ---------------------------------------------------------------------------
    // Clients
    // ---------------------------------------------------------------------------

    void IConsoleClientsListener.Attached(ConsoleClient client, ConsoleAttach attach)
    {
        mailbox.Post(() =>
        {
            // Only pipe version 4 is served. Another version still gets an answer in version 4
            // with no Displays, no counters and no owner, so it learns what this Host speaks, but
            // it is never added to apps and so never counts toward the turn.
            if (attach.Version != 4)
            {
                log.Write(LogLevel.Warning, Category, $"An app speaking pipe version {attach.Version} attached from session {client.Session}; it is left alone");
                clients.Answer(client, new(4, [], ConsoleCounters.None, false, null));
                return;
            }

            // Keyed by client id, so a second attach of the same client replaces the first rather
            // than counting twice.
            apps[client.Id] = client;
            isShutdownNoticed = false;   // a new app on the console is reason to believe in it again
            log.Write(LogLevel.Info, Category, $"The app of session {client.Session} attached while the Host streams {streaming.Count} Displays");
            // tally.Take is called once per attach, so each attaching app receives the counters
            // gathered since the previous take.
            clients.Answer(client, new ConsoleAttached(4, StreamedDisplays(), tally.Take(clock.Now), showsConsole, record?.OwnerComputer));
            Follow();
        });
    }

    void IConsoleClientsListener.Published(ConsoleClient client, ConsolePublish publish)
    {
        mailbox.Post(() =>
        {
            // Only the session of a client we have counted, and one that holds the console.
            if (!apps.ContainsKey(client.Id) || console?.Session != client.Session)
            {
                log.Write(LogLevel.Warning, Category, $"A publish from session {client.Session}, which does not hold the console, is ignored");
                return;
            }

            // The record's current owner computer is carried into the proposal, so a publish keeps
            // the computer the record already names.
            var proposed = publish.RecordOf(client.UserSid, record?.OwnerComputer);
            if (proposed.Problem is { } problem)
            {
                log.Write(LogLevel.Warning, Category, $"A publish is ignored: {problem}");
                return;
            }

            // An account with no Display of its own does not replace another owner's record.
            if (proposed.Displays.Count == 0 && record is { } kept && kept.OwnerSid != client.UserSid)
            {
                log.Write(LogLevel.Info, Category, "An account with no Display of its own keeps the last one's record");
                return;
            }

            var newEntitlement = Verified(proposed);

            // While the record is for the same owner, a publish bearing an older entitlement
            // never replaces it.
            if (record?.OwnerSid == proposed.OwnerSid
                && newEntitlement?.IssuedAt is { } issued
                && entitlement?.IssuedAt is { } known
                && issued < known)
            {
                log.Write(LogLevel.Warning, Category, "A publish is ignored: its entitlement was issued before the one the record holds");
                return;
            }

            isShutdownNoticed = false;   // fresh knowledge of Displays is reason to believe in them again

            // Taken before the save, because after it record is no longer null and the first
            // record could not be recognised.
            var firstRecord = record is null;
            // Only a successful save changes the record in memory. On failure the old record and
            // entitlement stay, and nothing is told or decided.
            if (records.Save(proposed))
            {
                record = proposed;
                entitlement = newEntitlement;

                log.Write(LogLevel.Info, Category, $"The console record now holds {proposed.Displays.Count} Displays");

                // The first record is told to every attached app.
                if (firstRecord)
                    TellApps();

                Follow();
            }
        });
    }

    void IConsoleClientsListener.Take(ConsoleClient client, ConsoleTake take)
    {
        mailbox.Post(() =>
        {
            if (!IsTrusted(client))
            {
                log.Write(LogLevel.Warning, Category, $"A take from session {client.Session}, neither the console's nor the owner's, is ignored");
                return;
            }

            log.Write(LogLevel.Info, Category, $"The app of session {client.Session} takes {take.Display}");

            // With no streams, the answer waits for whatever retire is under way.
            var released = streams?.Release(take.Display, appSignsIn: !take.GivesBack) ?? quitting;

            // Not awaited, so the mailbox is not held while the release completes. The answer is
            // sent from whatever thread completes it, not from the mailbox.
            _ = AnswerWhenReleased();

            async Task AnswerWhenReleased()
            {
                await released.ConfigureAwait(false);
                clients.Released(client, new ConsoleReleased(take.Display));
            }
        });
    }

    void IConsoleClientsListener.Hand(ConsoleClient client, ConsoleHand hand)
    {
        mailbox.Post(() =>
        {
            log.Write(LogLevel.Info, Category, $"The app of session {client.Session} hands over {hand.Displays.Count} Displays");
            isShutdownNoticed = false;   // the app clearly believes in its own Displays

            // While the handing session holds the console, it is taken as signing out for
            // five seconds, and the handed user's app no longer counts.
            if (console is { } during && client.Session == during.Session)
            {
                // handedFor stays until another user is on the console. Follow and AppCame ignore
                // this user's app and arrival, so the Host may draw again while that session signs
                // out.
                handedFor = during.User;
                signingOut = during.Session;
                // Arming again is assumed to replace a pending sign-out deadline, so a second hand
                // restarts the five seconds.
                timers.Arm(HostTimer.SigningOut, TimeSpan.FromSeconds(5), EndSignOut);
                streams?.ConsoleChanged(WithSignOut(during));
            }

            Follow();
        });
    }

    // The console's own app, or the record owner's, announced that Windows shuts down.
    // The note is forgotten once a new app attaches, or a publish or a hand comes in.
    void IConsoleClientsListener.ShutDown(ConsoleClient client)
    {
        mailbox.Post(() =>
        {
            if (!IsTrusted(client))
            {
                log.Write(LogLevel.Warning, Category, $"A shutdown notice from session {client.Session}, neither the console's nor the owner's, is ignored");
                return;
            }

            log.Write(LogLevel.Info, Category, $"The app of session {client.Session} says Windows shuts down");
            isShutdownNoticed = true;
            // Cancelled before retiring, so a pending EndSignOut cannot run Follow after the
            // notice.
            timers.CancelAll();   // the sign-out's deadline among them

            // Retire does nothing without streams. isShutdownNoticed still holds the Host back in
            // later turns until an attach, publish or hand clears it.
            Retire(forUpdate: false, restarting: restarts.IsRestarting());
        });
    }

    void IConsoleClientsListener.Detached(ConsoleClient client)
    {
        mailbox.Post(() =>
        {
            if (apps.Remove(client.Id))
            {
                log.Write(LogLevel.Info, Category, $"The app of session {client.Session} left");
                Follow();
            }
        });
    }

    // ---------------------------------------------------------------------------
    // Following the board and the console
    // ---------------------------------------------------------------------------

    public void Dispose()
    {
        board.Changed -= OnBoard;
        serving?.Dispose();
        watching?.Dispose();
        streams?.Dispose();
    }

    // ---------------------------------------------------------------------------
    // Sign-out
    // ---------------------------------------------------------------------------

    // The handed session's five seconds of signing out are over.
    private void EndSignOut()
    {
        signingOut = null;
        // The streams must learn that the sign-out ended, since WithSignOut now yields false with
        // signingOut cleared.
        if (console is { } during)
            streams?.ConsoleChanged(WithSignOut(during));
        Follow();
    }

    private ConsoleState WithSignOut(ConsoleState state)
    {
        // True only for the exact session under the sign-out; a null session is never signing out.
        return state with { IsSigningOut = state.Session is { } session && session == signingOut };
    }

    // Whether a client speaks for the console: an attached app of the console's session,
    // or of the record's owner.
    private bool IsTrusted(ConsoleClient client)
    {
        // Both parts are needed. A client of the console's session counts only while it is
        // attached, and the owner's app may speak from another session.
        return apps.ContainsKey(client.Id)
            && (console?.Session == client.Session || client.UserSid == record?.OwnerSid);
    }

    private void OnBoard(ComputerStatus status)
    {
        mailbox.Post(() =>
        {
            // Only the Displays whose sessions are connected.
            var nowStreaming = status.Displays
                .Where(display => display.Session.Phase.IsConnected)
                .Select(display => display.Id)
                .ToList();

            // Order matters: the same Displays in a different order count as a change and are told
            // to the apps.
            var changed = !nowStreaming.SequenceEqual(streaming);
            streaming = nowStreaming;
            // The tally is updated on every board change, even when the connected set is
            // unchanged.
            tally.Showing(streaming, clock.Now);    // a Display stops counting when its stream ends

            if (changed)
                TellApps();
            Follow();
        });
    }

    // Tells every attached app the console picture.
    private void TellApps()
    {
        var snapshot = new ConsoleShowing(StreamedDisplays(), showsConsole, record?.OwnerComputer);
        foreach (var app in apps.Values)
            clients.Showing(app, snapshot);
    }

    // The shown record's Displays whose sessions are connected now, in its order.
    private List<ConsoleDisplay> StreamedDisplays()
    {
        // Empty while nothing is shown, so the apps hear no Displays while the Host is not
        // drawing, even if sessions are connected.
        return (shown?.Displays ?? []).Where(display => streaming.Contains(display.Id)).ToList();
    }

    // Decides who draws the console now and acts on it. Called after every event that could
    // change the answer.
    private void Follow()
    {
        // Until the first console state arrives from the session watch, no decision is made.
        if (console is not { } now)
            return;

        // The apps that are really there — the handed user's session does not count.
        var withApp = apps.Values.Select(app => app.Session)
            .Where(session => handedFor is null || now.User != handedFor || session != now.Session)
            .ToHashSet();

        if (now.User is { } top && now.Session is { } topSession && withApp.Contains(topSession))
        {
            // Seeing the app marks the user as both arrived and launched for, so the launcher is
            // not asked for a user who already has an app.
            appCameFor = top;
            appStartedFor = top;
        }

        // When FollowEntitlement is false the turn is Settling, and nothing is launched, drawn or
        // retired. Ending or a shutdown notice is passed to ConsoleOwnership.Turn with the apps on
        // the console.
        var turn = !FollowEntitlement() ? ConsoleTurn.Settling
            : ConsoleOwnership.Turn(now, withApp, AppCame(now), isEnding || isShutdownNoticed);

        // Launched before the turn is acted on.
        StartAppWhenDue(turn, now);

        switch (turn)
        {
            case ConsoleTurn.Host:
                Stream(now);
                break;

            case ConsoleTurn.App:
                YieldToApp();
                break;

            case ConsoleTurn.Nobody:
                Retire(forUpdate: false);
                break;

            case ConsoleTurn.Settling:
                // Nothing changes while the entitlement is settling.
                break;
        }
    }

    // A user whose app was already seen, or on the console since before our start — and not
    // the one a hand over left behind.
    private bool AppCame(ConsoleState now)
    {
        // A user already on the console before this Host started is taken as having its app, so a
        // restart of the Host does not draw over a console that was already in use.
        return now.User is { } user && user != handedFor
            && (user == appCameFor || user.OnConsoleSince < startedAt);
    }

    private void Stream(ConsoleState now)
    {
        // Existing streams are kept even if the record has changed since. A new record only takes
        // effect after a retire and a fresh Stream.
        if (streams is not null)
        {
            // The app let go; the Host draws again.
            if (isYielded)
            {
                isYielded = false;
                streams.Yield(false);
            }
            return;
        }

        // While the old streams are still quitting, no new ones start. RetireAsync calls Follow
        // again once they are gone.
        if (record is not { } adopted || isRetiring) { return; }

        log.Write(LogLevel.Info, Category, $"The Host shows the console on the record's {adopted.Displays.Count} Displays");

        // Shown is set before the streams start, so StreamedDisplays names this record's Displays
        // from now on.
        shown = adopted;
        streams = streamsFor(adopted);
        // The streams learn the console state before Start, with the sign-out flag applied.
        streams.ConsoleChanged(WithSignOut(now));

        // A record that names the primary Display has it put first, before the streams start.
        if (adopted.PrimaryDisplay is { } primary)
            streams.PutPrimaryFirst(primary);

        streams.Start();
    }

    // On the Host's turn, the launcher is asked for an app, once per user on the console.
    private void StartAppWhenDue(ConsoleTurn turn, ConsoleState now)
    {
        // Only once per user. A later Host turn for the same user does not launch again, even if
        // the launched app never attached.
        if (turn != ConsoleTurn.Host || now.User is not { } user || user == appStartedFor)
            return;

        appStartedFor = user;
        log.Write(LogLevel.Info, Category, $"No app of session {now.Session} is attached on the console; the launcher starts it");
        appStarter.Start();
    }

    private void YieldToApp()
    {
        if (streams is not { } current)
            return;

        if (!isYielded)
        {
            isYielded = true;
            current.Yield(true);
        }

        // With no Display connected, the Host has nothing left to draw.
        if (streaming.Count == 0)
            Retire(forUpdate: false);
    }

    // ---------------------------------------------------------------------------
    // Retiring
    // ---------------------------------------------------------------------------

    // The console ended for good. Idempotent.
    private void EndForGood(bool forUpdate)
    {
        isEnding = true;
        timers.CancelAll();
        // An update stop never counts as a restart. Otherwise the restart signal is read at the
        // moment of ending.
        Retire(forUpdate, restarting: !forUpdate && restarts.IsRestarting());
    }

    // Retires the streams, if any; quitting completes once they are gone.
    private void Retire(bool forUpdate, bool restarting = false)
    {
        // With no streams, quitting keeps its last task, so a second Quit waits on the same
        // retire. This is what makes Quit idempotent.
        if (streams is not { } retiring)
            return;

        log.Write(LogLevel.Info, Category, forUpdate ? "The Host stops for an update" : "The Host stops showing the console");

        // Cleared at once, so events arriving during the quit see no streams. isRetiring keeps
        // Stream from starting new ones until the quit completes.
        streams = null;
        shown = null;
        isYielded = false;
        isRetiring = true;

        quitting = RetireAsync(retiring, forUpdate, restarting);
    }

    private async Task RetireAsync(IConsoleStreams retiring, bool forUpdate, bool restarting)
    {
        await retiring.Quit(forUpdate, restarting).ConfigureAwait(false);
        // Disposed only after Quit completes. If Quit throws, dispose is skipped, isRetiring stays
        // set and the quitting task fails.
        retiring.Dispose();

        mailbox.Post(() =>
        {
            // Retired; the next decision may stream again.
            isRetiring = false;
            // Back on the mailbox, since isRetiring is mailbox state.
            Follow();
        });
    }

    // ---------------------------------------------------------------------------
    // The entitlement
    // ---------------------------------------------------------------------------

    private EntitlementSnapshot? Verified(ConsoleRecord? candidate)
    {
        // A record without an entitlement gives null without a warning. Only a present entitlement
        // that fails to verify is logged.
        var verified = candidate?.Entitlement is { } signed
            ? verifier.Verify(signed)
            : null;

        if (candidate?.Entitlement is not null && verified is null)
            log.Write(LogLevel.Warning, Category, "The console record's entitlement does not verify");

        return verified;
    }

    private bool ShowsOnConsole(ConsoleDisplay display)
    {
        // Connected now.
        return streaming.Contains(display.Id);
    }
}
