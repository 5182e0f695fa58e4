using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>The saved workspaces, kept in the settings under <see cref="Saved"/>, at most one per number.</summary>
internal sealed class WorkspaceStore(ISettingsStore settings)
{
    public static readonly SettingKey<List<Workspace>> Saved = new("workspaces.saved", []);

    /// <summary>Every saved workspace, in number order.</summary>
    public IReadOnlyList<Workspace> All => [.. settings.Read(Saved).OrderBy(workspace => workspace.Number.Value)];

    public Workspace? Find(WorkspaceNumber number) => settings.Read(Saved).FirstOrDefault(workspace => workspace.Number == number);

    /// <summary>Saves the workspace under its number, replacing any there; true when the number was free.</summary>
    public bool Save(Workspace workspace)
    {
        var saved = settings.Read(Saved);
        var isNew = saved.All(kept => kept.Number != workspace.Number);
        settings.Write(Saved, [.. saved.Where(kept => kept.Number != workspace.Number), workspace]);
        return isNew;
    }

    /// <summary>
    /// Renames and refills the workspace at <paramref name="number"/> and moves it to <paramref name="newNumber"/>;
    /// one already there swaps to <paramref name="number"/>. False when nothing is saved at <paramref name="number"/>.
    /// </summary>
    public bool Edit(WorkspaceNumber number, string name, WorkspaceNumber newNumber, IReadOnlyList<SavedWindow> windows)
    {
        var saved = settings.Read(Saved);
        if (saved.All(kept => kept.Number != number)) return false;
        settings.Write(Saved, [.. saved.Select(kept =>
            kept.Number == number ? new Workspace(newNumber, name, windows)
            : kept.Number == newNumber ? kept with { Number = number }
            : kept)]);
        return true;
    }

    /// <summary>False when nothing was saved at <paramref name="number"/>.</summary>
    public bool Delete(WorkspaceNumber number)
    {
        var saved = settings.Read(Saved);
        if (saved.All(kept => kept.Number != number)) return false;
        settings.Write(Saved, [.. saved.Where(kept => kept.Number != number)]);
        return true;
    }
}
