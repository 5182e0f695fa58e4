/*
 * Declares immutable records that hold media counters, gain and mute values, and identifiers for
 * streams, adapters and display targets; all compare by value.
 */
using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Wire;

namespace ObdaRix.Application;

public sealed record MediaStatistics(
    long Packets,
    long Dropped,
    TimeSpan Silence,
    TimeSpan LatencyMedian,
    TimeSpan LatencyPercentile95);

public readonly record struct SoundLevel(double Gain, bool IsSilenced);

public readonly record struct VolumeState(double Level, bool IsMuted);

/// <summary>
/// Holds a volume state together with a separate loopback gain.
/// </summary>
public readonly record struct VolumeReading(VolumeState State, double LoopbackGain);

public readonly record struct EngineStream(uint Value);

public readonly record struct GpuAdapter(long Luid);

/// <summary>
/// Two outputs are equal only when both the adapter and the target id match.
/// </summary>
public sealed record MonitorOutput(GpuAdapter Adapter, uint TargetId);
