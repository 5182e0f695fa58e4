namespace ObdaRix.Application;

/// <summary>
/// The graphics card a session renders on, with the encoders queried on it.
/// </summary>
public sealed record PinnedEncoders(GpuAdapter Adapter, EncoderCapabilities Encoders);
