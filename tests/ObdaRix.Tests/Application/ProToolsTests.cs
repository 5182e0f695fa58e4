using ObdaRix.Application;
using ObdaRix.Domain;
using static ObdaRix.Tests.Application.Fakes;

namespace ObdaRix.Tests.Application;

/// <summary>The Pro tools on this PC: window shortcuts, workspaces and screenshots, with Pro on the account.</summary>
public sealed class ProToolsTests
{
    private static readonly WorkspaceNumber One = WorkspaceNumber.Of(1)!.Value;
    private static readonly SavedApp Notes = new(null, @"C:\Tools\notes.exe", "notes.exe", "Notes");
    private static readonly SavedApp Mail = new(null, @"C:\Tools\mail.exe", "mail.exe", "Mail");
    private static readonly SavedScreen BuiltIn = SavedScreen.OfMonitor(@"\\?\DISPLAY#1", "Built-in");
    private static readonly SavedScreen Dell = SavedScreen.OfMonitor(@"\\?\DISPLAY#2", "Dell");

    /// <summary>
    /// The title is taken from app.Name!, so every SavedApp passed here needs a Name. "here" marks
    /// the window as on the current desktop.
    /// </summary>
    private static OpenWindow Window(nint handle, SavedApp app, DesktopRect frame, bool maximised = false, bool minimised = false,
        bool here = true) => new(handle, app, app.Name!, Guid.Empty, here, minimised, maximised, frame);

    [Fact]
    public void The_move_shortcut_carries_the_window_to_the_next_monitor_and_a_snap_fills_half_of_it()
    {
        var rig = new Rig().Start().Pro();

        rig.WindowKeys.Press(WindowShortcutRow.Move, ShortcutKey.RightArrow);
        var moved = rig.Desk.Window!.Frame;
        rig.Windows.Snap(SnapPosition.LeftHalf, null);

        // After the move the window keeps its 1200×900 size inside the right monitor's work area.
        // The left-half snap then gives (1920, 0, 1280, 1400), half of a 2560-wide work area
        // starting at x 1920.
        Assert.True(moved.X >= Desk.Right.WorkArea.X && moved.Right <= Desk.Right.WorkArea.Right);
        Assert.Equal((1200, 900), (moved.Width, moved.Height));
        Assert.Equal(new DesktopRect(1920, 0, 1280, 1400), rig.Desk.Window.Frame);
    }

    [Fact]
    public void A_row_registers_its_chosen_modifiers_goes_when_switched_off_and_restores_its_default()
    {
        var rig = new Rig().Start().Pro();
        var chosen = ShortcutModifiers.Alt | ShortcutModifiers.Shift | ShortcutModifiers.Win;

        // SetModifiers returns true when the combination is taken and registered at once.
        Assert.True(rig.Windows.SetModifiers(WindowShortcutRow.Snap, chosen));
        Assert.Equal(chosen, rig.WindowKeys.Registered[WindowShortcutRow.Snap]);
        rig.Windows.SetOn(WindowShortcutRow.Move, false);
        Assert.DoesNotContain(WindowShortcutRow.Move, rig.WindowKeys.Registered.Keys);

        // Restoring a row resets both the registered keys and the stored setting.
        rig.Windows.RestoreDefaults([WindowShortcutRow.Snap]);

        Assert.Equal(ShortcutModifierSets.SnapDefault, rig.WindowKeys.Registered[WindowShortcutRow.Snap]);
        Assert.Equal(ShortcutModifierSets.SnapDefault, (ShortcutModifiers)rig.Settings.Read(WindowFeatures.SnapWindowModifiers));
    }

    [Fact]
    public void Saving_the_windows_keeps_the_visible_ones_as_shares_of_their_screens()
    {
        var rig = new Rig().Start().Pro();
        // Of these four, only windows 1 and 2 are saved: the minimised one and the one on another
        // desktop are dropped. 960×1040 at the origin of the built-in screen becomes the share (0,
        // 0, 0.5, 1), and a maximised window covers the whole unit rect.
        rig.WorkspaceDesk.Open.AddRange([Window(1, Notes, new(0, 0, 960, 1040)), Window(2, Mail, new(1920, 0, 2560, 1400), maximised: true),
            Window(3, Mail, new(0, 0, 500, 500), minimised: true), Window(4, Notes, new(0, 0, 500, 500), here: false)]);

        var captured = rig.Workspaces.CaptureAsync(WorkspaceSource.Menu).Result;
        Assert.True(rig.Workspaces.Save(One, "Writing", captured));

        var saved = Assert.Single(rig.Workspaces.State.Workspaces);
        Assert.Equal("Writing", saved.Name);
        Assert.Equal([(Notes, BuiltIn, new UnitRect(0, 0, 0.5, 1), SavedWindowState.Normal), (Mail, Dell, new UnitRect(0, 0, 1, 1), SavedWindowState.Maximised)],
            saved.Windows.Select(window => (window.App, window.Screen, window.Frame, window.State)));
    }

    [Fact]
    public void Opening_a_workspace_places_the_open_windows_and_starts_the_missing_apps()
    {
        var rig = new Rig().Start().Pro();
        rig.Workspaces.Save(One, "Writing", [new SavedWindow(Notes, "Notes", BuiltIn, new UnitRect(0.5, 0, 0.5, 1), SavedWindowState.Normal),
            new SavedWindow(Mail, "Mail", Dell, new UnitRect(0, 0, 1, 1), SavedWindowState.Maximised)]);
        rig.WorkspaceDesk.Open.Add(Window(1, Notes, new(0, 0, 400, 300)));

        var opening = rig.Workspaces.OpenAsync(One, WorkspaceSource.Menu);
        // Opening completes only once the clock moves on; two seconds is enough here.
        rig.Clock.Advance(TimeSpan.FromSeconds(2));

        Assert.True(opening.IsCompleted);
        Assert.Equal([Mail], rig.WorkspaceDesk.Launched);
        // The right-half share (0.5, 0, 0.5, 1) of a 1920×1040 work area becomes (960, 0, 960,
        // 1040), unmaximised.
        Assert.Equal((new DesktopRect(960, 0, 960, 1040), false), rig.WorkspaceDesk.Placed[1]);
        // Open[1] is the Mail window the launch added, placed maximised over Dell's work area.
        Assert.Equal((Desk.Right.WorkArea, true), rig.WorkspaceDesk.Placed[rig.WorkspaceDesk.Open[1].Handle]);
    }

    [Fact]
    public void A_screen_capture_names_the_display_it_froze_and_saving_falls_back_to_the_default_folder()
    {
        var rig = new Rig().Start().Pro().Stream();
        // A second monitor to the left of the origin; the captured screen at index 1 is still
        // reported as the streamed display, named "Studio".
        rig.Stills.Monitors.Add(new ScreenEntry(2, "Generic PnP Monitor", new DesktopRect(-2560, 0, 2560, 1600)));
        CaptureRequest? asked = null;
        rig.Screenshots.Requested += request => asked = request;

        rig.Screenshots.Capture(CaptureAction.CaptureScreen);
        // The save below lands in the default folder, and its last field, true, reports that
        // fallback.
        rig.Screenshots.SetSaveFolder(@"D:\Gone");
        var saved = rig.Screenshots.SaveAsync(asked!.Desktop.Screens[1].Picture, 1, "Screenshot").Result;

        Assert.Equal(("Studio", true), (asked.Desktop.Screens[1].Screen.Name, asked.Desktop.Screens[1].Screen.IsDisplay));
        Assert.Equal(new SavedPicture(@"C:\Pictures\Screenshots\Screenshot.png", @"C:\Pictures\Screenshots", true), saved);
    }

    [Fact]
    public void Copying_text_reads_it_off_the_capture()
    {
        var rig = new Rig().Start().Pro();

        Assert.Equal("Quarterly figures", rig.Screenshots.RecognizeAsync(new StillPicture(10, 10, [])).Result);
        Assert.Contains(new AnalyticsEvent.TextRecognized(true), rig.Analytics.Events);
    }

    [Fact]
    public void A_pinned_capture_stays_out_of_later_captures()
    {
        var rig = new Rig().Start().Pro();

        // Both calls feed the same kept-out list, in call order.
        rig.Screenshots.KeepOutOfStills(42);
        rig.Screenshots.ExcludeFromCaptures(43, true);

        Assert.Equal([42, 43], rig.Stills.KeptOut);
    }

    [Fact]
    public void A_chosen_capture_shortcut_is_registered_while_screenshots_are_on()
    {
        var rig = new Rig().Start().Pro();
        var screen = new CaptureShortcut(ShortcutModifiers.Control | ShortcutModifiers.Shift, "5");

        // Null means accepted; otherwise the refusal is returned and nothing is registered.
        Assert.Null(rig.Screenshots.SetShortcut(CaptureAction.CaptureScreen, screen));
        Assert.Equal(screen, rig.Stills.Registered![CaptureAction.CaptureScreen]);
        rig.Screenshots.SetAfterCapture(AfterCapture.SaveAndClose);
        // Switching screenshots off unregisters every shortcut but keeps the after-capture choice
        // and the stored shortcut.
        rig.Screenshots.SetOn(false);

        Assert.Null(rig.Stills.Registered);
        Assert.Equal(AfterCapture.SaveAndClose, rig.Screenshots.AfterCapture);
        Assert.Equal(screen.Stored, rig.Settings.Read(ScreenshotSettings.Shortcut(CaptureAction.CaptureScreen)));
    }

    /// <summary>
    /// A plain letter needs a modifier, while PrintScreen alone is accepted. Control+Option+Command
    /// with S or P is already held by another capture shortcut. Shortcuts parse as "modifiers:key".
    /// </summary>
    [Theory]
    [InlineData("", "A", CaptureShortcutRefusal.NoModifierKeys)]
    [InlineData("", "PrintScreen", null)]
    [InlineData("control_option_command", "S", CaptureShortcutRefusal.SameAsOther)]
    [InlineData("control_option_command", "P", CaptureShortcutRefusal.SameAsOther)]
    public void A_capture_shortcut_needs_a_modifier_and_a_combination_no_other_shortcut_holds(string modifiers, string key, CaptureShortcutRefusal? refusal)
    {
        var rig = new Rig().Start().Pro();
        var shortcut = CaptureShortcut.Parse(modifiers + ":" + key)!.Value;

        Assert.Equal(refusal, rig.Screenshots.SetShortcut(CaptureAction.CaptureText, shortcut));
        Assert.Equal(refusal is null, rig.Stills.Registered!.TryGetValue(CaptureAction.CaptureText, out var registered) && registered == shortcut);
    }
}
