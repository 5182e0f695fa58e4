namespace ObdaRix.Domain;

/// <summary>
/// The notification-area icon's state, derived from the sessions through <see cref="DisplayRowStatus"/>:
/// filled while any session is connected; an attention badge while any row is blocked, otherwise a
/// spinner while nothing is connected and some session shows progress. Filling and the badge can be on at once.
/// </summary>
public sealed record NotificationAreaIcon(
    bool IsFilled,
    NotificationAreaAccessory? Accessory)
{
    public static NotificationAreaIcon For(IReadOnlyList<ComputerSessionStatus> sessions, AccessBlock? block)
    {
        // Each row is built from the phase alone, so IsCableBack plays no part in the icon.
        var rows = sessions.Select(session => DisplayRowStatus.From(session.Phase, block)).ToList();
        var filled = rows.Any(row => row.IsConnected);
        // The badge takes precedence over the spinner; the spinner needs no connection, so it
        // never shows together with filling.
        return rows.Any(row => row.IsBlocked)
            ? new NotificationAreaIcon(filled, NotificationAreaAccessory.AttentionBadge)
            : new NotificationAreaIcon(filled, !filled && sessions.Any(session => session.ShowsProgress)
                ? NotificationAreaAccessory.Spinner
                : null);
    }
}
