using ObdaRix.Domain;
using ObdaRix.Wire;

namespace ObdaRix.Application;

// Domain's text-focus module composed with its input knowledge, keyed by the
// transport: one follow flag, one tap detector and one outbox per opening.
// The tracker does not know which phone is asking — the server delivers each
// message only on its own transport — and the watch is started or ended once
// for the whole table, so a tap and a focus change both ask through the same
// serialized reads, with no timing race.
internal sealed class TextFocusTracker : ITextFocusListener
{
    // Once a tap has been read, how long the focused control is re-read after it
    // so a control that populates late is not missed.
    private static readonly TimeSpan[] LaterTapReads =
    [
        TimeSpan.FromMilliseconds(200), TimeSpan.FromMilliseconds(600),
    ];

    private readonly ITextFocusWatch watch;
    private readonly IMonitorBounds layout;
    private readonly IClock clock;
    private readonly Action<InstallationId, TextFocus> deliver;
    private readonly SerialMailbox mailbox;
    private readonly Dictionary<InstallationId, Follower> followers = [];
    private readonly MailboxTimers<int> tapReads;
    private readonly MailboxTimers<InstallationId> heldReleases;
    private IDisposable? watching;
    private bool isReading;
    private bool readQueued;
    private (InstallationId, PicturePoint)? queuedTap;

    public TextFocusTracker(ITextFocusWatch watch, IMonitorBounds layout, IClock clock,
        ILog log, Action<InstallationId, TextFocus> deliver)
    {
        this.watch = watch;
        this.layout = layout;
        this.clock = clock;
        this.deliver = deliver;
        mailbox = new SerialMailbox(log, null);
        tapReads = new MailboxTimers<int>(clock, mailbox.Post);
        heldReleases = new MailboxTimers<InstallationId>(clock, mailbox.Post);
    }

    public void Switched(InstallationId display, bool onScreen) =>
        mailbox.Post(() =>
        {
            // Each switch gives the display a fresh outbox and drops any pending held release, so
            // nothing from the previous session is released later.
            var follower = followers.GetOrAdd(display);
            follower.IsOn = onScreen;
            follower.Outbox = new TextFocusOutbox();
            heldReleases.Cancel(display);
            FollowChanged(display);
        });

    public void Aim(InstallationId display, MonitorOutput monitor) =>
        mailbox.Post(() =>
        {
            followers.GetOrAdd(display).Monitor = monitor;
            FollowChanged(display);
        });

    public void Posted(InstallationId display, PointerEvents input) =>
        mailbox.Post(() => Tapped(display, follower => follower.Taps.Tap(input)));

    public void Posted(InstallationId display, PenEvents input) =>
        mailbox.Post(() => Tapped(display, follower => follower.Taps.Tap(input)));

    public void FocusChanged() =>
        mailbox.Post(() =>
        {
            if (watching is not null)
            {
                Read(null);
            }
        });

    public void Stop() =>
        mailbox.Post(() =>
        {
            followers.Clear();
            heldReleases.CancelAll();
            StopWatching();
        });

    private void Tapped(InstallationId display, Func<Follower, PicturePoint?> tap)
    {
        // Samples from displays that are not followed are not fed to a detector at all, so a press
        // there is never remembered.
        if (followers.GetValueOrDefault(display) is not { IsFollowed: true } follower
            || tap(follower) is not { } point)
        {
            return;
        }

        follower.Outbox.Tapped();
        // A new tap replaces the follow-up reads of an earlier one; timer ids are just the indexes
        // of LaterTapReads.
        tapReads.CancelAll();
        Read((display, point));
        for (int i = 0; i < LaterTapReads.Length; i++)
        {
            tapReads.Arm(i, LaterTapReads[i], () => Read((display, point)));
        }
    }

    private void FollowChanged(InstallationId display)
    {
        var follower = followers[display];
        // After this removal, followers[display] no longer exists, so later lookups for this
        // display must tolerate its absence.
        if (follower is { IsOn: false, Monitor: null })
        {
            // Neither on screen nor aimed at a monitor: nothing is left worth
            // keeping in the table.
            followers.Remove(display);
            heldReleases.Cancel(display);
        }
        // The watch is shared by every follower: it starts with the first followed display and
        // stops once none are left.
        bool any = followers.Values.Any(follower => follower.IsFollowed);
        if (any && watching is null)
        {
            watching = watch.Watch(this);
        }
        else if (!any)
        {
            StopWatching();
        }
    }

    private void StopWatching()
    {
        watching?.Dispose();
        watching = null;
        // Follow-up tap reads are dropped with the watch so they cannot query focus once nobody
        // follows.
        tapReads.CancelAll();
    }

    // Focus queries are asynchronous enough to be slower than taps: never start
    // another before the last one resolved, and let the newest tap win what will
    // reach every follower, so no phone's state waits behind a read that stopped
    // mattering.
    private void Read((InstallationId, PicturePoint)? tap)
    {
        // A plain focus change keeps any queued tap, so a tap waiting behind a running read is not
        // lost.
        queuedTap = tap ?? queuedTap;
        readQueued = true;
        if (!isReading)
        {
            ReadNext();
        }
    }

    private void ReadNext()
    {
        // isReading stays true exactly while a read is in flight; it drops only when the queue
        // runs out.
        isReading = readQueued;
        if (!readQueued)
        {
            return;
        }
        var tap = queuedTap;
        readQueued = false;
        queuedTap = null;
        watch.Read().ContinueWith(read =>
        {
            // The continuation runs on a driver thread, so it hands the answer to
            // the mailbox before resolving.
            mailbox.Post(() =>
            {
                // A failed or faulted read is published as no field, which clears every follower
                // the same way a lost focus does.
                Publish(read.IsCompletedSuccessfully ? read.Result : null, tap);
                ReadNext();
            });
        }, TaskContinuationOptions.ExecuteSynchronously);
    }

    // What each follower learns is its own screen's business: Placement measures
    // it against its bounds, and a tap counts only where it landed on that
    // screen — the same point means nothing anywhere else.
    private void Publish(FocusedTextField? field, (InstallationId, PicturePoint)? tap)
    {
        var now = clock.Now;
        foreach (var (display, follower) in followers)
        {
            if (follower is not { IsOn: true, Monitor: { } monitor })
            {
                continue;
            }
            // A screen without resolvable bounds is a display that went away; its
            // outbox then expires what it last told the phone, same as a Clear.
            var bounds = field is null ? null : layout.Bounds(monitor);
            var report = bounds is null ? null : TextFocusPlacement.Report(field!,
                new DesktopFrame(bounds.Value.Left, bounds.Value.Top,
                    bounds.Value.Width, bounds.Value.Height),
                tap?.Item1 == display ? tap?.Item2 : null);
            Act(follower.Outbox.Offer(report, now), display, follower);
        }
    }

    private void Act(TextFocusStep step, InstallationId display, Follower follower)
    {
        switch (step)
        {
            case TextFocusStep.Send send:
                deliver(display, KeyboardWire.Focus(send.Report));
                break;
            case TextFocusStep.Hold { Until: var until }:
                // A hold already waiting for this display keeps its own deadline instead of being
                // rearmed.
                if (!heldReleases.IsArmed(display))
                {
                    heldReleases.Arm(display, until - clock.Now, () =>
                    {
                        // The display may have stopped being followed while the hold waited; then
                        // the outbox is not released.
                        if (follower.IsFollowed)
                        {
                            Act(follower.Outbox.Release(clock.Now), display, follower);
                        }
                    });
                }
                break;
        }
    }

    // One per transport: its own tap, its own outbox, its own monitor — phones
    // can look at different displays at once.
    private sealed class Follower
    {
        public bool IsOn { get; set; }
        public MonitorOutput? Monitor { get; set; }
        public TapDetector Taps { get; } = new();
        public TextFocusOutbox Outbox { get; set; } = new();
        public bool IsFollowed => IsOn && Monitor is not null;
    }
}
