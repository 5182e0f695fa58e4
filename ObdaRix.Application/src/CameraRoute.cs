/*
 * Tracks the camera sharing of one display route. Greeted resets the per-connection fields,
 * Received stores each reported state and keeps the size from the latest "ready" report, and Lost
 * clears the remembered format request. HasCamera, UnavailableCause and Largest are derived from
 * SharesCamera, State and LastReady. CameraFact.Of reduces a route and an on/off flag to one fact
 * from a closed set, testing its cases in order so that the first match wins.
 */
using ObdaRix.Domain;
using ObdaRix.Wire;

namespace ObdaRix.Application;

internal sealed partial class CameraRoute : MediaRoute
{
    public bool SharesCamera { get; private set; }

    public CameraState? State { get; private set; }

    public PixelSize? LastReady { get; private set; }

    /// <summary>
    /// The camera for this route; <c>null</c> until there is one.
    /// </summary>
    public IVirtualCamera? Camera { get; set; }

    public bool WasRefused { get; set; }

    public PixelSize CameraLargest { get; set; }

    public bool HasCamera
    {
        get
        {
            // A display that does not share its camera never counts as having one. Otherwise it
            // counts once any state has arrived whose availability is not noCamera or unsupported,
            // so "denied" still counts as having a camera.
            if (!SharesCamera)
            {
                return false;
            }

            CameraState? state = State;
            return state is not null
                && state.Availability is not ("noCamera" or "unsupported");
        }
    }

    /// <summary>
    /// Falls back to LadderTop (1920x1080) until a "ready" state that carries both dimensions has
    /// been received.
    /// </summary>
    public PixelSize Largest => LastReady ?? LadderTop;

    public ICameraDemandListener? DemandListener { get; set; }

    public CameraDemand Demand { get; set; }

    /// <summary>True while this route's frames are handed to the camera.</summary>
    public bool InUse { get; set; }

    public MonotonicInstant? HeldUntil { get; set; }

    // The format asked for, so the idle request is not sent twice in a row.
    public CameraFormatRequest? SentFormat { get; set; }

    /// <summary>
    /// Whether permission has already been asked for on this connection.
    /// </summary>
    public bool AskedPermission { get; set; }

    public CameraUnavailableCause? UnavailableCause
    {
        get
        {
            string? availability = State?.Availability;
            // Every branch of the body returns, so the loop runs at most once. A display that does
            // not share its camera skips it and gets DisplayNeedsUpdate.
            while (SharesCamera)
            {
                if (availability is null)
                {
                    return null;
                }

                switch (availability)
                {
                    case "ready":
                    case "notDetermined":
                        return null;
                    case "noCamera":
                        return CameraUnavailableCause.NoCamera;
                    case "unsupported":
                        return CameraUnavailableCause.Unsupported;
                    case "denied":
                        return CameraUnavailableCause.NotAllowed;
                    case "suspended":
                    case "turnedOff":
                        return CameraUnavailableCause.Suspended;
                    default:
                        // Any availability string not listed above, for example "busy", is
                        // reported as Failed.
                        return CameraUnavailableCause.Failed;
                }
            }

            return CameraUnavailableCause.DisplayNeedsUpdate;
        }
    }

    /// <summary>
    /// Needs a non-null Connection as well as the "turnedOff" availability.
    /// </summary>
    public bool IsTurnedOffOnDisplay =>
        Connection is not null && State?.Availability == "turnedOff";

    public string Name { get; private set; } = "";

    public CameraClock Clock { get; private set; } = new();

    /// <summary>
    /// Runs the base greeting first and then resets the per-connection fields, so a reconnect asks
    /// for permission again and resends the format. State and LastReady are left as they were.
    /// </summary>
    public void Greeted(EngineSession connection, LinkKind link, bool sharesCamera, string name)
    {
        Greeted(connection, link);
        SharesCamera = sharesCamera;
        Name = name;
        SentFormat = null;
        AskedPermission = false;
        Clock = new CameraClock();
    }

    public void Received(CameraState state)
    {
        State = state;
        // The state is always stored. LastReady changes only when the state is "ready" and both
        // Width and Height are present.
        if (state is { Availability: "ready", Width: { } w, Height: { } h })
        {
            LastReady = new PixelSize((int)w, (int)h);
        }
    }

    public override void Lost()
    {
        base.Lost();
        // Clearing this lets the idle format request be sent again after a later greeting.
        SentFormat = null;
    }

    public static readonly PixelSize LadderTop = new(1920, 1080);
    public static readonly FrameRate LadderRate = new(30);
}

/// <summary>
/// The state of the display's camera as shown for a route.
/// </summary>
public abstract record CameraFact
{
    /// <summary>
    /// The private constructor means only the nested records can derive from this type.
    /// </summary>
    private CameraFact()
    {
    }

    public sealed record NotConnected : CameraFact;

    public sealed record Off : CameraFact;

    /// <summary>The display is asking its person whether to share from it.</summary>
    public sealed record AwaitsAnswer : CameraFact;

    /// <summary>Answered and nothing on the other end yet.</summary>
    public sealed record SettingUp : CameraFact;

    public sealed record Ready : CameraFact;

    public sealed record InUse : CameraFact;

    public sealed record Unavailable(CameraUnavailableCause Cause) : CameraFact;

    /// <summary>
    /// Order matters. With a sharing display, a connection and a "ready" state where isOn is true,
    /// InUse is false, Camera is null and WasRefused is true, the result is Unavailable(Failed). A
    /// non-sharing display gets Unavailable(DisplayNeedsUpdate) even before any state arrives.
    /// </summary>
    internal static CameraFact? Of(CameraRoute? route, bool isOn) => (route, isOn) switch
    {
        (null or { Connection: null }, _) => new NotConnected(),
        ({ UnavailableCause: { } cause }, _) => new Unavailable(cause),
        ({ State: null }, _) => null,
        (_, false) => new Off(),
        ({ State.Availability: "notDetermined" }, _) => new AwaitsAnswer(),
        ({ InUse: true }, _) => new InUse(),
        ({ Camera: not null }, _) => new Ready(),
        ({ WasRefused: true }, _) => new Unavailable(CameraUnavailableCause.Failed),
        _ => new SettingUp(),
    };
}
