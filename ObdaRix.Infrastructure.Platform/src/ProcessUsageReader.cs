using System.Diagnostics;
using ObdaRix.Application;
using ObdaRix.Domain;

namespace ObdaRix.Infrastructure.Platform;

/// <summary>
/// Reads this process's own CPU-time and resident-memory counters through the framework's Process API.
/// </summary>
public sealed class ProcessUsageReader : IProcessUsage
{
    public ProcessUsage Read()
    {
        using var process = Process.GetCurrentProcess();

        /*
         * Refreshed by GetCurrentProcess and disposed here, so each sample is its own reading — a caller keeping this Process would see the counters frozen at the first call, because
         * the type caches its statistics.
         */
        return new(process.TotalProcessorTime, new(process.WorkingSet64));
    }
}
