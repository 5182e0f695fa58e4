using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ObdaRix.Domain;
using ObdaRix.Wire;
using StagePresentation = ObdaRix.Domain.StagePresentation;
using DesktopControlState = ObdaRix.Wire.DesktopControlState;
using DesktopControlEnd = ObdaRix.Domain.DesktopControlEnd;

namespace ObdaRix.Application;

/// <summary>
/// Picture in picture and desktop control of the connected on-air displays from this computer.
///
/// Runs on its own mailbox. Captured input is queued by the capture, drained on the mailbox,
/// routed, and sent to the controlled display whenever its connection has nothing queued.
///
/// A start that draws no answer inside <see cref="AnswerDeadline"/> is treated as a refusal:
/// it is withdrawn and the error sound plays.
/// </summary>
public sealed partial class ComputerDesktop : IDesktopInputListener, IAsyncDisposable
{
    /// How long a start request waits for the display's answer before it counts as refused.
    internal static readonly TimeSpan AnswerDeadline = TimeSpan.FromSeconds(2);

    private const string LogCategory = "desktop";

    private readonly ComputerPorts ports;
    private readonly IDesktopInputCapture capture;
    private readonly IErrorSound sound;
    private readonly SerialMailbox mailbox;
    private readonly MailboxTimers<DesktopTimer> timers;
    private readonly Dictionary<InstallationId, Peer> peers = new();
    private readonly Dictionary<InstallationId, StagePresentation> presentations = new();
    private readonly ConcurrentQueue<CapturedInput> captured = new();
    private readonly Action connectionDrained;
    private int isDrainPosted;
    private volatile IReadOnlyList<DesktopToolTarget> targets = [];

    private ControlStep step = ControlStep.Idle;
    private InstallationId target;
    private InstallationId? lastUsed;
    private ShortcutModifiers endModifiers;
    private DesktopInputRouter? router;
    private readonly List<DesktopInputEvent> waiting = [];

    public ComputerDesktop(ComputerPorts ports, IDesktopInputCapture capture, IErrorSound sound)
    {
        this.ports = ports;
        this.capture = capture;
        this.sound = sound;
        mailbox = new SerialMailbox(ports.Log, ports.Clock);
        timers = new MailboxTimers<DesktopTimer>(ports.Clock, mailbox.Post);
        // Created once and passed to HasQueued. The connection can call it back from its own
        // thread, so it only posts SendWhenFree back onto the mailbox.
        connectionDrained = () => mailbox.Post(SendWhenFree);
    }

    /// The displays a menu item could be sent to, in menu order. The list is read-only and
    /// replaced whole, so a reader on another thread never sees one half-updated.
    public IReadOnlyList<DesktopToolTarget> Targets => targets;

    /// Raised on the mailbox thread whenever <see cref="Targets"/> has been replaced.
    public event Action? TargetsChanged;

    /// Toggle picture in picture on a connected display: the named one, or otherwise the one
    /// the pointer is over, preferring the one last used.
    public void TogglePictureInPicture(InstallationId? named) => mailbox.Post(() =>
    {
        if (Target(DisplayTools.PictureInPicture, named) is not { } display)
        {
            NoTarget("picture in picture");
            return;
        }

        // A display with no reported presentation counts as not on Stage, so the first toggle asks
        // for Stage.
        var wanted = presentations.GetValueOrDefault(display) == StagePresentation.FullScreen
            ? StagePresentation.PictureInPicture
            : StagePresentation.FullScreen;
        // Target only returns ids present in peers, so the indexer cannot miss here.
        ports.Connections.Send(peers[display].Connection, DesktopWire.Request(wanted));
        lastUsed = display;
        ports.Analytics.Record(new AnalyticsEvent.PictureInPictureRequested(wanted == StagePresentation.PictureInPicture));
        ports.Log.Write(LogLevel.Info, LogCategory, $"{display} asked for {wanted}");
    });

    /// Toggles desktop control, remembering the modifiers that end it again. A press while
    /// control is starting or in progress stops it; it then starts on another display only
    /// when one other than the current target is named.
    public void ToggleControl(ShortcutModifiers modifiers, InstallationId? named) => mailbox.Post(() =>
    {
        // A press during a start or session always stops it first. Pressing with no name, or with
        // the same display named, is a pure toggle off.
        if (step is ControlStep.Requesting or ControlStep.AwaitingPermission or ControlStep.Active)
        {
            Stop(DesktopControlEndReason.StoppedByUser);
            if (named is not { } asked || asked == target)
            {
                return;
            }
        }

        if (Target(DisplayTools.DesktopControl, named) is not { } chosen)
        {
            NoTarget("control");
            ports.Analytics.Record(new AnalyticsEvent.DesktopControlStarted(DesktopControlStartOutcome.NotFound));
            return;
        }

        // lastUsed is set when a start is attempted, before any answer. A refused or unanswered
        // display is still preferred next time.
        target = chosen;
        endModifiers = modifiers;
        step = ControlStep.Requesting;
        lastUsed = chosen;

        // The request is sent before the deadline is armed. If the target is no longer in peers,
        // nothing is sent and the timer alone ends the attempt as NotFound.
        Tell(true);
        timers.Arm(DesktopTimer.Answer, AnswerDeadline, () => Refused(DesktopControlStartOutcome.NotFound, "no answer"));
    });

    public void EndControl(DesktopControlEndReason reason) => mailbox.Post(() => Stop(reason));

    /// <summary>
    /// The final stop runs on the mailbox, so it is ordered after every action already posted.
    /// </summary>
    public ValueTask DisposeAsync() => new(mailbox.Run(() => Stop(DesktopControlEndReason.StoppedByUser)));

    void IDesktopInputListener.Captured(CapturedInput input)
    {
        captured.Enqueue(input);
        // Only the first capture after a drain has started posts a Drain. Later captures just
        // queue, so a burst of input costs one mailbox post rather than one per event.
        if (Interlocked.Exchange(ref isDrainPosted, 1) == 0)
        {
            mailbox.Post(Drain);
        }
    }

    // Marshalled onto the mailbox so the stop runs in order with everything else there.
    void IDesktopInputListener.Locked() => mailbox.Post(() => Stop(DesktopControlEndReason.ScreenLocked));

    internal void Connected(InstallationId display, string name, EngineSession connection, MonitorOutput output, DisplayTools tools) =>
        mailbox.Post(() =>
        {
            // A reconnect under the same id replaces the earlier peer, including its connection.
            peers[display] = new Peer(name, connection, output, tools);
            PublishTargets();
        });

    internal void Left(InstallationId display) => mailbox.Post(() =>
    {
        peers.Remove(display);
        presentations.Remove(display);

        // Control stops only when the display that leaves is the current target. Other departures
        // just refresh the menu.
        if (step != ControlStep.Idle && display == target)
        {
            Stop(DesktopControlEndReason.PictureLost);
        }

        PublishTargets();
    });

    internal void Received(InstallationId display, StagePresentationState state) => mailbox.Post(() =>
    {
        presentations[display] = DesktopWire.Presentation(state);
        PublishTargets();
    });

    /// <summary>
    /// The display's answer to a start of this one's: it opened, refused, or ended control.
    /// </summary>
    internal void Received(InstallationId display, DesktopControlState message) => mailbox.Post(() =>
    {
        // Answers from any display other than the current target are dropped. This includes late
        // answers from a target that was replaced by a restart.
        if (display != target)
        {
            return;
        }

        switch (message)
        {
            case { State: DesktopControl.Active or DesktopControl.NeedsPermission }:
                // The first Opened after a request moves to AwaitingPermission and starts capture.
                // A second Opened makes control active. An Opened in any other step is ignored.
                switch (step)
                {
                    case ControlStep.Requesting:
                        RecordStart(DesktopControlStartOutcome.ApprovalNeeded);
                        step = ControlStep.AwaitingPermission;
                        timers.Cancel(DesktopTimer.Answer);
                        router = capture.Start(this) is { } origin ? new DesktopInputRouter(endModifiers, origin) : null;
                        return;
                    case ControlStep.AwaitingPermission:
                        step = ControlStep.Active;
                        ports.Log.Write(LogLevel.Info, LogCategory, $"Controlling {target}");
                        PublishTargets();
                        return;
                    default:
                        return;
                }

            case { State: DesktopControl.HeldByOther or DesktopControl.Locked }:
                Refused(DesktopControlStartOutcome.Blocked, "refused: the display could not start or keep desktop control");
                return;

            case { State: DesktopControl.Off } ended:
                Stop(DesktopWire.State(ended).Ended switch
                {
                    DesktopControlEnd.BackToFullScreen => DesktopControlEndReason.BackToFullScreen,
                    DesktopControlEnd.Declined or DesktopControlEnd.LostPermission => DesktopControlEndReason.NotAllowed,
                    _ => DesktopControlEndReason.StoppedByUser,
                });
                return;
        }
    });

    /// <summary>
    /// What has been asked of the target display.
    /// </summary>
    private enum ControlStep
    {
        Idle,
        Requesting,
        AwaitingPermission,
        Active,
    }

    private void Refused(DesktopControlStartOutcome outcome, string why)
    {
        RecordStart(outcome);
        Withdraw();
        sound.Play();
        ports.Log.Write(LogLevel.Info, LogCategory, $"Control of {target} did not start: {why}");
    }

    /// <summary>
    /// Records how a start came out, but only while it is still awaiting its first answer.
    /// </summary>
    private void RecordStart(DesktopControlStartOutcome outcome)
    {
        // Only the first outcome of a start is recorded. Once the step leaves Requesting, a later
        // refusal or timeout is not counted again.
        if (step == ControlStep.Requesting)
        {
            ports.Analytics.Record(new AnalyticsEvent.DesktopControlStarted(outcome));
        }
    }

    /// <summary>
    /// Ends control that is active, or withdraws a start that is still under way.
    /// </summary>
    private void Stop(DesktopControlEndReason reason)
    {
        switch (step)
        {
            case ControlStep.Active:
                End(reason);
                return;
            case ControlStep.AwaitingPermission:
                Withdraw();
                return;
            default:
                if (step != ControlStep.Idle)
                {
                    Withdraw();
                }

                return;
        }
    }

    private void End(DesktopControlEndReason reason)
    {
        // The answer deadline is already cancelled once a start is answered, so this only resets.
        Withdraw();

        PublishTargets();
        ports.Analytics.Record(new AnalyticsEvent.DesktopControlEnded(reason));
        ports.Log.Write(LogLevel.Info, LogCategory, $"Control of {target} ended: {reason}");
    }

    private void Tell(bool active)
    {
        if (peers.TryGetValue(target, out var peer))
        {
            ports.Connections.Send(peer.Connection, new DesktopControlRequest(active));
        }
    }

    private void Drain()
    {
        // Cleared before everything is handled, so a capture on another thread that lands
        // during the drain posts its own Drain rather than leaving its input waiting.
        Volatile.Write(ref isDrainPosted, 0);

        var ended = false;
        // Dequeuing stops at the event that ends control. End then clears whatever is still
        // captured, so nothing after the ending event reaches the display. With no router, nothing
        // is dequeued at all.
        while (router is not null && !ended && captured.TryDequeue(out var input))
        {
            var outcome = router.Route(input);
            ended = outcome.Ends;
            if (outcome.Event is { } send)
            {
                waiting.Add(send);
            }

            if (outcome.Gesture is { } gesture)
            {
                Forward(gesture);
            }
        }

        // When a route ends control, what was routed before it is sent first. Only then does End
        // tell the display control is over, so the display receives the last keys before the stop.
        if (ended)
        {
            SendWaiting();
            End(DesktopControlEndReason.StoppedByUser);
        }
        else
        {
            SendWhenFree();
        }
    }

    private void Forward(DesktopGesturePress gesture)
    {
        waiting.AddRange(gesture.Keys);

        ports.Analytics.Record(new AnalyticsEvent.DesktopControlGesture(gesture.Recorded));
        ports.Log.Write(LogLevel.Info, LogCategory, $"{target}: {gesture.Recorded} forwarded");
    }

    private void SendWhenFree()
    {
        // Input goes out only when the connection has nothing queued. Otherwise HasQueued holds
        // connectionDrained, and the events keep gathering in waiting until it fires. A busy link
        // then gets a few larger batches instead of a growing backlog.
        if (waiting.Count > 0 && peers.TryGetValue(target, out var peer) && !ports.Connections.HasQueued(peer.Connection, connectionDrained))
        {
            SendWaiting();
        }
    }

    private void SendWaiting()
    {
        if (waiting.Count > 0 && peers.TryGetValue(target, out var peer))
        {
            foreach (var batch in DesktopInputBatches.Of(waiting))
            {
                ports.Connections.Send(peer.Connection, DesktopWire.Input(batch));
            }
        }

        // waiting is cleared even when the target has left, so input for a vanished display does
        // not carry over to the next session.
        waiting.Clear();
    }

    private void PublishTargets()
    {
        // A new list is built and assigned in one write to the volatile field. Readers on other
        // threads always see a complete list.
        targets =
        [
            .. InMenuOrder()
                .Select(id => new DesktopToolTarget(
                    id,
                    peers[id].Tools,
                    presentations.GetValueOrDefault(id) == StagePresentation.PictureInPicture,
                    step == ControlStep.Active && id == target)),
        ];

        TargetsChanged?.Invoke();
    }

    private IEnumerable<InstallationId> InMenuOrder() => DisplayMenuOrder.OrderByMenu(peers, peer => peer.Value.Name).Select(peer => peer.Key);

    /// <summary>
    /// The display a tool goes to: the named one if it offers the tool, otherwise the one
    /// <see cref="DesktopTargets"/> picks at the pointer among those that offer it, with the
    /// one last used preferred.
    /// </summary>
    private InstallationId? Target(DisplayTools tool, InstallationId? named)
    {
        if (named is { } asked)
        {
            // A named display that is missing or lacks the tool yields null. The pointer is never
            // consulted as a fallback.
            return peers.TryGetValue(asked, out var peer) && peer.Tools.HasFlag(tool) ? asked : null;
        }

        var candidates = InMenuOrder().Where(id => peers[id].Tools.HasFlag(tool)).ToList();
        // IndexOf gives -1 when the last used display is gone or no longer offers the tool. That
        // becomes null, so no preference is passed.
        var index = lastUsed is { } last ? candidates.IndexOf(last) : -1;
        var found = DesktopTargets.Pick(
            [.. candidates.Select(id => Screen(peers[id]))],
            [.. candidates.Select(id => tool == DisplayTools.PictureInPicture && presentations.GetValueOrDefault(id) == StagePresentation.PictureInPicture)],
            index >= 0 ? index : null,
            capture.Pointer());
        // Pick returns a position in the lists built from candidates, so it indexes candidates
        // directly. For example, 1 selects the obdarix in menu order that offers the tool.
        return found is { } at ? candidates[at] : null;
    }

    // A display's screen is its output's bounds in the current layout; one without an output
    // or without a layout has none.
    private DesktopRect? Screen(Peer peer) =>
        peer.Output is { } output && ports.Layout?.Bounds(output) is { } bounds
            ? new DesktopRect(bounds.Left, bounds.Top, bounds.Width, bounds.Height)
            : null;

    private void NoTarget(string tool)
    {
        sound.Play();
        ports.Log.Write(LogLevel.Info, LogCategory, $"No connected display offers {tool} here");
    }

    private enum DesktopTimer
    {
        Answer,
    }

    private sealed record Peer(string Name, EngineSession Connection, MonitorOutput? Output, DisplayTools Tools);
}

/// A connected display as the desktop menus list it: the tools it offers, whether it is
/// showing picture in picture, and whether it is the one under control.
public sealed record DesktopToolTarget(InstallationId Display, DisplayTools Tools, bool ShowsPictureInPicture, bool IsControlled);
