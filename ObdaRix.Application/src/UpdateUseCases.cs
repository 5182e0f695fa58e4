namespace ObdaRix.Application;

/// <summary>
/// A check's outcome seen from the menu: what it is doing, and what it found.
/// </summary>
public sealed class UpdateUseCases
{
    readonly IUpdater? updater;
    readonly IAnalyticsRecorder analytics;
    readonly Lock statusLock = new();
    UpdateStatus status;
    bool hasFound;
    string? foundVersion;

    public UpdateUseCases(IUpdater? updater, IAnalyticsRecorder analytics)
    {
        (this.updater, this.analytics) = (updater, analytics);
        // Without an updater the status stays Disabled, and Begin does nothing.
        if (updater is null) { status = UpdateStatus.Disabled; return; }
        updater.CheckEnded += OnCheckEnded;
    }

    /// <summary>What the last check found.</summary>
    public UpdateStatus Status { get { using (statusLock.EnterScope()) return status; } }

    /// <summary>The version a check found, which survives the checking that follows it.</summary>
    public string? FoundVersion { get { using (statusLock.EnterScope()) return foundVersion; } }

    /// <summary>Looks for a newer version now, announcing it when one is found.</summary>
    public void CheckNow() => Begin(updater => updater.CheckNow());

    /// <summary>Asks the running update for permission to relaunch.</summary>
    public void InstallNow() => Begin(updater => updater.InstallNow());

    void Begin(Action<IUpdater> run)
    {
        if (updater is null) return;
        analytics.Record(new AnalyticsEvent.UpdateRequested());
        // Checking is published before the updater runs, so a check that ends at once still
        // arrives after Checking.
        using (statusLock.EnterScope()) Publish(UpdateStatus.Checking);
        run(updater);
    }

    void OnCheckEnded(UpdateStatus ended, string? version)
    {
        using (statusLock.EnterScope())
        {
            // UpToDate clears the found flag; Found sets it; any other outcome keeps it. So a
            // Failed check after Found still remembers Found.
            hasFound = ended is UpdateStatus.UpToDate ? false : ended is UpdateStatus.Found || hasFound;
            // The found version follows the same rule: set by Found, cleared by UpToDate,
            // otherwise kept.
            foundVersion = ended switch { UpdateStatus.Found => version, UpdateStatus.UpToDate => null, _ => foundVersion };
            // UpToDate is reported as Found while something found is still held.
            UpdateStatus changed = ended is UpdateStatus.UpToDate && hasFound ? UpdateStatus.Found : ended;
            // A failure is published only while a check is running; failures at other times leave
            // the status as it was.
            if (changed is not UpdateStatus.Failed || status is UpdateStatus.Checking) Publish(changed);
        }
    }

    /// <summary>
    /// Callers hold statusLock, so status and foundVersion reach listeners as one pair; listeners
    /// run inside the lock.
    /// </summary>
    void Publish(UpdateStatus changed)
    {
        status = changed;
        StatusChanged?.Invoke(changed, foundVersion);
    }

    public event Action<UpdateStatus, string?>? StatusChanged;
}
