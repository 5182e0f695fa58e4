using System.Diagnostics;

namespace ObdaRix.Infrastructure.Recording;

/// <summary>
/// The performance counter in 100 ns ticks: the clock Windows stamps capture frames
/// (SystemRelativeTime) and audio packets (the QPC position) with, so all three can be
/// compared directly.
/// </summary>
internal static class QpcClock
{
    public static long Now => Stopwatch.GetElapsedTime(0).Ticks;
}
