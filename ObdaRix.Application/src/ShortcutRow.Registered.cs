namespace ObdaRix.Application;

internal sealed partial class ShortcutRow
{
    /// <summary>Whether a combination of this row is registered with the system now.</summary>
    public bool IsRegistered => registered is not null;
}
