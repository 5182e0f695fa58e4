namespace ObdaRix.Wire;

/// <summary>
/// Statistics on the sound sent.
/// </summary>
public sealed record SoundHealth(Int64 Packets, Int64 BacklogDrops, Int64 TimeInSilence, Distribution CaptureToSend);

/// <summary>
/// Statistics on the user input posted.
/// </summary>
public sealed record InputHealth(Int64 Posted, Int64 Dropped, Distribution? Latency = default);

/// <summary>
/// A periodic report of capture, sending, sound and input statistics.
/// </summary>
public sealed record HealthBeat(Int64? CaptureRate = null, Int64? SentFrames = null, Int64? ReplacedFrames = null, Int64? BusyArrivals = null, Int64? PendingSends = null, SoundHealth? Sound = default, InputHealth? Input = default) : IControlMessage
{
    /// <summary>
    /// This fixed type code identifies health reports on the wire, so changing it breaks every peer
    /// that decodes them.
    /// </summary>
    public static ushort Kind => 11;
}

/// <summary>
/// Statistics on the sound received and played.
/// </summary>
public sealed record SoundStatistics(Int64? Packets = null, Int64? LatePackets = null, Int64? GapPackets = null, Int64? Underruns = null, Int64? Trims = null, Int64? Inserts = null, Distribution? Queued = null, Int64? RateCorrection = null, Distribution? CaptureToOutput = null, Int64? PictureOffset = null);
