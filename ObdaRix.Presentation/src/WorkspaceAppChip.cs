using ObdaRix.Domain;

namespace ObdaRix.Presentation;

public sealed partial class WorkspaceAppChip
{
    /// <summary>
    /// The base receives only the app's name and IconSize, so the chip keeps the whole SavedApp
    /// itself.
    /// </summary>
    internal WorkspaceAppChip(SavedApp app, string removeName, string menuText, Action<WorkspaceAppChip> remove)
        : base(app.Name, IconSize)
    {
        App = app;
        RemoveName = removeName;
        MenuText = menuText;
        this.remove = remove;
    }
}
