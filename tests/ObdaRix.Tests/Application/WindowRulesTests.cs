using ObdaRix.Application;
using ObdaRix.Domain;
using static ObdaRix.Tests.Application.Fakes;

namespace ObdaRix.Tests.Application;

/// <summary>The rules window shortcuts rest on: which combinations a row may take, what Pro gates, and where a snap puts a window.</summary>
public sealed class WindowRulesTests
{
    /// <summary>
    /// Modifier sets a row is not offered by default, used as the other side of a swap or a refused
    /// choice.
    /// </summary>
    private const ShortcutModifiers ControlAltWin = ShortcutModifiers.Control | ShortcutModifiers.Alt | ShortcutModifiers.Win;
    private const ShortcutModifiers AltShiftWin = ShortcutModifiers.Alt | ShortcutModifiers.Shift | ShortcutModifiers.Win;

    /// <summary>
    /// A refused combination returns false and leaves the row registered on its default.
    /// </summary>
    [Theory]
    [InlineData(WindowShortcutRow.Snap, ControlAltWin, false)]
    [InlineData(WindowShortcutRow.Snap, ShortcutModifierSets.SnapDefault, false)]
    [InlineData(WindowShortcutRow.Snap, ShortcutModifiers.Control, false)]
    [InlineData(WindowShortcutRow.PictureInPicture, AltShiftWin, true)]
    public void A_row_takes_only_an_offered_combination_no_row_sharing_its_keys_holds(WindowShortcutRow row, ShortcutModifiers modifiers, bool takes)
    {
        var rig = new Rig().Start().Pro();

        Assert.Equal(takes, rig.Windows.SetModifiers(row, modifiers));
        // The registered keys are checked as well as the return value, so a row that reports a
        // refusal but registers anyway still fails.
        Assert.Equal(takes ? modifiers : (ShortcutModifiers)WindowFeatures.ModifiersKey(row).Default, rig.WindowKeys.Registered[row]);
    }

    [Fact]
    public void Restoring_one_row_moves_a_row_off_the_combination_it_takes_back()
    {
        var rig = new Rig().Start().Pro();
        // Snap moves off its default first, which frees that combination for Move.
        rig.Windows.SetModifiers(WindowShortcutRow.Snap, AltShiftWin);
        rig.Windows.SetModifiers(WindowShortcutRow.Move, ShortcutModifierSets.SnapDefault);

        // Snap takes its default back from Move, so Move has to land on its own default rather
        // than keep a shared combination.
        rig.Windows.RestoreDefaults([WindowShortcutRow.Snap]);

        Assert.Equal(ShortcutModifierSets.SnapDefault, rig.WindowKeys.Registered[WindowShortcutRow.Snap]);
        Assert.Equal(ShortcutModifierSets.MoveDefault, rig.WindowKeys.Registered[WindowShortcutRow.Move]);
    }

    [Fact]
    public void Keys_another_app_holds_show_as_taken_on_the_row()
    {
        var rig = new Rig();
        // Held before Start, so the keys are already taken when the rows are first registered.
        rig.WindowKeys.HeldElsewhere.Add(ShortcutKey.P);
        rig.Start().Pro();

        Assert.Equal([ShortcutKey.P], rig.Windows.State(WindowShortcutRow.PictureInPicture).Taken);
        Assert.Empty(rig.Windows.State(WindowShortcutRow.Move).Taken);
    }

    [Fact]
    public void Without_Pro_a_shortcut_asks_for_Pro_instead_of_moving_the_window()
    {
        // No Pro here, so the shortcut is still registered but pressing it only raises the locked
        // event.
        var rig = new Rig().Start();
        var asked = 0;
        rig.Board.LockedProShortcutPressed += () => asked++;

        rig.WindowKeys.Press(WindowShortcutRow.Move, ShortcutKey.RightArrow);

        Assert.Empty(rig.Desk.Frames);
        Assert.Equal(1, asked);
    }

    [Theory]
    [InlineData(SnapPosition.LeftHalf, 1920, 0, 1280, 1400)]
    [InlineData(SnapPosition.RightHalf, 3200, 0, 1280, 1400)]
    [InlineData(SnapPosition.TopLeft, 1920, 0, 1280, 700)]
    [InlineData(SnapPosition.BottomRight, 3200, 700, 1280, 700)]
    [InlineData(SnapPosition.Fill, 1920, 0, 2560, 1400)]
    public void A_snap_fills_its_share_of_the_work_area(SnapPosition position, int x, int y, int width, int height)
    {
        var rig = new Rig().Start().Pro();
        // The frame sits on the right-hand screen, so each snap is measured against that screen's
        // work area: 1920 to 4480 wide and 0 to 1400 high.
        rig.Desk.Window = rig.Desk.Window! with { Frame = new(2000, 100, 800, 600) };

        rig.Windows.Snap(position, null);

        Assert.Equal(new DesktopRect(x, y, width, height), rig.Desk.Window.Frame);
    }

    [Fact]
    public void Snapping_back_returns_the_window_to_where_it_was_and_a_fixed_size_window_is_centred()
    {
        var rig = new Rig().Start().Pro();
        rig.Desk.Window = rig.Desk.Window! with { Frame = new(2000, 100, 800, 600) };
        rig.Windows.Snap(SnapPosition.LeftHalf, null);

        rig.Windows.Snap(SnapPosition.Back, null);
        Assert.Equal(new DesktopRect(2000, 100, 800, 600), rig.Desk.Window.Frame);

        rig.Desk.Window = rig.Desk.Window with { IsFixedSize = true };
        rig.Windows.Snap(SnapPosition.RightHalf, null);
        // A fixed-size window keeps 800 by 600 and is centred in the right half: x = 3200 + (1280
        // - 800) / 2 = 3440, y = (1400 - 600) / 2 = 400.
        Assert.Equal(new DesktopRect(3440, 400, 800, 600), rig.Desk.Window.Frame);
    }

    [Fact]
    public void A_full_screen_window_is_not_snapped()
    {
        var rig = new Rig().Start().Pro();
        // The frame equals the screen's bounds and the window is borderless, which counts as full
        // screen; the refusal is still recorded as CannotMove.
        rig.Desk.Window = new ForegroundWindow(7, Desk.Right.Bounds, false, IsBorderless: true);

        rig.Windows.Snap(SnapPosition.LeftHalf, null);

        Assert.Empty(rig.Desk.Frames);
        Assert.Contains(new AnalyticsEvent.WindowSnapped(SnapPosition.LeftHalf, WindowSnapOutcome.CannotMove), rig.Analytics.Events);
    }
}
