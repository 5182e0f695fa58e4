using ObdaRix.Wire;

namespace ObdaRix.Application;

/// <summary>
/// Static class of extension methods; each caller passes an open session and one control message to
/// send.
/// </summary>
internal static class DisplayConnectionsExtensions
{
    // The app describes its messages; only the engine frames and sends them.
    public static bool Send(this IDisplayConnections connections, EngineSession session, IControlMessage message)
        => connections.Send(session, ControlMessages.KindOf(message), ControlMessages.Serialize(message));
}
