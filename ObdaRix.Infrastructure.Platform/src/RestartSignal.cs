using System.Diagnostics.Eventing.Reader;
using ObdaRix.Application;

namespace ObdaRix.Infrastructure.Platform;

/// <summary>
/// Whether Windows, now shutting down, is going to restart. Windows tells a service only that it
/// shuts down; which kind of shutdown is in the System log, where User32 writes event 1074 each time
/// one is started, naming its type ("restart" or "power off").
/// </summary>
public sealed class RestartSignal(ILog log) : IRestartSignal
{
    private const string Notices = "*[System[Provider[@Name='User32'] and EventID=1074]]";

    /// <summary>The notice's fifth value is the shutdown's type.</summary>
    private const int TypeIndex = 4;

    public bool IsRestarting()
    {
        // Only a notice written since this Windows started speaks for the shutdown under way.
        var started = DateTime.Now - TimeSpan.FromMilliseconds(Environment.TickCount64);
        try
        {
            using var reader = new EventLogReader(new EventLogQuery("System", PathType.LogName, Notices) { ReverseDirection = true });
            using var newest = reader.ReadEvent();
            return newest is { TimeCreated: { } written } && written >= started
                && newest.Properties.Count > TypeIndex
                && newest.Properties[TypeIndex].Value is string type
                && type.Equals("restart", StringComparison.OrdinalIgnoreCase);
        }
        catch (Exception failure) when (failure is EventLogException or UnauthorizedAccessException)
        {
            log.Write(LogLevel.Warning, "power", $"Whether Windows restarts could not be read: {failure.Message}");
            return false;
        }
    }
}
