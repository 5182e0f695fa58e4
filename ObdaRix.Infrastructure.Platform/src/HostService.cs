using System.ComponentModel;
using System.ServiceProcess;
using ObdaRix.Application;

namespace ObdaRix.Infrastructure.Platform;

/// <summary>
/// The Host service as the app sees it through the Service Control Manager: whether it runs, and
/// starting it when it does not.
/// </summary>
public sealed class HostService(string serviceName, ILog log) : IHostService
{
    /// <summary>Stopped, running or stopping; a service that is starting or paused counts as running; missing when not installed.</summary>
    public HostServiceState State
    {
        get
        {
            try
            {
                using var service = new ServiceController(serviceName);
                return service.Status switch
                {
                    ServiceControllerStatus.Stopped => HostServiceState.Stopped,
                    ServiceControllerStatus.StopPending => HostServiceState.Stopping,
                    _ => HostServiceState.Running,
                };
            }
            catch (InvalidOperationException)
            {
                return HostServiceState.Missing;
            }
        }
    }

    /// <summary>Asks Windows to start the service; false when it refuses (not installed, disabled, or not this user's to start).</summary>
    public bool Start()
    {
        try
        {
            using var service = new ServiceController(serviceName);
            service.Start();
            return true;
        }
        catch (Exception failure) when (failure is InvalidOperationException or Win32Exception)
        {
            log.Write(LogLevel.Warning, "host", $"Windows did not start {serviceName}: {failure.InnerException?.Message ?? failure.Message}");
            return false;
        }
    }
}
