namespace ObdaRix.Domain;

/// Decisions that turn on *why* a session ended, rather than the mere fact that it did.
public static class SessionEndCauses
{
    /// <summary>The person asked for the departure, so this peer returns only on a gesture of its own.</summary>
    public static bool OptsOutOfAutomaticConnection(this SessionEndCause cause) =>
        cause == SessionEndCause.DisconnectedByUser;

    /// <summary>Names the farewell to tell the departing peer precisely, or returns null when there is none to speak.</summary>
    public static PeerFarewell? FarewellToDisplay(this SessionEndCause cause) => cause switch
    {
        SessionEndCause.AppQuit => PeerFarewell.Quitting,
        SessionEndCause.AppUpdating => PeerFarewell.Updating,
        SessionEndCause.CableUnplugged
            or SessionEndCause.ConnectionLost
            or SessionEndCause.DisplayQuit
            or SessionEndCause.DisplayAsleep => null,
        _ => PeerFarewell.Disconnecting,
    };
}
