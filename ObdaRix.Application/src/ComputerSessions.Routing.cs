using ObdaRix.Domain;

namespace ObdaRix.Application;

public sealed partial class ComputerSessions
{
    /// <summary>
    /// The one session of a display, made the first time it is asked for and told at once what the
    /// registry already knows: its route, the block, Pro, the console, a setup or primary wait and the
    /// Host's hold. Mailbox thread.
    /// </summary>
    private ComputerSession Session(InstallationId id)
    {
        if (sessions.TryGetValue(id, out var existing))
        {
            return existing;
        }

        var hooks = new SessionHooks(
            () => computer,
            report => mailbox.Post(() => OnReport(report)),
            record => mailbox.Post(() => OnRemembered(record)),
            OtherConnectedDisplays,
            kind => mailbox.Post(() => OnLinkFailed(id, kind)),
            sound, camera, power, textFocus,
            (display, readout) => mailbox.Post(() => OnReadout(display, readout)),
            tileProbe,
            GraphicsCards,
            () => discovered,
            PathSummary,
            desktop, files,
            offers,
            () => showsSecureScreens,
            inHost);
        var session = new ComputerSession(id, ports, trust, hooks, known.GetValueOrDefault(id) ?? FromHost(id));
        sessions[id] = session;

        if (routes.TryGetValue(id, out var route))
        {
            session.RouteChanged(route);
        }

        session.AccessChanged(block is not null);
        session.ProChanged(proFeatures == ProFeatureState.Allowed);
        session.ConsoleChanged(console);
        if (setupHolds)
        {
            session.SetupHoldChanged(true);
        }

        if (WaitsForPrimary(id))
        {
            session.PrimaryWaitChanged(true);
        }

        if (hostShows.ContainsKey(id))
        {
            session.HostHolds();
        }

        return session;
    }

    /// <summary>
    /// Chooses the link of every display discovery sees, from its sightings, measurements, failures and
    /// the person's preferences: each session gets its route, a live link that went away or ought to change
    /// is answered, and the registry looks again when a wait ends or a failure is forgiven. Publishes.
    /// Mailbox thread.
    /// </summary>
    private void Route()
    {
        timers.Cancel(RegistryTimer.RouteAgain);
        var now = ports.Clock.Now;
        MonotonicInstant? again = null;

        // Every link is logged once each time it appears.
        listedLinks.IntersectWith(links.Interfaces.Select(link => link.Id));
        foreach (var link in links.Interfaces.Where(link => listedLinks.Add(link.Id)))
        {
            ports.Log.Write(LogLevel.Info, "session", $"Link {link.Id.Value} is {link.Kind}{(link.IsLive ? "" : ", not live")}");
        }

        var seen = discovered.Where(display => seenSince.ContainsKey(display.Id)).ToList();

        // A display discovery no longer sees has no route and no paths any more.
        foreach (var gone in paths.Keys.Union(routes.Keys).Except(seen.Select(display => display.Id)).ToList())
        {
            paths.Remove(gone);
            DropRoute(gone);
        }

        foreach (var display in seen)
        {
            if (paths.TryGetValue(display.Id, out var before))
            {
                FollowLinkPreferences(display.Id, before.Preferences);
            }

            var found = Paths(display, now);
            paths[display.Id] = found;
            var choice = LinkChoicePolicy.Choose(found.Facts, found.Preferences, now);
            LogPath(display.Id, found, choice);
            switch (choice)
            {
                case LinkChoice.Dial dial:
                    SetRoute(display.Id, PresenceRoutes.RouteTo(display, dial.Interface));
                    break;
                case LinkChoice.Wait wait:
                    again = Earliest(again, wait.Until);
                    break;
                case LinkChoice.Unavailable:
                    DropRoute(display.Id);
                    break;
            }

            again = Earliest(again, found.Facts.Measurements.NextForgiveness);

            // A live link no longer sighted live has gone away; otherwise the live link is reviewed.
            if (reports.GetValueOrDefault(display.Id) is { Path: { } live, Status.Phase.IsConnected: true }
                && !found.Facts.Sightings.Any(sighting => sighting.Id == live.Id && sighting.IsLive))
            {
                PathWentAway(display.Id, live);
            }
            else
            {
                Review(display.Id);
            }
        }

        if (again is { } next)
        {
            timers.Arm(RegistryTimer.RouteAgain, next - now, Route);
        }

        Publish();
    }

    /// <summary>A display without a usable link has no route, and its session searches again.</summary>
    private void DropRoute(InstallationId id)
    {
        if (routes.Remove(id))
        {
            sessions.GetValueOrDefault(id)?.RouteChanged(null);
        }
    }

    /// <summary>
    /// What the block means for the sessions: while something blocks, every session is told and what
    /// streams ends; once nothing blocks, they may dial again and every display in sight connects again.
    /// </summary>
    private void ApplyBlock(AccessBlock? previous)
    {
        var blocked = block is not null;
        ports.Log.Write(LogLevel.Info, "session", blocked
            ? $"Displays are blocked: {block}"
            : $"Displays are no longer blocked ({previous})");
        var cause = block == AccessBlock.PictureTimeUsedUp ? SessionEndCause.PictureTimeUsedUp : SessionEndCause.AccessEnded;
        foreach (var session in sessions.Values)
        {
            session.AccessChanged(blocked);
            if (blocked)
            {
                session.Stop(cause);
            }
        }

        if (!blocked)
        {
            ConnectAppeared(seenSince.Keys.ToHashSet());
        }
    }

    /// <summary>
    /// Whether the Host dials this display on its own: one it shows now, or one of the record this App
    /// publishes whose link is up before anyone signs in.
    /// </summary>
    private bool HostDials(InstallationId id) =>
        hostShows.ContainsKey(id)
        || known.TryGetValue(id, out var record) && !record.OptedOutOfAutomaticConnection
        && ConsoleDisplayOf(record) is { LinkUpBeforeSignIn: true };

    /// <summary>Statistics are read every second while any display is connected, and not otherwise.</summary>
    private void FollowStatistics()
    {
        if (ConnectedDisplays().Count == 0)
        {
            timers.Cancel(RegistryTimer.Statistics);
        }
        else if (!timers.IsArmed(RegistryTimer.Statistics))
        {
            timers.Arm(RegistryTimer.Statistics, ReadingInterval, ReadStatistics);
        }
    }

    /// <summary>The wait for the primary display's monitor is over, whether it came or its time ran out.</summary>
    private void StopAwaitingPrimary()
    {
        if (awaitedPrimary is not { } primary)
        {
            return;
        }

        awaitedPrimary = null;
        timers.Cancel(RegistryTimer.PrimaryMonitor);
        ports.Log.Write(LogLevel.Info, "session", $"Displays no longer wait for the monitor of {primary}");
        Each(session => session.PrimaryWaitChanged(false));
    }
}
