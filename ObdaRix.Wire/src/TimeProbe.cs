namespace ObdaRix.Wire;

/// <summary>Asks the presented display for its monotonic clock, so a host can align a position
/// reported at a known source time to the instant it is shown rather than to when the datagram
/// arrived with the jitter of the path (<c>IGPU-43</c>).</summary>
/// <param name="Probe">A running number of this host's probes, for matching an answer to the
/// question rather than by position: the answer arrives on the reliable stream, after any
/// datagram that was already queued, and a host that read a number positionally would
/// attribute the reading to the wrong probe.</param>
/// <param name="Sent">This host's monotonic clock when the probe was sent, in microseconds.</param>
public sealed record TimeProbe(long Probe, long Sent) : IControlMessage {
  /// <summary>
  /// The probe's answer is matched by its Probe number, not by arrival order, so this Kind must
  /// stay distinct from the answer's and from the cursor's 14.
  /// </summary>
  public static ushort Kind => 9;
}
