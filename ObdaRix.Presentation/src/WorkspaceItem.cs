/*
 * Shows one saved workspace as a row of the settings list. Show turns its windows into distinct
 * apps, at most twelve icons, an overflow badge, a screen count and a summary, then calls
 * ShowMissing and Allow. The commands and texts come from the owning settings view model, keyed by
 * this row's number.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using ObdaRix.Domain;
using ObdaRix.Text;

namespace ObdaRix.Presentation;

public sealed class WorkspaceItem : Observable
{
    private readonly WorkspacesSettingsViewModel group;

    private bool isEnabled;

    /// <summary>
    /// Filled by Show; ShowMissing pairs it with Icons by position, so it stays empty until Show
    /// has run.
    /// </summary>
    private List<SavedApp> apps = new();

    private string name = "";

    private string line = "";

    private string screensText = "";

    private string moreText = "";

    private string summary = "";

    public ToolboxText Text => group.Text;

    public ObservableCollection<AppIcon> Icons { get; } = new();

    public string NumberText => Number.Value.ToString(CultureInfo.CurrentCulture);

    public string Name => name;

    public string Line => line;

    public bool HasLine => line.Length > 0;

    public string ScreensText => screensText;

    public bool HasScreens => screensText.Length > 0;

    public string MoreText => moreText;

    public bool HasMore => moreText.Length > 0;

    public string Summary => summary;

    public bool IsEnabled => isEnabled;

    public BusyAction Open { get; }

    public BusyAction Replace { get; }

    public BusyAction Remove { get; }

    internal WorkspaceNumber Number { get; }

    internal WorkspaceItem(WorkspaceNumber number, WorkspacesSettingsViewModel group)
    {
        Number = number;
        this.group = group;
        Open = new BusyAction(() => group.Open(number), "", null);
        Replace = new BusyAction(() => group.CaptureAndOffer(number), "", null);
        // Delete is synchronous, so it is wrapped to return an already completed task.
        Remove = new BusyAction(delegate
        {
            group.Delete(number);
            return Task.CompletedTask;
        }, "", () => group.ConfirmsDelete(number));
    }

    public void Edit()
    {
        group.Edit(Number);
    }

    internal void Show(Workspace workspace, ToolboxText text, IReadOnlyList<SavedApp> missing, bool allowed)
    {
        apps = AppIdentity.Distinct(from window in workspace.Windows select window.App);
        var screenCount = workspace.Windows.Select(window => window.Screen.Id).Distinct().Count();

        Set(ref name, workspace.Name, nameof(Name));
        Icons.Clear();
        foreach (var app in apps.Take(12))
        {
            Icons.Add(group.Icons.Icon(app, 16));
        }

        // Fifteen apps give twelve icons and MoreBadge(3); twelve or fewer give empty text.
        // HasMore is raised only when Set reports a change.
        if (Set(ref moreText, apps.Count > 12 ? text.MoreBadge(apps.Count - 12) : "", nameof(MoreText)))
        {
            Raise(nameof(HasMore));
        }

        // Screens are counted by distinct screen Id, so one screen yields empty text.
        if (Set(ref screensText, screenCount > 1 ? text.Screens(screenCount) : "", nameof(ScreensText)))
        {
            Raise(nameof(HasScreens));
        }

        Set(ref summary, text.Apps(Names(apps), 1), nameof(Summary));
        ShowMissing(missing);
        Allow(allowed);
    }

    internal void ShowMissing(IReadOnlyList<SavedApp> missing)
    {
        // Missing apps are matched with IsSameApp, not by reference.
        var missingNames = Names(apps.Where(app => missing.Any(app.IsSameApp)));
        if (Set(ref line, missingNames.Count == 0 ? "" : group.Text.NotInstalled(missingNames), nameof(Line)))
        {
            Raise(nameof(HasLine));
        }

        // Zip stops at the shorter sequence, so only the first twelve apps, the ones with icons,
        // are marked.
        foreach (var (icon, app) in Icons.Zip(apps))
        {
            icon.ShowInstalled(!missing.Any(app.IsSameApp));
        }
    }

    internal void Allow(bool allowed)
    {
        Set(ref isEnabled, allowed, nameof(IsEnabled));
        // All three commands follow the same flag as the row.
        Open.IsAllowed = Replace.IsAllowed = Remove.IsAllowed = allowed;
    }

    internal static IReadOnlyList<string> Names(IEnumerable<SavedApp> apps)
    {
        var names = new List<string>();
        // Distinct means two apps sharing a name are listed once.
        names.AddRange(apps.Select(app => app.Name).Distinct());
        return names.AsReadOnly();
    }
}
