using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>The control connections to the displays, over the engine.</summary>
public interface IDisplayConnections
{
    /// <summary>Dials a display; null when the engine could not start the dial.</summary>
    EngineSession? Open(SessionDial dial, IConnectionListener listener);
    void Close(EngineSession session);

    /// <summary>Sends one framed control message; false when it could not be queued.</summary>
    bool Send(EngineSession session, ushort kind, ReadOnlySpan<byte> body);

    /// <summary>True while messages wait to go out; <paramref name="drained"/> is called once they have.</summary>
    bool HasQueued(EngineSession session, Action drained);
}

/// <summary>What happens on one control connection, as the engine reports it.</summary>
public interface IConnectionListener
{
    void Opened(ControlOpened opened);
    void Received(ushort kind, ReadOnlyMemory<byte> body, MonotonicInstant receivedAt);
    void Closed(ConnectionClose close);
    void StreamClosed(EngineStream stream, ConnectionClose close);
    void SpeedTestSent(SpeedTestSent sent);
    void TilesStopped(EngineStream stream);
    void CaptureBlocked(EngineStream stream);
    void HelperChanged(EngineStream stream, ConsoleFailureCause? failure);
}

/// <summary>Finds the displays on the links this computer may use.</summary>
public interface IDisplayDiscovery
{
    /// <summary>Starts a discovery session; disposing it stops the search.</summary>
    IDisposable Start(IDiscoveryListener listener);
}

public interface IDiscoveryListener
{
    /// <summary>The whole list of displays found, each time it changes.</summary>
    void DisplaysChanged(IReadOnlyList<DiscoveredDisplay> displays);
}

/// <summary>The pointer on a virtual monitor, as the driver reports it.</summary>
public interface ICursorWatch
{
    /// <summary>Null when the monitor is not there to watch.</summary>
    IDisposable? Watch(VirtualMonitorId monitor, ICursorListener listener);
}

public interface ICursorListener
{
    void ShapeChanged(CursorSprite sprite);
    void Moved(CursorSample sample);
}

/// <summary>The graphics cards and what their encoders can do.</summary>
public interface IEncoderCapabilities
{
    IReadOnlyList<Gpu> Gpus();

    /// <summary>The render adapter's encoders.</summary>
    EncoderCapabilities Query();

    /// <summary>The encoders of <paramref name="preferred"/>, else those the engine finds.</summary>
    EncoderCapabilities Query(GpuAdapter preferred);

    /// <summary>The encoders of <paramref name="adapter"/> alone.</summary>
    EncoderCapabilities QueryOnly(GpuAdapter adapter, bool onDesktop);

    TileEncoderProbeAnswer ProbeTiles();
    ScaledEncodeCost ScaleCost(ScaledEncodeProbe probe);
}

/// <summary>Why a connection or one of its streams closed.</summary>
public enum ConnectionCloseReason
{
    Failed,
    /// <summary>This side closed it.</summary>
    Local,
    PeerClosed,
    /// <summary>The peer closed it in answer to this side's goodbye.</summary>
    Acknowledged,
    Timeout,
    AddressInUse,
    UnsuitableNetwork,
    SuitabilityOutOfDate,
    /// <summary>The peer is not the one whose identity was pinned.</summary>
    Untrusted,
    /// <summary>The connection's seal did not verify.</summary>
    VerificationFailed,
    /// <summary>The display accepts only a sealed connection.</summary>
    EncryptionRequired,
    EncoderFailed,
    HelperLost,
    Superseded,
    ProtocolError,
}

/// <summary>What asked a display session to connect.</summary>
public enum ConnectOrigin
{
    /// <summary>Automatic connection of a display in range.</summary>
    Watching,
    /// <summary>The person chose to connect.</summary>
    User,
    CableAppeared,
}

/// <summary>How a message on a files connection went.</summary>
public enum FilesSendResult
{
    Sent,
    TooLarge,
    Failed,
}
