using ObdaRix.Application;
using ObdaRix.Domain;

namespace ObdaRix.Tests.Application;

/// <summary>The saved workspaces as <see cref="WorkspaceFeatures"/> keeps them in the settings.</summary>
public sealed class WorkspaceStoreTests
{
    private static readonly WorkspaceNumber One = WorkspaceNumber.Of(1)!.Value;
    private static readonly WorkspaceNumber Two = WorkspaceNumber.Of(2)!.Value;
    private static readonly SavedWindow Window = new(new SavedApp(null, @"C:\Tools\notes.exe", "notes.exe", "Notes"),
        "Notes", new SavedScreen("1", "Built-in"), new UnitRect(0, 0, 0.5, 1), SavedWindowState.Normal);

    private static WorkspaceFeatures Features() => new(new WorkspacePorts(Fakes.Null<IWindowHotKeys>(),
        Fakes.Null<IWorkspaceWindows>(), Fakes.Null<IAppLauncher>(), _ => null, Fakes.Null<IErrorSound>(),
        new Fakes.Settings(), new Fakes.Clock(), Fakes.Null<IAnalyticsRecorder>(), Fakes.Null<ILog>()), new ComputerStatusBoard());

    [Fact]
    public void Editing_onto_a_taken_number_swaps_the_two_and_keeps_number_order()
    {
        var features = Features();
        features.Save(Two, " Writing ", [Window]);
        features.Save(One, "Mail", [Window]);

        Assert.True(features.Edit(Two, "Writing", One, [Window, Window]));

        Assert.Equal([(1, "Writing", 2), (2, "Mail", 1)],
            features.State.Workspaces.Select(saved => (saved.Number.Value, saved.Name, saved.Windows.Count)));
    }

    [Fact]
    public void Nothing_saved_under_a_number_cannot_be_edited_or_deleted()
    {
        var features = Features();
        var changes = 0;
        features.Changed += () => changes++;

        Assert.False(features.Edit(One, "Mail", Two, [Window]));
        features.Delete(One);

        Assert.Equal(0, changes);
        Assert.Empty(features.State.Workspaces);
    }
}
