using ObdaRix.Application;
using ObdaRix.Text;
using System.Threading.Tasks;

namespace ObdaRix.Presentation;

/// <summary>The About screen: version, acknowledgements, updates.</summary>
public sealed class AboutViewModel : Observable
{
    private readonly System.Action<AnalyticsScreen> appeared;

    private UpdateStatus updateStatus;
    private string foundVersion;
    /// <summary>Completes when the updater answers the running command.</summary>
    private TaskCompletionSource updateCheck;

    public AboutViewModel(SettingsText text, AboutText words, SystemActions system,
        string version, System.Action<AnalyticsScreen> appeared, ReviewPrompt reviewPrompt)
    {
        this.Words = words;
        Version = version;
        this.appeared = appeared;
        // A check keeps going until the updater answers.
        CheckUpdates = new BusyAction(() => UpdaterAnswer(system.CheckForUpdates));
        // Install shares the same answer source as the check, so at most one updater command is
        // awaited at a time.
        UpdateNow = new BusyAction(() => UpdaterAnswer(system.InstallUpdate));
        // While an install runs, its button stays shown.
        UpdateNow.PropertyChanged += (_, change) =>
        {
            if (change.PropertyName == "IsBusy") Raise(nameof(ShowsUpdateNow), nameof(ShowsCheckForUpdates));
        };
        OpenWebsite = BusyAction.Opening(system.OpenWebsite, text.OpenFailed);
        LeaveReview = new BusyAction(reviewPrompt.OpenReview);
    }

    public AboutText Words { get; }
    public string Version { get; }

    public BusyAction CheckUpdates { get; }
    public BusyAction UpdateNow { get; }
    public BusyAction OpenWebsite { get; }
    public BusyAction LeaveReview { get; }
    /// <summary>Offered only to buyers.</summary>
    public bool ShowsLeaveReview { get; private set; }

    /// <summary>
    /// Available without a found version falls back to the generic wording; an unknown status gives
    /// an empty line, which hides it through HasUpdateLine.
    /// </summary>
    public string UpdateLine => updateStatus switch
    {
        UpdateStatus.Checking => Words.CheckingForUpdates,
        UpdateStatus.UpToDate => Words.UpToDate,
        UpdateStatus.Found => foundVersion is { } version
            ? Words.VersionAvailable(version)
            : Words.UpdateAvailable,
        UpdateStatus.Failed => Words.UpdateCheckFailed,
        UpdateStatus.Disabled => Words.UpdatesOff,
        _ => "",
    };

    public bool HasUpdateLine => UpdateLine.Length > 0;

    /// <summary>Shown while an update is available or being installed.</summary>
    public bool ShowsUpdateNow => updateStatus == UpdateStatus.Found || UpdateNow.IsBusy;
    /// <summary>Offered only while the updater is not off — off gets neither, since both would fail.</summary>
    public bool ShowsCheckForUpdates =>
        !ShowsUpdateNow && updateStatus is not UpdateStatus.Disabled;

    public void Show(ComputerStatus status)
    {
        var block = ReviewPrompt.IsBuyer(status.Block, status.Entitlement);
        // Unchanged, nothing is raised, so repeated status pushes cost no redraw.
        if (block == ShowsLeaveReview) return;

        ShowsLeaveReview = block;
        Raise(nameof(ShowsLeaveReview));
    }

    /// <summary>The Acknowledgements page appeared.</summary>
    public void AcknowledgementsAppeared() => appeared(AnalyticsScreen.Acknowledgements);

    public void ShowUpdate(UpdateStatus newStatus, string newFoundVersion = null)
    {
        updateStatus = newStatus;
        foundVersion = newFoundVersion;
        Raise(nameof(UpdateLine), nameof(HasUpdateLine),
            nameof(ShowsUpdateNow), nameof(ShowsCheckForUpdates));

        // Any status other than Checking is the updater's answer, which ends the waiting command;
        // TrySetResult makes a second answer harmless.
        if (newStatus != UpdateStatus.Checking) { updateCheck?.TrySetResult(); return; }
        // A check may already be running — don't start a second one.
        if (!CheckUpdates.IsBusy && !UpdateNow.IsBusy) _ = CheckUpdates.RunAsync();
    }

    /// <summary>One updater answer per command, so a long check cannot pair with the next one.</summary>
    private Task UpdaterAnswer(System.Action start)
    {
        // A completed or missing source is replaced, but a pending one is reused, so a command
        // started while another waits shares the same answer.
        if (updateCheck is not { Task.IsCompleted: false }) updateCheck = new TaskCompletionSource();
        // While a check is already running, no new request is sent; the command just waits for the
        // answer already on its way.
        if (updateStatus != UpdateStatus.Checking) start();
        return updateCheck.Task;
    }
}
