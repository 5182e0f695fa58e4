using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>
/// The switched-on shortcut rows and the reaction to each handled key, both on the mailbox.
/// </summary>
internal sealed class ShortcutRows(
    IEnumerable<WindowShortcutRow> owned,
    IWindowHotKeys keys,
    ISettingsStore settings,
    IAnalyticsRecorder analytics,
    ILog log,
    Action apply)
{
    /// <summary>
    /// Every owned row.
    /// </summary>
    public IReadOnlyDictionary<WindowShortcutRow, ShortcutRow> All { get; } = owned
        .ToDictionary(row => row, row => new ShortcutRow(row, keys, settings, log));

    /// <summary>
    /// Switches one shortcut row.
    /// </summary>
    /// <param name="row">the row</param>
    /// <param name="isOn">the new state</param>
    public void SetOn(WindowShortcutRow row, bool isOn)
    {
        // Writing the same value again would record a switch that never happened and queue a
        // needless reconcile.
        if (settings.Read(All[row].IsOnKey) == isOn) { return; }

        settings.Write(All[row].IsOnKey, isOn);
        analytics.Record(new AnalyticsEvent.WindowShortcutSwitched(row, isOn));
        apply();
    }

    /// <summary>
    /// Chooses one row's combination. Called on the main thread.
    /// </summary>
    /// <param name="row">the row</param>
    /// <param name="modifiers">the modifier keys, together with one key from the row</param>
    /// <returns>whether the choice stuck</returns>
    public bool SetModifiers(WindowShortcutRow row, ShortcutModifiers modifiers)
    {
        // Refuses a combination that is not offered for this row (one another row's combination
        // rules out) and a no-op choice, so analytics sees only real changes.
        if (!Offered(row).Contains(modifiers) || All[row].Modifiers == modifiers) { return false; }

        // The registration itself changes later, on the mailbox, when apply runs Reconcile.
        Store(row, modifiers);
        apply();
        return true;
    }

    /// <summary>
    /// Puts one section's combinations and everything on them back to the defaults.
    /// </summary>
    /// <param name="group">the rows of the section</param>
    public void RestoreDefaults(IReadOnlyCollection<WindowShortcutRow> group)
    {
        // Rows this instance does not own are skipped, so a section may list rows handled
        // elsewhere without failing on All.
        foreach (WindowShortcutRow row in group.Where(All.ContainsKey))
        {
            Restore(row);
        }

        // Any row, in any section, whose combination the first pass vacated.
        foreach ((WindowShortcutRow row, ShortcutRow data) in All)
        {
            // A row whose combination is no longer offered, because restoring another row took it,
            // falls back to its own default too.
            if (!Offered(row).Contains(data.Modifiers)) { Restore(row); }
        }

        // One reconcile after all writes, so the system sees only the final combinations.
        apply();
    }

    /// <summary>
    /// Each other row's combination is read straight from settings, so the offer follows writes
    /// made earlier in the same restore.
    /// </summary>
    private IReadOnlyList<ShortcutModifiers> Offered(WindowShortcutRow row) =>
        ShortcutModifierSets.For(row, other => (ShortcutModifiers)settings.Read(WindowFeatures.ModifiersKey(other)));

    private void Restore(WindowShortcutRow row)
    {
        // Only a changed row is written, so restoring an untouched row records nothing in
        // analytics.
        if (All[row].Modifiers != All[row].DefaultModifiers) { Store(row, All[row].DefaultModifiers); }
    }

    private void Store(WindowShortcutRow row, ShortcutModifiers modifiers)
    {
        settings.Write(All[row].ModifiersKey, (int)modifiers);
        analytics.Record(new AnalyticsEvent.WindowShortcutModifiersChanged(row, modifiers));
    }
}
