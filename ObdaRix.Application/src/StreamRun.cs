namespace ObdaRix.Application;

/// <summary>
/// One run of one stream: which pipeline, and which generation of it. A generation changes
/// whenever the link and its negotiated profile change, because a fresh run starts its frame
/// numbering and its transport codec state over and must not share its predecessor's
/// statistics, its loss judgement, or what a datagram addressed to it means.
/// </summary>
internal readonly record struct StreamRun(EngineStream Stream, uint Generation);
