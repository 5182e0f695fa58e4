using System;
using System.Security.Cryptography;
using ObdaRix.Application;
using ObdaRix.Infrastructure.Engine.Native;

namespace ObdaRix.Infrastructure.Engine;

/// <summary>
/// IDisplayConnections over the engine's sessions: dials cross into the native
/// structure, and inbound control bytes arrive through the router as events on the
/// session's listener. Session work is serialised by the router gate.
/// </summary>
public sealed class EngineConnections : IDisplayConnections
{
    private readonly EngineHost host;

    public EngineConnections(EngineHost host)
    {
        this.host = host;
    }

    public EngineSession? Open(SessionDial dial, IConnectionListener listener)
    {
        var parameters = Parameters(dial, host.Capture);
        lock (host.Router.Gate) // open → register is one step, so no event of the new session precedes it
        {
            var session = 0u;
            // A false return means the engine call failed; no session is registered and the caller
            // gets null.
            if (!host.Call(engine => EngineNative.SessionOpen(engine, in parameters, out session)))
                return null;

            // Registered while still holding the gate, so a router event for this id always finds
            // its listener.
            host.Router.AddSession(session, listener);
            return new EngineSession(session);
        }
    }

    public void Close(EngineSession session)
    {
        // The native close runs first; the listener stays registered until after it, so events
        // raised during close can still be routed.
        host.Call(engine => EngineNative.SessionClose(engine, session.Value));
        host.Router.RemoveSession(session.Value);
    }

    public unsafe bool Send(EngineSession session, ushort kind, ReadOnlySpan<byte> body)
    {
        // The span is pinned only inside this block, so the engine must finish reading the body
        // before ControlSend returns.
        fixed (byte* bytes = body)
        {
            // The pointer is carried as an nint because a lambda cannot capture a byte pointer.
            var address = (nint)bytes;
            var length = (uint)body.Length;
            return host.Call(engine =>
                EngineNative.ControlSend(engine, session.Value, kind, (byte*)address, length));
        }
    }

    public bool HasQueued(EngineSession session, Action drained)
    {
        lock (host.Router.Gate) // one drain watch per session, set and consumed in gate order
        {
            // The watch is set before asking, so a drain reported meanwhile is not missed.
            host.Router.WatchDrain(session.Value, drained);
            var queued = 0u;
            // A failed call counts as nothing queued, so the watch is cleared and false is
            // returned.
            var busy = host.Call(engine => EngineNative.ControlQueued(engine, session.Value, out queued))
                       && queued != 0;
            if (!busy)
                host.Router.WatchDrain(session.Value, null); // nothing pending, nothing to report
            return busy;
        }
    }

    /// <summary>
    /// A dial as a native structure — the router-free translation, tested without a
    /// router. IPv6 is the primary with IPv4 as fallback, scope ids survive, and a fresh
    /// token rides along.
    /// </summary>
    internal static unsafe SdSessionParams Parameters(SessionDial dial, CaptureSource capture)
    {
        // IPv6 wins when both are given; with neither the dial is rejected before any native
        // structure is built.
        var primary = dial.IPv6 ?? dial.IPv4 ?? throw new ArgumentException("A dial needs an address.", nameof(dial));
        var address = primary.Address.MapToIPv6();
        var parameters = new SdSessionParams
        {
            StructSize = EngineNative.SizeOf<SdSessionParams>(),
            ScopeId = (uint)address.ScopeId,
            Port = (ushort)primary.Port,
            SealMode = dial.Seal switch { SealMode.ControlOnly => EngineNative.Seal.ControlOnly, SealMode.All => EngineNative.Seal.All, _ => EngineNative.Seal.None },
            CaptureMode = !dial.ShowsSecureScreens ? (byte)0
                : capture switch
                {
                    CaptureSource.OwnThenHelper => (byte)1,
                    CaptureSource.HelperOnly => (byte)2,
                    _ => (byte)0,
                },
        };
        // Always 16 bytes after MapToIPv6, so the copy fills the fixed buffer exactly.
        address.GetAddressBytes().CopyTo(new Span<byte>(parameters.Address, 16));

        // A fallback exists only when both families were dialled, and it is always the IPv4 one.
        if (dial.IPv6 is not null && dial.IPv4 is not null)
        {
            var fallback = dial.IPv4.Address.MapToIPv6();
            parameters.HasFallback = 1;
            parameters.FallbackScopeId = (uint)fallback.ScopeId;
            fallback.GetAddressBytes().CopyTo(new Span<byte>(parameters.FallbackAddress, 16));
        }

        NewToken().CopyTo(new Span<byte>(parameters.SessionToken, 16));

        if (dial.PinnedIdentity is { } pinned)
        {
            parameters.HasPinnedIdentity = 1;
            // The pinned key is copied into a 32-byte buffer; a key longer than that throws here.
            pinned.Key.CopyTo(new Span<byte>(parameters.PinnedIdentity, 32));
        }

        return parameters;
    }

    private static byte[] NewToken()
    {
        // An all-zero token is redrawn, so the token sent is never all zeros.
        var token = RandomNumberGenerator.GetBytes(16);
        while (Array.TrueForAll(token, value => value == 0))
            RandomNumberGenerator.Fill(token);
        return token;
    }
}
