/*
 * Accumulates display on-screen time and console screen failure causes until Take hands them out
 * and starts a fresh window. Showing should be called whenever the set of visible displays
 * changes.
 */
using System.Collections.Frozen;
using ObdaRix.Domain;
using ObdaRix.Wire;

namespace ObdaRix.Application;

/// <summary>The computer's own statistics, kept until they are taken.</summary>
public sealed class ConsoleTally : IAnalyticsRecorder {
    private readonly Lock gate = new();
    /// <summary>
    /// Start instant of each display currently on screen.
    /// </summary>
    private readonly Dictionary<InstallationId, MonotonicInstant> showing = [];
    /// <summary>
    /// A set, so a cause that repeats is reported once per window.
    /// </summary>
    private readonly HashSet<ConsoleFailureCause> failures = [];
    /// <summary>
    /// Time is summed per display, so two displays shown together for 10 seconds add 20 seconds.
    /// </summary>
    private TimeSpan shown;

    public void Record(AnalyticsEvent analyticsEvent) {
        if (analyticsEvent is not AnalyticsEvent.ConsoleScreenFailed failed) return;
        using var _ = gate.EnterScope(); failures.Add(failed.Cause);
    }

    public void Showing(IReadOnlyCollection<InstallationId> displays, MonotonicInstant now) {
        using var _ = gate.EnterScope();
        // Displays that left the set are credited their elapsed time and dropped; ToList avoids
        // changing the dictionary while enumerating it.
        foreach (var display in showing.Keys.Except(displays).ToList()) {
            shown += now - showing[display]; showing.Remove(display);
        }
        // Displays already on screen keep their earlier start.
        foreach (var display in displays.Where(display => !showing.ContainsKey(display))) {
            showing[display] = now;
        }
    }

    public ConsoleCounters Take(MonotonicInstant now) {
        using var _ = gate.EnterScope();
        // Visible displays are credited up to now and restarted at now: shown from 5s, taken at
        // 8s, adds 3s and restarts at 8s, so no time is counted twice.
        foreach (var display in showing.Keys.ToList()) { shown += now - showing[display]; showing[display] = now; }
        var taken = new ConsoleCounters(shown, [.. failures]);
        shown = TimeSpan.Zero; failures.Clear();
        return taken;
    }
}

/// <summary>The message kinds a console screen accepts.</summary>
public static class ConsoleScreenKinds {
    /// <summary>
    /// A frozen set gives fast read-only membership checks.
    /// </summary>
    public static readonly FrozenSet<ushort> Accepted = new[] {
        DisplayGreeting.Kind, Refusal.Kind, PanelChanged.Kind, SurfaceChanged.Kind,
        FrameAccepted.Kind, PictureRequest.Kind, TilesReceived.Kind,
        TimeProbe.Kind, TimeReply.Kind, HealthBeat.Kind, StatisticsReport.Kind, SpeedTestReport.Kind,
        SleepNotice.Kind, WakeNotice.Kind, GoodbyeNotice.Kind, WakeRequest.Kind,
        PointerEvents.Kind, Scroll.Kind, Magnify.Kind, PenEvents.Kind,
        KeyboardState.Kind, KeyEvents.Kind, KeyboardMouseInput.Kind,
    }.ToFrozenSet();
}
