/*
 * Turns pointer and key input over one frozen screen into either a chosen capture region or edits
 * to an existing crop. Begin enters selection mode: a press sets an anchor, movement past
 * ClickSlop becomes a drag, and release reports an area, window or whole screen to overlay.Owner.
 * Edit enters crop-editing mode: a press near a handle starts a resize, each move reports
 * CropChanged, and release reports CropSettled with the crop from the press. A null screen makes
 * the pointer handlers do nothing, and a non-null session selects editing over selecting.
 */
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using ObdaRix.Application;
using ObdaRix.Domain;
using Windows.System;
using Shape = Microsoft.UI.Xaml.Shapes.Shape;

namespace ObdaRix.Presentation;

/// <summary>
/// The pointer gesture: a click captures what is under it, and dragging captures a rectangle.
/// </summary>
/// <remarks>
/// Used for fullscreen, for window, and for the area mode.
/// </remarks>
internal sealed class OverlaySurface : UserControl
{
    /// <summary>
    /// Measured as the sum of horizontal and vertical travel: moving 1 right and 1 down (2) is
    /// still a click, but 2 right and 1 down (3) starts a drag.
    /// </summary>
    private const double ClickSlop = 3;

    /// <summary>How close a corner or edge must be to be grabbed. Shared with pointer resolution.</summary>
    internal const double HandleReach = 8;
    private readonly OverlayWindow overlay;
    private FrozenScreen? screen;
    /// <summary>
    /// Already converted to surface coordinates and clamped, in the order given to Begin, so
    /// hovering picks the first window containing the pointer.
    /// </summary>
    private IReadOnlyList<(ScreenRect Rect, WindowFrame Window)> windows = [];
    /// <summary>
    /// The press point in selection mode; null while no left press is being tracked.
    /// </summary>
    private ScreenPoint? anchor;
    /// <summary>
    /// The previous drag point, so that holding space moves the selection by each event's delta.
    /// </summary>
    private ScreenPoint last;
    private ScreenRect? selection;
    private ScreenRect? hovered;
    /// <summary>
    /// The grabbed handle and the crop at the press; every resize step starts from Start, and
    /// release reports it as the crop before the gesture.
    /// </summary>
    private (SelectionHandle Handle, ScreenRect Start)? resizing;
    private bool isDragging;
    private bool isSpaceHeld;
    private CaptureSession? session;

    public OverlaySurface(OverlayWindow overlay)
    {
        this.overlay = overlay;

        // Lets the control take focus so KeyDown and KeyUp reach it.
        IsTabStop = true;
        UseSystemFocusVisuals = false;

        SetCursor(InputSystemCursorShape.Cross);

        PointerMoved += OnPointerMoved;
        PointerPressed += OnPointerPressed;
        PointerReleased += OnPointerReleased;
        KeyDown += OnKeyDown;
        // Space is set in OnKeyDown and cleared here, so it only counts while held.
        KeyUp += (_, args) => { if (args.Key == VirtualKey.Space) isSpaceHeld = false; };
    }

    public void SetCursor(InputSystemCursorShape shape) =>
        ProtectedCursor = InputSystemCursor.Create(shape);

    /// <summary>
    /// Starts selection mode and resets every piece of gesture state, including any session left
    /// from an edit.
    /// </summary>
    public void Begin(FrozenScreen frozen, IReadOnlyList<WindowFrame> topLevel)
    {
        screen = frozen;
        session = null;

        // Windows report in virtual-desktop pixels; the surface is this one screen in device pixels.
        DesktopRect bounds = frozen.Screen.Bounds;
        double scale = frozen.Scale;
        // Only windows overlapping this screen are kept. With bounds.X 1920 and scale 1.5, a
        // window at X 2070 that is 300 wide becomes X 100 and 200 wide on the surface.
        windows = [.. topLevel
            .Where(window => window.Frame.OverlapArea(bounds) > 0)
            .Select(window => (SelectionGeometry.Clamp(
                new ScreenRect((window.Frame.X - bounds.X) / scale, (window.Frame.Y - bounds.Y) / scale,
                    window.Frame.Width / scale, window.Frame.Height / scale), frozen.Size), window))];

        anchor = null;
        selection = hovered = null;
        resizing = null;
        isDragging = false;
        isSpaceHeld = false;

        SetCursor(InputSystemCursorShape.Cross);
    }

    /// <summary>
    /// Switches to editing; windows and isSpaceHeld are left as they were.
    /// </summary>
    public void Edit(CaptureSession capture)
    {
        session = capture;
        screen = capture.Screen;

        anchor = null;
        selection = hovered = null;
        resizing = null;
        isDragging = false;

        SetCursor(InputSystemCursorShape.Arrow);
    }

    /// <summary>
    /// Gesture fields are not cleared here; Begin and Edit reset them before the next use.
    /// </summary>
    public void End()
    {
        screen = null;
        session = null;
        windows = [];
    }

    private void OnPointerMoved(object sender, PointerRoutedEventArgs args)
    {
        // Copied once so the whole handler works against the same screen.
        FrozenScreen? screen = this.screen;
        if (screen is null) return;

        ScreenPoint point = Point(args);
        overlay.Owner.PointerIsOver(overlay);

        if (session is { } capture)
        {
            MoveInCapture(capture, point, args.KeyModifiers.HasFlag(VirtualKeyModifiers.Shift));
            return;
        }

        overlay.ShowLoupe(point);

        // No button held means nothing is being chosen yet, just pointed at.
        if (anchor is not { } start)
        {
            // With no match FirstOrDefault yields a default tuple whose Window is null, which is
            // how a miss is told from a hit.
            hovered = windows.FirstOrDefault(window => window.Rect.Contains(point)) is { Window: not null } window ? window.Rect : null;
            overlay.ShowHover(hovered);
            return;
        }

        // A click, not a drag: there is nothing to show and nothing to keep.
        if (!isDragging && Math.Abs(point.X - start.X) + Math.Abs(point.Y - start.Y) < ClickSlop) return;

        // Once set, it stays set until release, so returning within the slop still counts as a
        // drag.
        isDragging = true;
        overlay.ShowHover(null);

        if (isSpaceHeld && selection is { } current)
        {
            // Holding space repositions what was already chosen.
            selection = SelectionGeometry.Move(current, point.X - last.X, point.Y - last.Y, screen.Size);
            // The anchor shifts by the distance the clamped selection really moved, so letting go
            // of space continues dragging from the moved rectangle. If X goes from 100 to 110, the
            // anchor moves 10 to the right.
            anchor = new ScreenPoint(start.X + selection.Value.X - current.X, start.Y + selection.Value.Y - current.Y);
        }
        else
        {
            // Rebuilt from the anchor on every event, with the current Shift state.
            selection = SelectionGeometry.Drag(start, point, args.KeyModifiers.HasFlag(VirtualKeyModifiers.Shift), screen.Size);
        }

        // Updated in both branches so the next space-move delta starts from here.
        last = point;
        overlay.ShowArea(selection);
    }

    private void OnPointerPressed(object sender, PointerRoutedEventArgs args)
    {
        if (screen is null) return;

        PointerPoint press = args.GetCurrentPoint(this);
        // Any press other than left is ignored in both modes.
        if (!press.Properties.IsLeftButtonPressed) return;

        ScreenPoint point = Point(args);

        // Editing an existing selection, not making a new one.
        if (session is { } capture)
        {
            // A press away from every handle leaves resizing null, so the press does nothing.
            resizing = SelectionGeometry.HandleAt(capture.Crop, point, HandleReach) is { } handle
                ? (handle, capture.Crop)
                : null;

            // Only a grab of a handle is captured.
            if (resizing is not null) CapturePointer(args.Pointer);
            return;
        }

        // Keeps move and release events arriving even if the pointer leaves the control mid-drag.
        CapturePointer(args.Pointer);

        anchor = point;
        last = point;
        isDragging = false;
    }

    private void OnPointerReleased(object sender, PointerRoutedEventArgs args)
    {
        // Released on every button-up, including ones for which no capture was taken.
        ReleasePointerCapture(args.Pointer);

        FrozenScreen? screen = this.screen;
        if (screen is null || session is not null)
        {
            // Resizing the selection, not drawing one.
            if (resizing is { } moved)
            {
                // A grab that ends where it started reports nothing.
                if (session is { } current && current.Crop != moved.Start) overlay.Owner.CropSettled(current, moved.Start);

                resizing = null;
            }

            return;
        }

        if (anchor is null) return; // A button went up with nothing captured against it.
        anchor = null;

        // Tried in order: a non-empty drag is an area, a click over a window is that window, any
        // other click is the whole screen, and an empty drag is discarded.
        if (isDragging && selection is { IsEmpty: false } region)
        {
            overlay.Owner.Selected(overlay, region, CaptureMode.Area);
        }
        else if (!isDragging && hovered is { } window)
        {
            overlay.Owner.Selected(overlay, window, CaptureMode.Window);
        }
        else if (!isDragging)
        {
            // A single press-and-release with no travel is a click, which means the whole screen.
            overlay.Owner.Selected(overlay, new ScreenRect(0, 0, screen.Size.Width, screen.Size.Height), CaptureMode.Screen);
        }
        else
        {
            // A flicker too small to be a selection is discarded rather than captured.
            selection = null;
            isDragging = false;
            overlay.ShowArea(null);
        }
    }

    private void MoveInCapture(CaptureSession capture, ScreenPoint point, bool keepsAspect)
    {
        if (resizing is { } moved)
        {
            // Resizing from Start rather than the current crop keeps each step relative to the
            // press; Limit then bounds the result.
            capture.Crop = capture.Limit(SelectionGeometry.Resize(moved.Start, moved.Handle, point, keepsAspect, capture.Screen.Size));
            overlay.Owner.CropChanged(capture);
            return;
        }

        // So that the pointer says what a drag would do before it is pressed.
        SetCursor(SelectionGeometry.HandleAt(capture.Crop, point, HandleReach) switch
        {
            SelectionHandle.TopLeft or SelectionHandle.BottomRight => InputSystemCursorShape.SizeNorthwestSoutheast,
            SelectionHandle.TopRight or SelectionHandle.BottomLeft => InputSystemCursorShape.SizeNortheastSouthwest,
            SelectionHandle.Top or SelectionHandle.Bottom => InputSystemCursorShape.SizeNorthSouth,
            SelectionHandle.Left or SelectionHandle.Right => InputSystemCursorShape.SizeWestEast,
            _ => InputSystemCursorShape.Arrow,
        });
    }

    private void OnKeyDown(object sender, KeyRoutedEventArgs args)
    {
        // Read from the live keyboard state for the current thread rather than from the event
        // arguments.
        VirtualKeyModifiers modifiers = Modifiers();
        // Every key is marked handled up front; only the default branch can clear it.
        args.Handled = true;

        // The toolbar's shortcuts are judged first.
        if (session?.Markup?.HandleKey(args.Key, modifiers) == true) return;

        switch (args.Key)
        {
            case VirtualKey.Escape:
                overlay.Owner.Escape();
                break;

            case VirtualKey.Space:
                isSpaceHeld = true;
                break;

            case VirtualKey.Left or VirtualKey.Right or VirtualKey.Up or VirtualKey.Down:
                Nudge(args.Key, modifiers.HasFlag(VirtualKeyModifiers.Shift));
                break;

            // While editing, Enter falls through to the default branch instead.
            case VirtualKey.Enter when session is null:
                overlay.Owner.SelectScreenUnderPointer();
                break;

            // Only inside a capture editor.
            default:
                args.Handled = session is not null && overlay.Owner.CaptureKey(args.Key, modifiers);
                break;
        }
    }

    private void Nudge(VirtualKey key, bool large)
    {
        // Down is the only other key that reaches here, giving (0, 1).
        var (dx, dy) = key switch
        {
            VirtualKey.Left => (-1, 0),
            VirtualKey.Right => (1, 0),
            VirtualKey.Up => (0, -1),
            _ => (0, 1),
        };

        if (session is { } capture)
        {
            // Each nudge is reported as both a change and a settled crop, so every key press is
            // one finished step.
            ScreenRect before = capture.Crop;
            capture.Crop = capture.Limit(SelectionGeometry.NudgeBy(capture.Crop, dx, dy, large, capture.Screen.Size));
            overlay.Owner.CropChanged(capture);
            overlay.Owner.CropSettled(capture, before);
        }
        else if (selection is { } current && screen is { } frozen)
        {
            // In selection mode the nudge is only shown, not reported to the owner; with no
            // selection nothing happens.
            selection = SelectionGeometry.NudgeBy(current, dx, dy, large, frozen.Size);
            overlay.ShowArea(selection);
        }
    }

    private static VirtualKeyModifiers Modifiers()
    {
        VirtualKeyModifiers modifiers = VirtualKeyModifiers.None;
        foreach ((VirtualKey key, VirtualKeyModifiers modifier) in
            new[] { (VirtualKey.Control, VirtualKeyModifiers.Control),
                    (VirtualKey.Shift, VirtualKeyModifiers.Shift),
                    (VirtualKey.Menu, VirtualKeyModifiers.Menu),
                    (VirtualKey.LeftWindows, VirtualKeyModifiers.Windows) })
        {
            // Only the left Windows key sets the Windows flag.
            if (InputKeyboardSource.GetKeyStateForCurrentThread(key).HasFlag(Windows.UI.Core.CoreVirtualKeyStates.Down)) modifiers |= modifier;
        }

        return modifiers;
    }

    private ScreenPoint Point(PointerRoutedEventArgs args)
    {
        // Taken relative to this control, and used unscaled as a point on the surface.
        Windows.Foundation.Point position = args.GetCurrentPoint(this).Position;
        return new ScreenPoint(position.X, position.Y);
    }
}
