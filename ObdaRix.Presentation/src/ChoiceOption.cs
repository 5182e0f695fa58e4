namespace ObdaRix.Presentation;

/// One fixed choice a window puts forward, and why it cannot be chosen now.
public sealed class ChoiceOption : Observable
{
    public ChoiceOption(string name) => Name = name;

    public string Name { get; }

    /// Why [IsEnabled] is false; `null` while the choice may be taken.
    public string? Reason
    {
        get => reason;
        set
        {
            // IsEnabled is derived from reason, so it is raised only when the reason really
            // changed.
            if (Set(ref reason, value)) Raise(nameof(IsEnabled));
        }
    }

    public bool IsEnabled => reason is null;

    private string? reason;
}
