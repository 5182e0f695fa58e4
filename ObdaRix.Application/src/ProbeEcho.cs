namespace ObdaRix.Application;

/// <summary>One probe as it was sent.</summary>
/// <param name="Sent">When it left, on the computer's clock.</param>
/// <param name="Answer">The answer, or <see langword="null"/> if the tv never said.</param>
internal readonly record struct ProbeEcho(long Sent, ClockEcho? Answer = null);
