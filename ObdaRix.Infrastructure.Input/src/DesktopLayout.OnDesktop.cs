using ObdaRix.Application;

namespace ObdaRix.Infrastructure.Input;

public sealed partial class DesktopLayout
{
    /// <summary>Whether the output stands on the desktop: an active path leads to it with a source mode.</summary>
    private bool OnDesktop(MonitorOutput output)
    {
        var (paths, modes, _) = query(QdcOnlyActivePaths, out var error);
        return error == Success && Find(paths, modes, output) is not null;
    }
}
