using ObdaRix.Application;
using ObdaRix.Domain;
using static ObdaRix.Tests.Application.Fakes;

namespace ObdaRix.Tests.Application;

/// <summary>The saved workspaces as <see cref="WorkspaceFeatures"/> keeps them in the settings, and the rules a workspace is restored by.</summary>
public sealed class WorkspaceStoreTests
{
    private static readonly WorkspaceNumber One = WorkspaceNumber.Of(1)!.Value;
    private static readonly WorkspaceNumber Two = WorkspaceNumber.Of(2)!.Value;
    private static readonly SavedWindow Window = new(new SavedApp(null, @"C:\Tools\notes.exe", "notes.exe", "Notes"),
        "Notes", new SavedScreen("1", "Built-in"), new UnitRect(0, 0, 0.5, 1), SavedWindowState.Normal);

    /// <summary>
    /// Only the settings are shared with a test; every other port is a null fake, since these tests
    /// never touch the desktop.
    /// </summary>
    private static WorkspaceFeatures Features(Fakes.Settings? settings = null) => new(new WorkspacePorts(Fakes.Null<IWindowHotKeys>(),
        Fakes.Null<IWorkspaceWindows>(), Fakes.Null<IAppLauncher>(), _ => null, Fakes.Null<IErrorSound>(),
        settings ?? new Fakes.Settings(), new Fakes.Clock(), Fakes.Null<IAnalyticsRecorder>(), Fakes.Null<ILog>()), new ComputerStatusBoard());

    [Fact]
    public void Editing_onto_a_taken_number_swaps_the_two_and_keeps_number_order()
    {
        var features = Features();
        // Saved out of number order, so the order of the state comes from the numbers and not from
        // when each was saved.
        features.Save(Two, " Writing ", [Window]);
        features.Save(One, "Mail", [Window]);

        // One is taken, so the edit swaps the two: Writing moves to 1 with its two windows, and
        // Mail goes to 2.
        Assert.True(features.Edit(Two, "Writing", One, [Window, Window]));

        Assert.Equal([(1, "Writing", 2), (2, "Mail", 1)],
            features.State.Workspaces.Select(saved => (saved.Number.Value, saved.Name, saved.Windows.Count)));
    }

    [Fact]
    public void A_saved_file_of_another_schema_reads_as_no_workspaces()
    {
        var settings = new Fakes.Settings();
        var features = Features(settings);
        features.Save(One, "Mail", [Window]);
        Assert.Single(features.State.Workspaces);

        // State is read from the stored value, so changing the raw string is enough for the next
        // read to see another schema.
        var saved = (string)settings.Values["workspaces.saved"]!;
        // The match depends on the serializer writing no space after the colon.
        settings.Values["workspaces.saved"] = saved.Replace($"\"schemaVersion\":{SavedWorkspaces.CurrentSchema}", "\"schemaVersion\":99");

        Assert.Empty(features.State.Workspaces);
    }

    [Fact]
    public void Nothing_saved_under_a_number_cannot_be_edited_or_deleted()
    {
        var features = Features();
        var changes = 0;
        features.Changed += () => changes++;

        // Neither call may raise Changed when the number holds nothing.
        Assert.False(features.Edit(One, "Mail", Two, [Window]));
        features.Delete(One);

        Assert.Equal(0, changes);
        Assert.Empty(features.State.Workspaces);
    }

    private static readonly SavedApp Notes = Window.App;
    private static readonly SavedApp Editor = new(null, @"C:\Tools\editor.exe", "editor.exe", "Editor");
    private static readonly SavedScreen BuiltIn = SavedScreen.OfMonitor(@"\\?\DISPLAY#1", "Built-in");

    private static SavedWindow Spot(SavedApp app, string title, double x) =>
        new(app, title, BuiltIn, new UnitRect(x, 0, 0.5, 1), SavedWindowState.Normal);

    private static OpenWindow Open(nint handle, SavedApp app, string title) =>
        new(handle, app, title, Guid.Empty, true, false, false, new DesktopRect(0, 0, 300, 300));

    /// <summary>
    /// Opening waits on the fake clock. Advancing two seconds lets it finish, and the check on
    /// completion makes a hang fail here rather than in a later assert.
    /// </summary>
    private static Rig Opened(SavedWindow[] saved, params OpenWindow[] open)
    {
        var rig = new Rig().Start().Pro();
        rig.Workspaces.Save(One, "Writing", saved);
        rig.WorkspaceDesk.Open.AddRange(open);
        var opening = rig.Workspaces.OpenAsync(One, WorkspaceSource.Menu);
        rig.Clock.Advance(TimeSpan.FromSeconds(2));
        Assert.True(opening.IsCompleted);
        return rig;
    }

    [Fact]
    public void Open_windows_go_to_the_spot_with_their_title_before_any_spot_of_their_app()
    {
        // Window 2 is titled Draft, so it takes the spot at x = 0. Window 1 then takes the spot at
        // 0.5, which is 960 on a 1920-wide work area. Nothing needs launching.
        var rig = Opened([Spot(Editor, "Draft", 0), Spot(Editor, "Notes", 0.5)], Open(1, Editor, "Notes"), Open(2, Editor, "Draft"));

        Assert.Equal((0, 960), (rig.WorkspaceDesk.Placed[2].Frame.X, rig.WorkspaceDesk.Placed[1].Frame.X));
        Assert.Empty(rig.WorkspaceDesk.Launched);
    }

    [Fact]
    public void A_window_of_another_app_whose_path_is_unknown_as_well_is_not_taken_for_the_saved_app()
    {
        var mail = new SavedApp(null, null, "mail.exe", "Mail");
        // Both paths are null and the executables differ, so the matching title alone must not
        // claim the window. The saved app is launched instead.
        var rig = Opened([Spot(mail, "Inbox", 0)], Open(1, new SavedApp(null, null, "game.exe", "Game"), "Inbox"));

        Assert.Equal([mail], rig.WorkspaceDesk.Launched);
        Assert.DoesNotContain(1, rig.WorkspaceDesk.Placed.Keys);
    }

    [Fact]
    public void An_app_that_is_not_installed_and_File_Explorer_are_not_started_and_leave_the_workspace_partial()
    {
        var explorer = new SavedApp(null, @"C:\Windows\explorer.exe", "explorer.exe", "File Explorer");
        var rig = new Rig();
        rig.WorkspaceDesk.NotInstalled.Add("editor.exe");
        rig.Start().Pro();
        // Editor is not installed and File Explorer is never started, so only Notes is placed:
        // Partial with one window.
        rig.Workspaces.Save(One, "Writing", [Spot(Editor, "Draft", 0), Spot(explorer, "Downloads", 0.5), Spot(Notes, "Notes", 0)]);
        rig.WorkspaceDesk.Open.Add(Open(1, Notes, "Notes"));

        rig.Workspaces.OpenAsync(One, WorkspaceSource.Menu).Wait();

        Assert.Empty(rig.WorkspaceDesk.Launched);
        Assert.Contains(new AnalyticsEvent.WorkspaceOpened(WorkspaceOutcome.Partial, AnalyticsBuckets.Windows(1)), rig.Analytics.Events);
    }

    [Fact]
    public void A_workspace_that_places_nothing_sounds_the_error()
    {
        var rig = new Rig();
        rig.WorkspaceDesk.NotInstalled.Add("editor.exe");

        // The only saved app is not installed, so nothing is placed and the error sounds once.
        rig.Start().Pro().Workspaces.Save(One, "Writing", [Spot(Editor, "Draft", 0)]);
        rig.Workspaces.OpenAsync(One, WorkspaceSource.Menu).Wait();

        Assert.Equal(1, rig.Sounds.Errors);
    }

    [Fact]
    public void A_workspace_whose_windows_are_on_another_desktop_switches_there_and_places_them()
    {
        var rig = new Rig().Start().Pro();
        rig.Workspaces.Save(One, "Writing", [Spot(Editor, "Draft", 0)]);
        // The window is on another desktop. It is still placed at the saved spot, 0.5 of 1920 by
        // 1040.
        rig.WorkspaceDesk.Open.Add(Open(1, Editor, "Draft") with { Desktop = Guid.NewGuid(), IsOnCurrentDesktop = false });

        rig.Workspaces.OpenAsync(One, WorkspaceSource.Menu);
        rig.Clock.Advance(TimeSpan.FromSeconds(2));

        Assert.Equal(new DesktopRect(0, 0, 960, 1040), rig.WorkspaceDesk.Placed[1].Frame);
    }

    [Fact]
    public void A_workspace_key_on_an_empty_number_asks_to_save_the_windows_open_now()
    {
        var rig = new Rig().Start().Pro();
        rig.WorkspaceDesk.Open.Add(new OpenWindow(1, Editor, "Draft", Guid.Empty, true, false, false, new DesktopRect(0, 0, 960, 1040)));
        (WorkspaceNumber Number, IReadOnlyList<SavedWindow> Windows)? asked = null;
        rig.Workspaces.SaveAsked += (number, windows) => asked = (number, windows);

        // Number two holds nothing, so the key offers to save the windows open now instead of
        // opening.
        rig.WorkspaceKeys.Press(WindowShortcutRow.Workspaces, ShortcutKey.Digit2);

        Assert.Equal(Two, asked!.Value.Number);
        Assert.Equal(Editor, Assert.Single(asked.Value.Windows).App);
    }
}
