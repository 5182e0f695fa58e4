using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>
/// One switched-on shortcut row and the combination the system last did not refuse.
/// </summary>
/// <param name="row">the row this controls</param>
/// <param name="hotKeys">the system registration</param>
/// <param name="settings">the switch and the combination</param>
/// <param name="log">registrations and releases are written here</param>
/// <remarks>
/// Run on the mailbox.
/// </remarks>
internal sealed partial class ShortcutRow(
    WindowShortcutRow row,
    IWindowHotKeys hotKeys,
    ISettingsStore settings,
    ILog log)
{
    /// <summary>
    /// One shared empty set stands for "nothing taken", so an off or released row reports an empty
    /// set rather than null.
    /// </summary>
    private static readonly IReadOnlySet<ShortcutKey> NoneTaken = new HashSet<ShortcutKey>();

    /// <summary>
    /// Volatile because State can be read off the mailbox while Claim and Release replace the set
    /// on it; the set is swapped whole, never changed in place.
    /// </summary>
    private volatile IReadOnlySet<ShortcutKey> taken = NoneTaken;
    /// <summary>
    /// Null means nothing is registered with the system; otherwise it holds the combination last
    /// passed to Register.
    /// </summary>
    private ShortcutModifiers? registered;

    /// <summary>
    /// The switch of this row.
    /// </summary>
    public SettingKey<bool> IsOnKey { get; } = WindowFeatures.IsOnKey(row);

    /// <summary>
    /// The combination of this row.
    /// </summary>
    public SettingKey<int> ModifiersKey { get; } = WindowFeatures.ModifiersKey(row);

    /// <summary>
    /// The combination in use now, the default until set.
    /// </summary>
    /// <value>possibly <see cref="DefaultModifiers"/></value>
    public ShortcutModifiers Modifiers => (ShortcutModifiers)settings.Read(ModifiersKey);

    /// <summary>
    /// The combination the app registers.
    /// </summary>
    /// <value>the defaults</value>
    public ShortcutModifiers DefaultModifiers => (ShortcutModifiers)ModifiersKey.Default;

    /// <summary>
    /// The row as Menus shows it.
    /// </summary>
    /// <value>the switch, the combination, what that combination takes, and the default</value>
    public ShortcutRowState State =>
        new(
            settings.Read(IsOnKey),
            Modifiers,
            taken,
            DefaultModifiers);

    /// <summary>
    /// Releases this row's combination.
    /// </summary>
    /// <param name="isAllowed">whether this row may be offered</param>
    /// <returns>whether the registration changed</returns>
    public bool Release(bool isAllowed)
    {
        // Keeps the registration when it already matches what is wanted, so Reconcile does not
        // unregister and re-register an unchanged row on every pass.
        if (registered is null || Wanted(isAllowed) == registered) { return false; }

        // Cleared before unregistering, so Claim in the same pass sees the row as free and takes
        // the new combination.
        registered = null;
        hotKeys.Unregister(row);
        taken = NoneTaken;
        log.Write(LogLevel.Info, WindowFeatures.LogCategory, $"{row} shortcuts unregistered");
        return true;
    }

    /// <summary>
    /// Takes this row's combination.
    /// </summary>
    /// <param name="isAllowed">whether this row may be offered</param>
    /// <returns>whether the registration changed</returns>
    public bool Claim(bool isAllowed)
    {
        // Claims only a free row that is wanted; a row already registered was kept by Release
        // because it still matches.
        if (registered is not null || Wanted(isAllowed) is not { } wanted) { return false; }

        // Recorded even when the system refuses some keys, so Release frees it later instead of
        // registering it twice.
        registered = wanted;
        HotKeyReport<ShortcutKey> report = HotKeyReport<ShortcutKey>.Of(hotKeys.Register(
            row, wanted, [.. ShortcutKeys.Of(row)]));
        // The keys the system would not hand over stay visible in State until the next release.
        taken = report.Taken;
        log.Write(LogLevel.Info, WindowFeatures.LogCategory,
            $"{row} shortcuts registered with {wanted}{report.Detail}");
        return true;
    }

    /// <summary>
    /// Wanted only while the row may be offered and its switch is on; otherwise null, which Release
    /// treats as "give it up".
    /// </summary>
    private ShortcutModifiers? Wanted(bool isAllowed) =>
        isAllowed && settings.Read(IsOnKey) ? Modifiers : null;
}
