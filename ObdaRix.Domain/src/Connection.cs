namespace ObdaRix.Domain;

/// <summary>
/// Listed in the order a connection moves through them.
/// </summary>
public enum ConnectingStep
{
    Dialing,
    ExchangingGreetings,
    MeasuringLink,
    HeldForSetup,
    StartingPicture,
}

/// <summary>
/// Why IPv4 was used instead of a link-local address.
/// </summary>
public enum IPv4FallbackReason { LinkLocalSilent, LinkLocalFailed, NoLinkLocalAddress }

#if false // declared in LinkKind.cs, whose order LinkKinds.Min relies on
public enum LinkKind { Unknown, DeviceCable, UsbNetwork, Wifi, Ethernet, Thunderbolt }
#endif

public enum LinkUnavailability
{
    PeerNotSeen,
    NoIdentifiedInterface,
    NetworkModeNotAllowed,
    CableNotUsable,
}

/// <summary>
/// Unknown means no reply has been judged yet, unlike Silent.
/// </summary>
public enum NeighborReply { Unknown, Silent, Answering }

public enum PeerFarewell { Quitting, Updating, Disconnecting, SigningIn, SigningOut, Restarting }

public enum PreferredLinkClass { Automatic, Thunderbolt, Ethernet, Wifi, Network }

/// <summary>
/// The choice when a cable is pulled: end the session but keep the display, or carry on over the
/// network.
/// </summary>
public enum PulledCableResponse { EndKeepingDisplay, MoveOntoNetwork }

/// <summary>
/// Causes after a session started. Failures that stop one from starting are in SessionFailure.
/// </summary>
public enum SessionEndCause
{
    DisconnectedByUser,
    CableUnplugged,
    ConnectionLost,
    DisplayQuit,
    DisplayAsleep,
    CaptureFailed,
    EncoderFailed,
    AccessEnded,
    PictureTimeUsedUp,
    LinkNoLongerAllowed,
    AppQuit,
    AppUpdating,
    /// <summary>The display was handed to the Host, which shows it on its own monitor.</summary>
    PeerHandedOver,
}

/// <summary>
/// Reasons a session could not be set up, kept apart from SessionEndCause.
/// </summary>
public enum SessionFailure
{
    InvalidDisplayPanel,
    NoUsableStreamFormat,
    VirtualDisplayCreationFailed,
    EncoderUnavailable,
    DisplayIdentityChanged,
    EncryptionFailed,
    SecureStorageUnavailable,
}
