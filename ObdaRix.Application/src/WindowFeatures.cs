using System.Globalization;
using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>
/// Key-driven window movement and snapping, plus the shortcut and Computer Pro state they read.
/// </summary>
/// <remarks>
/// Everything that takes a hot key runs on this type's mailbox, in receipt order.
/// </remarks>
public sealed class WindowFeatures : IAsyncDisposable
{
    /// <summary>
    /// Category under which every shortcut registration and key use is logged.
    /// </summary>
    internal const string LogCategory = "windows";

    /// <summary>
    /// Whether shortcuts move the window.
    /// </summary>
    public static readonly SettingKey<bool> MovesWindowsWithKeys =
        new("shortcuts.movesWindowsWithKeys", true);

    /// <summary>
    /// The modifier keys held while the window moves.
    /// </summary>
    public static readonly SettingKey<int> MoveWindowModifiers =
        new("shortcuts.moveWindowModifiers", 11);

    /// <summary>
    /// Whether shortcuts snap the window.
    /// </summary>
    public static readonly SettingKey<bool> SnapsWindowsWithKeys =
        new("shortcuts.snapsWindowsWithKeys", true);

    /// <summary>
    /// The modifier keys held while snapping.
    /// </summary>
    public static readonly SettingKey<int> SnapWindowModifiers =
        new("shortcuts.snapWindowModifiers", 13);

    /// <summary>
    /// Whether shortcuts show and hide the window.
    /// </summary>
    public static readonly SettingKey<bool> ShowsPictureInPictureWithKeys =
        new("shortcuts.showsPictureInPictureWithKeys", true);

    /// <summary>
    /// The modifier keys held while showing and hiding the window.
    /// </summary>
    public static readonly SettingKey<int> PictureInPictureModifiers =
        new("shortcuts.pictureInPictureModifiers", 11);

    /// <summary>
    /// Whether shortcuts switch desktop control on and off.
    /// </summary>
    public static readonly SettingKey<bool> ControlsDisplayWithKeys =
        new("shortcuts.controlsDisplayWithKeys", true);

    /// <summary>
    /// The modifier keys held while switching desktop control.
    /// </summary>
    public static readonly SettingKey<int> ControlDisplayModifiers =
        new("shortcuts.controlDisplayModifiers", 11);

    /// <summary>
    /// Whether shortcuts open the workspaces.
    /// </summary>
    public static readonly SettingKey<bool> OpensWorkspacesWithKeys =
        new("shortcuts.workspaces.isOn", true);

    /// <summary>
    /// The modifier keys held while opening the workspaces.
    /// </summary>
    public static readonly SettingKey<int> WorkspaceModifiers =
        new("shortcuts.workspaces.modifiers", 11);

    /// <summary>
    /// Maps each key to the direction whose key it is; ToDictionary throws at type load if two
    /// directions share a key.
    /// </summary>
    private static readonly Dictionary<ShortcutKey, MoveDirection> Directions =
        Enum.GetValues<MoveDirection>().ToDictionary(ShortcutKeys.Of);

    /// <summary>
    /// Same for snap positions; a key outside the table is ignored by OnSnapPressed.
    /// </summary>
    private static readonly Dictionary<ShortcutKey, SnapPosition> Positions =
        Enum.GetValues<SnapPosition>().ToDictionary(ShortcutKeys.Of);

    private readonly WindowControlPorts ports;
    private readonly ComputerDesktop desktop;
    private readonly SerialMailbox mailbox;
    private readonly ProFeaturesGate pro;
    private readonly ShortcutRows rows;
    private readonly WindowShortcuts shortcuts;
    private readonly WindowSnaps snaps;

    private bool isStarted;
    /// <summary>
    /// 1 while a move or snap is queued or running, 0 otherwise; an int so Interlocked can swap it.
    /// </summary>
    private int isActing;

    /// <summary>
    /// The switch of a shortcut row.
    /// </summary>
    /// <param name="row">the row</param>
    /// <returns>its setting</returns>
    public static SettingKey<bool> IsOnKey(WindowShortcutRow row) => row switch
    {
        WindowShortcutRow.Move => MovesWindowsWithKeys,
        WindowShortcutRow.Snap => SnapsWindowsWithKeys,
        WindowShortcutRow.PictureInPicture => ShowsPictureInPictureWithKeys,
        WindowShortcutRow.ControlDisplay => ControlsDisplayWithKeys,
        _ => OpensWorkspacesWithKeys,
    };

    /// <summary>
    /// The combination of a shortcut row.
    /// </summary>
    /// <param name="row">the row</param>
    /// <returns>its setting</returns>
    public static SettingKey<int> ModifiersKey(WindowShortcutRow row) => row switch
    {
        WindowShortcutRow.Move => MoveWindowModifiers,
        WindowShortcutRow.Snap => SnapWindowModifiers,
        WindowShortcutRow.PictureInPicture => PictureInPictureModifiers,
        WindowShortcutRow.ControlDisplay => ControlDisplayModifiers,
        _ => WorkspaceModifiers,
    };

    /// <summary>
    /// Creates the features.
    /// </summary>
    /// <param name="ports">the services</param>
    /// <param name="board">Computer Pro's state</param>
    /// <param name="desktop">desktop control</param>
    public WindowFeatures(WindowControlPorts ports, ComputerStatusBoard board, ComputerDesktop desktop)
    {
        this.ports = ports;
        this.desktop = desktop;

        mailbox = new SerialMailbox(ports.Log, ports.Clock);
        // The gate calls Reconcile when Computer Pro's state changes, so rows are taken or
        // released as the tier allows.
        pro = new ProFeaturesGate(board, mailbox, Reconcile);
        rows = new ShortcutRows(
            Enum.GetValues<WindowShortcutRow>().Where(row => row != WindowShortcutRow.Workspaces),
            ports.Keys,
            ports.Settings,
            ports.Analytics,
            ports.Log,
            () => mailbox.Post(Reconcile));
        shortcuts = new WindowShortcuts(ports.Windows, ports.Monitors);
        snaps = new WindowSnaps(ports.Windows, ports.Monitors);
    }

    /// <summary>
    /// The settable state of one shortcut row changed.
    /// </summary>
    public event Action? Changed;

    /// <summary>
    /// A shortcut row as Menus shows it.
    /// </summary>
    /// <param name="row">the row</param>
    /// <returns>the switch, plus the combination and what it takes</returns>
    public ShortcutRowState State(WindowShortcutRow row) => rows.All[row].State;

    /// <summary>
    /// Routes the hot keys and reconciles shortcuts with Computer Pro.
    /// </summary>
    public void Start()
    {
        ports.Keys.Pressed += OnPressed;
        // Following starts before the posted read, so a change in between still reaches Reconcile.
        pro.Follow();

        mailbox.Post(() =>
        {
            // Set on the mailbox, so Reconcile only ever sees isStarted change between passes.
            isStarted = true;
            pro.Read();
            Reconcile();
        });
    }

    /// <summary>
    /// Stops the hot keys and waits until everything already queued has finished.
    /// </summary>
    /// <remarks>
    /// Nothing from the hot keys runs after the returned task completes, so a teardown in the
    /// caller is safe.
    /// </remarks>
    /// <returns>a task that completes once the mailbox is empty</returns>
    public ValueTask DisposeAsync()
    {
        pro.Dispose();
        ports.Keys.Pressed -= OnPressed;
        // Run waits for this last pass; with isStarted false every row is released and the system
        // keeps no combination.
        return new ValueTask(mailbox.Run(() =>
        {
            isStarted = false;
            Reconcile();
        }));
    }

    /// <summary>
    /// Switches one shortcut row.
    /// </summary>
    /// <param name="row">the row</param>
    /// <param name="isOn">the new state</param>
    public void SetOn(WindowShortcutRow row, bool isOn) => rows.SetOn(row, isOn);

    /// <summary>
    /// Chooses one row's combination. Called on the main thread.
    /// </summary>
    /// <param name="row">the row</param>
    /// <param name="modifiers">the modifier keys, together with one key from the row</param>
    /// <returns>whether the choice stuck</returns>
    public bool SetModifiers(WindowShortcutRow row, ShortcutModifiers modifiers) => rows.SetModifiers(row, modifiers);

    /// <summary>
    /// Puts one section's combinations and everything on them back to the defaults.
    /// </summary>
    /// <param name="group">the rows of the section</param>
    public void RestoreDefaults(IReadOnlyCollection<WindowShortcutRow> group) => rows.RestoreDefaults(group);

    /// <summary>
    /// The window the system menu band applies to.
    /// </summary>
    /// <returns>that window's handle, or <c>0</c> when there is none</returns>
    public nint MenuTarget() => ports.Windows.MenuTarget();

    /// <summary>
    /// The settings were put back to their defaults.
    /// </summary>
    public void SettingsWereReset() => mailbox.Post(Reconcile);

    // MARK: Reconciliation – always on the mailbox.

    private void Reconcile()
    {
        bool changed = false;

        foreach ((WindowShortcutRow row, ShortcutRow data) in rows.All)
        {
            // All releases run before any claim, so a combination one row gives up is free when
            // another row claims it.
            if (data.Release(isStarted))
            {
                changed = true;

                if (row == WindowShortcutRow.ControlDisplay)
                {
                    // Changing or dropping the control combination ends control in progress, since
                    // the key that would end it no longer matches.
                    desktop.EndControl(DesktopControlEndReason.StoppedByUser);
                }
            }
        }

        // Losing Pro ends control even when no registration changed.
        if (isStarted && !pro.IsAllowed) { desktop.EndControl(DesktopControlEndReason.NotAllowed); }

        foreach (ShortcutRow data in rows.All.Values) { changed |= data.Claim(isStarted); }

        // Raised only when a registration changed, not for every reconcile pass.
        if (changed) { Changed?.Invoke(); }
    }

    // MARK: Reacting to keys – hot-key thread, hopping onto the mailbox.

    private void OnPressed(WindowShortcutRow row, ShortcutKey key)
    {
        switch (row)
        {
            case WindowShortcutRow.Move: OnMovePressed(key); break;
            case WindowShortcutRow.Snap: OnSnapPressed(key); break;
            case WindowShortcutRow.PictureInPicture: TogglePictureInPicture(null); break;
            // Every other row reaching this handler is ControlDisplay, the only one left among the
            // owned rows.
            default: ToggleControl(null); break;
        }
    }

    private void OnMovePressed(ShortcutKey key)
    {
        if (Directions.TryGetValue(key, out MoveDirection direction)) { Move(direction, null); }
    }

    private void OnSnapPressed(ShortcutKey key)
    {
        if (Positions.TryGetValue(key, out SnapPosition position)) { Snap(position, null); }
    }

    /// <summary>
    /// Moves the window one step. Used by the remote control.
    /// </summary>
    /// <param name="direction">the direction</param>
    /// <param name="named">the window to move, or <c>null</c>; remote control names one from its request</param>
    public void Move(MoveDirection direction, nint? named)
    {
        ShortcutRow row = rows.All[WindowShortcutRow.Move];
        // Only a remote request names a window, so only it counts as a menu use.
        ProMenuItem? menuItem = named is null ? null : ProMenuItem.MoveWindow;
        Act(row, menuItem, $"move {direction}", () =>
        {
            (WindowShortcutOutcome outcome, string explanation) = shortcuts.Move(direction, named);

            // "Moved" here means a window was found; it decides whether the sound plays.
            return (outcome != WindowShortcutOutcome.CannotMove,
                new AnalyticsEvent.WindowMovedByShortcut(direction, outcome),
                explanation);
        });
    }

    /// <summary>
    /// Snaps the window. Used by the remote control.
    /// </summary>
    /// <param name="position">the position</param>
    /// <param name="named">the window to snap, or <c>null</c>; remote control names one from its request</param>
    public void Snap(SnapPosition position, nint? named)
    {
        ShortcutRow row = rows.All[WindowShortcutRow.Snap];
        ProMenuItem? menuItem = named is null ? null : ProMenuItem.SnapWindow;
        Act(row, menuItem, $"snap {position}", () =>
        {
            (WindowSnapOutcome outcome, string explanation) = snaps.Snap(position, named);

            return (outcome != WindowSnapOutcome.CannotMove,
                new AnalyticsEvent.WindowSnapped(position, outcome),
                explanation);
        });
    }

    /// <summary>
    /// Shows or hides picture in picture. Used by the remote control.
    /// </summary>
    /// <param name="named">the installation the request named, or <c>null</c> for the shortcut</param>
    /// <param name="fromProPage">the Pro page is the one sending this, and records the use itself</param>
    public void TogglePictureInPicture(InstallationId? named, bool fromProPage = false) => mailbox.Post(() =>
    {
        if (IsLocked("picture in picture")) { return; }

        // A key press queued before a release can arrive afterwards, so registration is checked
        // again on the mailbox.
        if (!rows.All[WindowShortcutRow.PictureInPicture].IsRegistered)
        {
            NotRegistered("picture in picture");
            return;
        }

        desktop.TogglePictureInPicture(named);
        RecordMenuUse(named, fromProPage, ProMenuItem.PictureInPicture);
    });

    /// <summary>
    /// Switches desktop control on or off. Used by the remote control.
    /// </summary>
    /// <param name="named">the installation the request named, or <c>null</c> for the shortcut</param>
    /// <param name="fromProPage">the Pro page is the one sending this, and records the use itself</param>
    public void ToggleControl(InstallationId? named, bool fromProPage = false) => mailbox.Post(() =>
    {
        if (IsLocked("control")) { return; }

        ShortcutRow row = rows.All[WindowShortcutRow.ControlDisplay];
        if (!row.IsRegistered)
        {
            NotRegistered("control");
            return;
        }

        // Passes the current combination so the desktop can tell the keys this row holds.
        desktop.ToggleControl(row.Modifiers, named);
        RecordMenuUse(named, fromProPage, ProMenuItem.DesktopControl);
    });

    /// <summary>
    /// Records a remote-control menu use once.
    /// </summary>
    private void RecordMenuUse(InstallationId? named, bool fromProPage, ProMenuItem item)
    {
        // A shortcut does not record this: the hot key itself is the use.
        if (named is not null && !fromProPage)
        {
            ports.Analytics.Record(new AnalyticsEvent.ProMenuUsed(item, ProMenuSource.Menu));
        }
    }

    // MARK: Common

    private void Act(
        ShortcutRow row, ProMenuItem? menuItem, string what, Func<(bool Moved, AnalyticsEvent Usage, string Explanation)> action)
    {
        // Marks menu requests in the log so they can be told apart from key presses.
        string source = menuItem is null ? what : "menu " + what;

        // A second request while the main thread is already moving is ignored rather than
        // queued: once this one moves the window, the next position in the same direction is
        // usually one further than intended, and a repeated key would overshoot on its own.
        if (Interlocked.Exchange(ref isActing, 1) == 1)
        {
            ports.Log.Write(LogLevel.Info, LogCategory, source + ": ignored while a move or snap runs");
            return;
        }

        mailbox.Post(() =>
        {
            try
            {
                // Checked on the mailbox, since Reconcile may have released the row after the
                // press was queued.
                if (!row.IsRegistered)
                {
                    NotRegistered(what);
                    return;
                }

                // Pro is checked here too, as for picture in picture.
                if (IsLocked(what)) { return; }

                MonotonicInstant started = ports.Clock.Now;
                (bool moved, AnalyticsEvent usage, string explanation) = action();

                // The sound plays only when a window was found, even if it did not end up moving.
                if (moved) { ports.Sound.Play(); }

                ports.Analytics.Record(usage);
                if (menuItem is { } item) { ports.Analytics.Record(new AnalyticsEvent.ProMenuUsed(item, ProMenuSource.Menu)); }

                string elapsed = (ports.Clock.Now - started).TotalSeconds.ToString("0.000", CultureInfo.InvariantCulture);
                ports.Log.Write(LogLevel.Info, LogCategory, $"{source} in {elapsed} s: {explanation}");
            }
            finally
            {
                // Cleared in finally so a throwing action or an early return never blocks later
                // moves.
                Volatile.Write(ref isActing, 0);
            }
        });
    }

    private void NotRegistered(string what)
    {
        ports.Log.Write(
            LogLevel.Info, LogCategory, what + ": ignored, the shortcut is not registered");
    }

    private bool IsLocked(string what)
    {
        // While Pro is allowed nothing is logged and no page is opened.
        if (pro.IsAllowed) { return false; }

        ports.Log.Write(
            LogLevel.Info, LogCategory, what + ": Pro is locked, Settings › Pro opens");

        // Pressing a shortcut Pro has taken away will not by itself make those settings
        // reachable, so point the window at them where there is one.
        pro.PressedWhileLocked();
        return true;
    }
}
