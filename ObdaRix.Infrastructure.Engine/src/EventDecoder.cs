/*
 * Converts one native engine event into an application EngineEvent. Decode reads the session,
 * handle and type from the SdEvent, casts the untyped payload pointer to the struct that event
 * type carries, and passes it to a private reader. The readers copy native byte buffers into
 * managed arrays and map native reason, outcome and level codes onto application enums, with a
 * fallback value for codes they do not list. An event type with no case yields null.
 */
using System.Text;
using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Infrastructure.Engine.Native;

namespace ObdaRix.Infrastructure.Engine;

internal static class EventDecoder
{
    /// <summary>`WSAECONNREFUSED` (10061).</summary>
    private const int WinsockConnectionRefused = 10061;

    /// <summary>
    /// One engine event in application terms, read while its payload is still valid (during the
    /// callback); null for an event type nothing here routes.
    /// </summary>
    public static unsafe EngineEvent? Decode(in SdEvent native)
    {
        // Session and handle are copied out first; events such as CameraPictureNeeded,
        // TilesStopped and ControlDrained need nothing else.
        var session = native.Session;
        var handle = native.Handle;
        // The payload is dereferenced only in the arm for its type, and each arm must cast it to
        // the struct the engine sends for that type.
        var payload = native.Payload;
        // SessionClosed, StreamClosed and MediaClosed all read SdClosed through Close;
        // HelperFailed reads the same struct through HelperFailure, and HelperLive becomes a
        // HelperEvent with a null failure.
        return native.Type switch
        {
            EngineNative.EventType.ControlOpened => new ControlOpenedEvent(session, Opened(in *(SdControlOpened*)payload)),
            EngineNative.EventType.ControlMessage => Message(session, in *(SdControlMessage*)payload),
            EngineNative.EventType.SessionClosed => new SessionClosedEvent(session, Close(in *(SdClosed*)payload)),
            EngineNative.EventType.StreamClosed => new StreamClosedEvent(session, handle, Close(in *(SdClosed*)payload)),
            EngineNative.EventType.SpeedTestDone => new SpeedTestDoneEvent(session, SpeedTest(in *(SdSpeedTestDone*)payload)),
            EngineNative.EventType.Log => Log(in *(SdLog*)payload),
            EngineNative.EventType.MediaClosed => new MediaClosedEvent(session, handle, Close(in *(SdClosed*)payload)),
            EngineNative.EventType.CameraPictureNeeded => new CameraPictureNeededEvent(session, handle),
            EngineNative.EventType.TilesStopped => new TilesStoppedEvent(session, handle),
            EngineNative.EventType.ControlDrained => new ControlDrainedEvent(session),
            EngineNative.EventType.CaptureBlocked => new CaptureBlockedEvent(session, handle),
            EngineNative.EventType.HelperLive => new HelperEvent(session, handle, null),
            EngineNative.EventType.HelperFailed => new HelperEvent(session, handle, HelperFailure(in *(SdClosed*)payload)),
            EngineNative.EventType.FilesOpened => new FilesOpenedEvent(session, handle, Opened(in *(SdControlOpened*)payload)),
            EngineNative.EventType.FilesMessage => FilesMessage(session, handle, in *(SdControlMessage*)payload),
            EngineNative.EventType.FileContent => Content(session, handle, in *(SdFileContent*)payload),
            _ => null,
        };
    }

    /// <summary>
    /// Kind passes through unchanged, and ReceivedNs becomes a MonotonicInstant so routing can hand
    /// the receive time to the connection listener.
    /// </summary>
    private static ControlMessageEvent Message(uint session, in SdControlMessage native)
    {
        unsafe
        {
            // The body is copied out because the native buffer is only valid during the event
            // callback.
            return new ControlMessageEvent(session, native.Kind,
                new ReadOnlySpan<byte>(native.Body, (int)native.Length).ToArray(),
                new MonotonicInstant((long)native.ReceivedNs));
        }
    }

    /// <summary>
    /// Uses the same SdControlMessage layout as Message, tagged with the files channel handle, but
    /// drops the receive time; the body is copied for the same reason.
    /// </summary>
    private static FilesMessageEvent FilesMessage(uint session, uint files,
        in SdControlMessage native)
    {
        unsafe
        {
            return new FilesMessageEvent(session, files, native.Kind,
                new ReadOnlySpan<byte>(native.Body, (int)native.Length).ToArray());
        }
    }

    /// <summary>
    /// Request and Offset pass through so the listener can place the chunk; Length bytes from Data
    /// are copied into a new array.
    /// </summary>
    private static FileContentEvent Content(uint session, uint files, in SdFileContent native)
    {
        unsafe
        {
            return new FileContentEvent(
                session, files, native.Request, native.Offset,
                new ReadOnlySpan<byte>(native.Data, (int)native.Length).ToArray());
        }
    }

    private static ControlOpened Opened(in SdControlOpened native)
    {
        // Codes other than 1 and 2 mean no fallback took place.
        var fallback = native.IPv4Fallback switch
        {
            EngineNative.IPv4Fallback.LinkLocalSilent => IPv4FallbackReason.LinkLocalSilent,
            EngineNative.IPv4Fallback.LinkLocalFailed => IPv4FallbackReason.LinkLocalFailed,
            _ => (IPv4FallbackReason?)null,
        };
        // An unsealed open carries no installation or identity, only the IPv4 fallback reason.
        if (native.Sealed == 0)
            return new ControlOpened(false, null, null, fallback);
        // fixed pins the struct's inline buffers so their addresses can be taken; exactly 16
        // installation bytes and 32 identity bytes are read.
        unsafe
        {
            // The bytes are taken as they arrive, so no swap at the boundary.
            fixed (byte* installationId = native.DisplayInstallationId,
                   identity = native.DisplayIdentity)
                return new ControlOpened(true,
                    InstallationId.FromRfc4122Bytes(
                        new ReadOnlySpan<byte>(installationId, 16)),
                    new ConnectionIdentity(
                        new ReadOnlySpan<byte>(identity, 32)),
                    fallback);
        }
    }

    private static ConnectionClose Close(in SdClosed native)
    {
        // For example, Reason Failed or an unlisted code with SystemError 10061 gives Failed with
        // the refused flag set, while AddressInUse with 10061 leaves the flag clear.
        var reason = native.Reason switch
        {
            (int)SdCloseReason.Local => ConnectionCloseReason.Local,
            (int)SdCloseReason.PeerLeft => ConnectionCloseReason.PeerClosed,
            (int)SdCloseReason.AddressInUse => ConnectionCloseReason.AddressInUse,
            (int)SdCloseReason.Unsuitable => ConnectionCloseReason.UnsuitableNetwork,
            (int)SdCloseReason.Untrusted => ConnectionCloseReason.Untrusted,
            (int)SdCloseReason.HelperLost => ConnectionCloseReason.HelperLost,
            (int)SdCloseReason.Superseded => ConnectionCloseReason.Superseded,
            (int)SdCloseReason.VerificationFailed => ConnectionCloseReason.VerificationFailed,
            (int)SdCloseReason.SuitabilityOutOfDate => ConnectionCloseReason.SuitabilityOutOfDate,
            _ => ConnectionCloseReason.Failed,
        };
        // A refused connection is flagged apart from every other failure.
        return new ConnectionClose(reason, reason == ConnectionCloseReason.Failed
            && native.SystemError == WinsockConnectionRefused);
    }

    /// <summary>
    /// Untrusted counts as a helper malfunction here, while for a connection it keeps its own close
    /// reason.
    /// </summary>
    private static ConsoleFailureCause HelperFailure(in SdClosed native) => native.Reason switch
    {
        (int)SdCloseReason.Failed or (int)SdCloseReason.Untrusted
            => ConsoleFailureCause.Malfunction,
        (int)SdCloseReason.PeerLeft or (int)SdCloseReason.Local
            => ConsoleFailureCause.PeerClosed,
        _ => ConsoleFailureCause.Recoverable,
    };

    private static unsafe SpeedTestSent SpeedTest(in SdSpeedTestDone native)
    {
        // BurstCount sizes the array, so it must not exceed the entries the native SendStartedNs
        // buffer holds.
        var starts = new MonotonicInstant[(int)native.BurstCount];
        // Each start time in nanoseconds is cast to long, the same conversion used for message
        // receive times.
        for (var index = 0; index < starts.Length; index++)
            starts[index] = new MonotonicInstant((long)native.SendStartedNs[index]);
        // Any outcome code other than completed or cancelled is treated as failed.
        var outcome = native.Outcome == EngineNative.SpeedTest.Sent
            ? SpeedTestSendOutcome.Sent
            : native.Outcome == EngineNative.SpeedTest.Cancelled
                ? SpeedTestSendOutcome.Cancelled
                : SpeedTestSendOutcome.Failed;
        // TestNumber is cast back to int, matching the uint cast EngineSpeedTestSender makes when
        // it starts a test.
        return new SpeedTestSent((int)native.TestNumber, outcome, starts);
    }

    private static LogEvent Log(in SdLog native)
    {
        // Unlisted native levels are logged at Debug rather than dropped.
        var level = native.Level switch
        {
            EngineNative.Log.Error => LogLevel.Error,
            EngineNative.Log.Warning => LogLevel.Warning,
            EngineNative.Log.Info => LogLevel.Info,
            _ => LogLevel.Debug,
        };
        unsafe
        {
            // Exactly Length bytes of Text are decoded as UTF-8, so the engine's text needs no
            // terminator.
            return new LogEvent(level,
                Encoding.UTF8.GetString(native.Text, (int)native.Length));
        }
    }
}
