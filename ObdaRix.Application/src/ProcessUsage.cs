namespace ObdaRix.Application;

using ObdaRix.Domain;

/// <summary>Processor time and resident memory of a process.</summary>
public sealed record ProcessUsage(TimeSpan ProcessorTime, ByteCount ResidentMemory);
