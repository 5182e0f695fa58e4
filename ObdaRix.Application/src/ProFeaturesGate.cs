/*
 * Mirrors the board's Pro feature state: Read copies the current value, Follow subscribes to
 * changes, and each change posted through the mailbox updates the state and calls changed only
 * when it differs.
 */
using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>Whether Mac menu controls should send Pro intents, followed from the board's latest snapshot.</summary>
internal sealed class ProFeaturesGate(ComputerStatusBoard board, SerialMailbox mailbox, Action changed) : IDisposable
{
    ProFeatureState state = ProFeatureState.Locked;

    public bool IsAllowed => state == ProFeatureState.Allowed;

    public void Follow() => board.Changed += OnStatusChanged;

    public void Read() => state = board.Current.ProFeatures;

    public void Dispose() => board.Changed -= OnStatusChanged;

    public void PressedWhileLocked() => board.PressLockedProShortcut();

    private void OnStatusChanged(ComputerStatus status) => mailbox.Post(() =>
    {
        // An unchanged state skips the callback, so changed runs only on a transition such as
        // Locked to Allowed.
        if (status.ProFeatures == state) return;
        state = status.ProFeatures;
        changed();
    });
}
