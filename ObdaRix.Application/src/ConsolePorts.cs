using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>The app's end of the link to the Host service, which shows the console on the displays.</summary>
public interface IConsoleHost
{
    /// <summary>Follows the Host for <paramref name="listener"/>; disposing it lets go of the link.</summary>
    IDisposable Attach(IConsoleHostListener listener);

    /// <summary>Publishes this app's displays for the Host to show while the app is away.</summary>
    void Publish(ConsolePublish publish);

    /// <summary>Asks the Host to let go of a display it shows.</summary>
    void Take(ConsoleTake take);

    /// <summary>Hands the named displays to the Host; completes when the Host has them.</summary>
    Task Hand(ConsoleHand hand);

    /// <summary>Tells the Host that Windows shuts down.</summary>
    void ShutDown();
}

public interface IConsoleHostListener
{
    void Attached(ConsoleAttached attached);
    void Released(ConsoleReleased released);
    void Showing(ConsoleShowing showing);
    void Detached();
}

/// <summary>The Host's end of the links to the apps of the signed-in users.</summary>
public interface IConsoleClients
{
    /// <summary>Serves apps to <paramref name="listener"/> until disposed.</summary>
    IDisposable Serve(IConsoleClientsListener listener);

    void Answer(ConsoleClient client, ConsoleAttached attached);
    void Released(ConsoleClient client, ConsoleReleased released);
    void Showing(ConsoleClient client, ConsoleShowing showing);
}

public interface IConsoleClientsListener
{
    void Attached(ConsoleClient client, ConsoleAttach attach);
    void Published(ConsoleClient client, ConsolePublish publish);
    void Take(ConsoleClient client, ConsoleTake take);
    void Hand(ConsoleClient client, ConsoleHand hand);
    void ShutDown(ConsoleClient client);
    void Detached(ConsoleClient client);
}

/// <summary>The console record the Host keeps between runs.</summary>
public interface IConsoleRecords
{
    ConsoleRecord? Load();

    /// <summary>False when the record could not be written.</summary>
    bool Save(ConsoleRecord record);
}

/// <summary>The Windows console session and the user on it.</summary>
public interface IConsoleSessions
{
    /// <summary>Calls <paramref name="changed"/> with the console state now and on every change, until disposed.</summary>
    IDisposable Watch(Action<ConsoleState> changed);
}

/// <summary>The streams that draw the console on a record's displays.</summary>
public interface IConsoleStreams : IDisposable
{
    void Start();
    void ConsoleChanged(ConsoleState state);
    void PutPrimaryFirst(InstallationId primary);
    void Yield(bool yields);

    /// <summary>Lets one display go to an app; completes once its session has ended.</summary>
    Task Release(InstallationId display, bool appSignsIn);

    void SystemDidWake();
    Task Quit(bool forUpdate, bool restarting);
}

/// <summary>Starts the user's app on the console.</summary>
public interface IConsoleAppStarter
{
    void Start();
}

/// <summary>Who shows the console now.</summary>
public enum ConsoleTurn
{
    Host,
    App,
    Nobody,
    /// <summary>No session holds the console yet.</summary>
    Settling,
}

/// <summary>Why the console helper stopped showing the console.</summary>
public enum ConsoleFailureCause
{
    Malfunction,
    PeerClosed,
    Recoverable,
}

/// <summary>The Host service as the service manager reports it.</summary>
public enum HostServiceState
{
    Stopped,
    Running,
    Stopping,
    /// <summary>Not installed.</summary>
    Missing,
}
