namespace ObdaRix.Infrastructure.Engine.Native;

/// <summary>
/// Why the engine closed a session, stream, media or files channel (<see cref="SdClosed.Reason"/>).
/// Where <see cref="EngineNative.Close"/> names the same reason the value is its value; the
/// reasons it does not name follow its last one.
/// </summary>
internal enum SdCloseReason : uint
{
    Failed = 0,
    Local = EngineNative.Close.Local,
    PeerLeft = EngineNative.Close.Peer,
    Untrusted = EngineNative.Close.IdentityMismatch,
    VerificationFailed = EngineNative.Close.SealFailed,
    AddressInUse = EngineNative.Close.EncoderFailed + 1,
    Unsuitable,
    HelperLost,
    Superseded,
    SuitabilityOutOfDate,
}
