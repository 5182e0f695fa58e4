using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>
/// The saved workspaces, at most one per number, kept in the settings under <see cref="Saved"/> in
/// their saved form, <see cref="SavedWorkspaces"/>: a damaged file, or one of another schema, holds none.
/// </summary>
internal sealed class WorkspaceStore(ISettingsStore settings)
{
    public static readonly SettingKey<string> Saved = new("workspaces.saved", SavedWorkspaces.None.ToJson());

    /// <summary>Every saved workspace, in number order.</summary>
    public IReadOnlyList<Workspace> All => [.. Kept().OrderBy(workspace => workspace.Number.Value)];

    public Workspace? Find(WorkspaceNumber number) => Kept().FirstOrDefault(workspace => workspace.Number == number);

    /// <summary>Saves the workspace under its number, replacing any there; true when the number was free.</summary>
    public bool Save(Workspace workspace)
    {
        var saved = Kept();
        var isNew = saved.All(kept => kept.Number != workspace.Number);
        Keep([.. saved.Where(kept => kept.Number != workspace.Number), workspace]);
        return isNew;
    }

    /// <summary>
    /// Renames and refills the workspace at <paramref name="number"/> and moves it to <paramref name="newNumber"/>;
    /// one already there swaps to <paramref name="number"/>. False when nothing is saved at <paramref name="number"/>.
    /// </summary>
    public bool Edit(WorkspaceNumber number, string name, WorkspaceNumber newNumber, IReadOnlyList<SavedWindow> windows)
    {
        var saved = Kept();
        if (saved.All(kept => kept.Number != number)) return false;
        Keep([.. saved.Select(kept =>
            kept.Number == number ? new Workspace(newNumber, name, windows)
            : kept.Number == newNumber ? kept with { Number = number }
            : kept)]);
        return true;
    }

    /// <summary>False when nothing was saved at <paramref name="number"/>.</summary>
    public bool Delete(WorkspaceNumber number)
    {
        var saved = Kept();
        if (saved.All(kept => kept.Number != number)) return false;
        Keep([.. saved.Where(kept => kept.Number != number)]);
        return true;
    }

    private IReadOnlyList<Workspace> Kept() => SavedWorkspaces.Read(settings.Read(Saved)).Workspaces;

    private void Keep(IReadOnlyList<Workspace> workspaces) =>
        settings.Write(Saved, new SavedWorkspaces(SavedWorkspaces.CurrentSchema, workspaces).ToJson());
}
