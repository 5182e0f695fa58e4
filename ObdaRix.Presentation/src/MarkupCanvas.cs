/*
 * A WinUI control that shows a still picture with editable highlight marks, drawn by a Win2D
 * CanvasControl, with a XAML Canvas overlay above it for the text box used to edit text marks. A
 * pointer press decides what a gesture does: resize the selected mark by a handle, move a picked
 * mark, open a text editor, start a picture drag, or create a new mark. While a gesture runs,
 * moves rewrite the mark in the immutable mark array without touching history, and the release
 * records the state from before the press once. Positions are kept in picture points: pointer
 * positions get the crop origin added, and drawing subtracts it. An open text editor is committed
 * before tool changes, undo or redo, flattening and most key handling.
 */
using System.Collections.Immutable;
using System.Drawing;
using System.Numerics;
using System.Runtime.InteropServices;
using Microsoft.Graphics.Canvas.UI.Xaml;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Text;
using Windows.Foundation;
using Windows.Graphics.Imaging;
using Windows.System;
using Windows.UI;
using Color = Windows.UI.Color;
using Colors = Microsoft.UI.Colors;

namespace ObdaRix.Presentation;

/// <summary>A still with its highlight marks.
///
/// One surface holds them both: the picture draws first and the marks draw above it.</summary>
public sealed class MarkupCanvas : UserControl
{
    private readonly MarkPicture picture;
    private readonly CanvasControl surface;
    private readonly Canvas textLayer = new();
    private readonly MarkupHistory history = new();
    /// <summary>
    /// Kinds that have already raised FirstUse; HashSet.Add returns false for a repeat, so the
    /// event fires once per kind on this canvas.
    /// </summary>
    private readonly HashSet<MarkupTool> used = [];
    private readonly ToolCursors cursors;
    private readonly Color accent;
    /// <summary>
    /// Replaced whole on every edit, so a snapshot taken earlier keeps the marks it was given.
    /// </summary>
    private ImmutableArray<Mark> marks = ImmutableArray<Mark>.Empty;
    private Rect crop;
    private int nextId = 1;
    /// <summary>
    /// The selection is held by id because edits replace marks with new records; Selected looks the
    /// id up in the current array.
    /// </summary>
    private int? selectedId;
    /// <summary>
    /// Distance in picture points a bare press must travel before it becomes a picture drag.
    /// </summary>
    private const float PictureDragDistance = 4;
    private Drag? drag;
    /// <summary>
    /// Where a Select-tool press landed on empty picture; cleared on release or once it turns into
    /// a picture drag.
    /// </summary>
    private Vector2? barePress;
    /// <summary>
    /// Set together with editing by BeginText and both cleared by CommitText.
    /// </summary>
    private TextBox? editor;
    private Mark? editing;

    public event Action<MarkupTool>? FirstUse;
    public event Action<MarkupStyle, MarkupTool>? StyleChanged;
    public event Action<MarkupRecordRequest>? RecordRequested;
    public event Action<Microsoft.UI.Input.PointerPoint>? PictureDragRequested;
    public event Action<Rect>? CropChanged;

    /// <summary>
    /// Raised by Refresh, after selection, history or tool state may have changed.
    /// </summary>
    internal event Action? StateChanged;

    internal MarkupCanvas(MarkupText text, StillPicture picture, double scale,
        Rect crop, MarkupStyle style, MarkupTool shapeTool, ToolCursors cursors)
    {
        this.picture = new(picture, scale);
        this.cursors = cursors;
        this.crop = crop;
        MarkStyle = style;
        // Any tool that is not a shape falls back to Rectangle as the remembered shape.
        ShapeTool = MarkupTools.IsShape(shapeTool) ? shapeTool : MarkupTool.Rectangle;
        accent = (Color)Microsoft.UI.Xaml.Application.Current.Resources["SystemAccentColor"];

        // Sized measures text on the shared device too.
        surface = new CanvasControl { UseSharedDevice = true, ClearColor = Colors.Transparent };
        // Children added later sit above, so the text layer covers the drawing surface.
        var stack = new Grid();
        stack.Children.Add(surface);
        stack.Children.Add(textLayer);
        Content = stack;

        surface.Draw += (_, args) => Draw(args.DrawingSession);
        surface.PointerPressed += OnPointerPressed;
        surface.PointerMoved += OnPointerMoved;
        // Both release and capture loss end a gesture, so a drag cannot be left open.
        surface.PointerReleased += (_, args) => EndDrag(args.Pointer);
        surface.PointerCaptureLost += (_, args) => EndDrag(args.Pointer);
        Loaded += (_, _) => ShowToolCursor();
        Unloaded += (_, _) => this.picture.Release();

        // Arrow is the starting tool; SelectTool also shows its cursor and refreshes.
        ToolColumn = new(this, text);
        SelectTool(MarkupTool.Arrow);
    }

    /// <summary>The tool column. Each canvas has its own.</summary>
    public MarkupToolColumn ToolColumn { get; }

    /// <summary>What is visible, in picture points.</summary>
    public Rect Crop
    {
        get => crop;
        set
        {
            // No history entry and no CropChanged here; RegisterCropChange is how an outside crop
            // change becomes undoable.
            crop = value;
            Redraw();
        }
    }

    /// <summary>Whether a text box is open.</summary>
    public bool IsEditingText => editor is not null;

    public MarkupSnapshot Snapshot => new(marks, ToPoints(crop));

    internal MarkupTool Tool { get; private set; }
    internal MarkupTool ShapeTool { get; private set; }
    internal MarkupStyle MarkStyle { get; private set; }
    internal bool CanUndo => history.CanUndo;
    internal bool CanRedo => history.CanRedo;
    internal Mark? Selected => selectedId is { } id
        ? marks.FirstOrDefault(mark => mark.Id == id)
        : null;

    /// <summary>Records a crop change some other control made, so it can be
    /// undone here.</summary>
    public void RegisterCropChange(Rect old)
    {
        // The old crop is stored with the current marks, so undo brings back that crop and leaves
        // the marks as they are.
        history.Record(new MarkupSnapshot(marks, ToPoints(old)));
        Refresh();
    }

    /// <summary>Sets the marks and the crop at once.</summary>
    public void Restore(MarkupSnapshot snapshot)
    {
        Show(snapshot);
        // Ids continue after the largest restored one: marks 3 and 7 give 8; no marks give
        // DefaultIfEmpty's 0, so 1.
        nextId = (marks.Select(mark => mark.Id).DefaultIfEmpty(0).Max()) + 1;
    }

    /// <summary>The picture with every mark burned in, sized to the crop.</summary>
    public Task<SoftwareBitmap> FlattenAsync()
    {
        // Committing first burns in the text still being typed.
        CommitText();
        return MarkRenderer.FlattenAsync(picture, marks, ToPoints(crop));
    }

    /// <summary>A key, from the markup window or the main one; returns whether
    /// the canvas used it.</summary>
    public bool HandleKey(VirtualKey key, VirtualKeyModifiers modifiers)
    {
        // While typing, every key but Escape returns false so the text box receives it; Escape
        // keeps the text rather than discarding it.
        if (IsEditingText)
        {
            if (key is not VirtualKey.Escape)
                return false;
            CommitText();
            return true;
        }

        // Ctrl+Z undoes, Ctrl+Shift+Z and Ctrl+Y redo; Ctrl+Shift+Y falls to the false branch.
        if (modifiers is VirtualKeyModifiers.Control or
            (VirtualKeyModifiers.Control | VirtualKeyModifiers.Shift))
        {
            if (key is VirtualKey.Z)
                StepHistory(modifiers.HasFlag(VirtualKeyModifiers.Shift));
            else if (key is VirtualKey.Y && modifiers is VirtualKeyModifiers.Control)
                StepHistory(redo: true);
            else
                return false;
            return true;
        }

        // Any other modifier combination is left to the caller.
        if (modifiers != VirtualKeyModifiers.None)
            return false;

        // Deletion goes through Change, so it can be undone.
        if (key is VirtualKey.Delete or VirtualKey.Back &&
            Selected is { } selected)
        {
            Change(marks.Remove(selected));
            return true;
        }

        // Top-row and keypad digits 1 to 8 pick swatch 0 to 7: Number3 gives 2, NumberPad8 gives
        // 7; 9 and 0 give -1.
        var swatch = key is >= VirtualKey.Number1 and <= VirtualKey.Number8
            ? (int)key - (int)VirtualKey.Number1
            : key is >= VirtualKey.NumberPad1 and <= VirtualKey.NumberPad8
                ? (int)key - (int)VirtualKey.NumberPad1
                : -1;
        if (swatch >= 0)
        {
            ApplyStyle(MarkStyle with { Colour = MarkColour.Swatch(swatch) });
            return true;
        }

        // VirtualKey.A to Z have the codes of 'A' to 'Z', so the cast yields the upper-case
        // letter.
        if (key is < VirtualKey.A or > VirtualKey.Z ||
            MarkupTools.ForLetter((char)key) is not { } tool)
        {
            return false;
        }

        SelectTool(tool);
        return true;
    }

    // ------------------------------------------------------------------ tools

    internal void SelectTool(MarkupTool tool)
    {
        // Commits so an open editor does not outlive the tool that opened it.
        CommitText();
        Tool = tool;
        // Only the Select tool keeps a selection.
        if (tool is not MarkupTool.Select)
            selectedId = null;
        // ShapeTool remembers the last shape chosen, and StyleChanged reports it whenever it
        // changes.
        if (MarkupTools.IsShape(tool) && tool != ShapeTool)
        {
            ShapeTool = tool;
            StyleChanged?.Invoke(MarkStyle, ShapeTool);
        }
        ShowToolCursor();
        Refresh();
    }

    /// <summary>The tool's shape at the pointer.</summary>
    private void ShowToolCursor() => ProtectedCursor = cursors.For(Tool);

    internal void ApplyStyle(MarkupStyle style)
    {
        MarkStyle = style;
        // A selected mark with a different style takes the new one as an undoable change; text
        // marks are also remeasured, since style changes their box size.
        if (Selected is { } mark && mark.Style != style)
        {
            Change(marks.Replace(mark, (mark.Kind != MarkupTool.Text
                    ? (mark with { }) with { Style = style }
                    : Sized(mark with { Style = style }))));
        }
        StyleChanged?.Invoke(MarkStyle, ShapeTool);
        Refresh();
    }

    internal void StepHistory(bool redo)
    {
        CommitText();
        // Undo and Redo receive the current snapshot; a null result means there is no step, and
        // nothing changes.
        if ((redo ? history.Redo(Snapshot) : history.Undo(Snapshot)) is not { } step)
            return;
        // Compared before Show replaces the crop, so CropChanged fires only when the step really
        // moved it.
        var cropChanged = ToPoints(crop) != step.Crop;
        Show(step);
        if (cropChanged)
            CropChanged?.Invoke(crop);
    }

    internal void RequestRecord(MarkupRecordRequest request) => RecordRequested?.Invoke(request);

    // ------------------------------------------------------------- the surface

    private void Show(MarkupSnapshot state)
    {
        marks = state.Marks;
        crop = new(state.Crop.X, state.Crop.Y, state.Crop.Width, state.Crop.Height);
        // A selection whose mark is not in the restored array is dropped.
        if (Selected is null)
            selectedId = null;
        Refresh();
    }

    private void Change(ImmutableArray<Mark> changed)
    {
        // The state before the change is what undo returns to.
        history.Record(Snapshot);
        marks = changed;
        if (Selected is null)
            selectedId = null;
        Refresh();
    }

    private void NoteUse(MarkupTool kind)
    {
        if (used.Add(kind))
            FirstUse?.Invoke(kind);
    }

    private void Draw(Microsoft.Graphics.Canvas.CanvasDrawingSession session)
    {
        // The translation maps picture points onto the surface by removing the crop origin; the id
        // of the mark under the open editor is passed along, and its selection outline is skipped
        // below.
        MarkRenderer.Draw(session, picture, marks, ToPoints(crop),
            Matrix3x2.CreateTranslation((float)-crop.X, (float)-crop.Y), editing?.Id);
        if (Selected is { } selected && selected.Id != editing?.Id)
            MarkRenderer.DrawSelection(session, selected, accent);
    }

    private void Redraw() => surface.Invalidate();

    /// <summary>
    /// Redraw only repaints; Refresh also tells listeners that undo, redo or selection state may
    /// differ.
    /// </summary>
    private void Refresh()
    {
        Redraw();
        StateChanged?.Invoke();
    }

    private static RectangleF ToPoints(Rect rect)
        => new((float)rect.X, (float)rect.Y, (float)rect.Width, (float)rect.Height);

    // ---------------------------------------------------------------- pointer

    private void OnPointerPressed(object sender, PointerRoutedEventArgs args)
    {
        args.Handled = true;
        // A press while typing only commits and starts nothing else.
        if (IsEditingText)
        {
            CommitText();
            return;
        }

        var point = PointOf(args);
        // Taken before any mark is added, so a create gesture can be undone back to this state.
        var before = Snapshot;
        // Priority: a handle of the selected mark, then any mark under the pointer, then a bare
        // press, a new text box, and finally a new mark of the current tool.
        if (Tool is MarkupTool.Select &&
            Selected is { } selected &&
            MarkGeometry.HandleAt(selected, point) is { } handle)
        {
            drag = new(DragKind.Resize, before, selected, point, handle);
        }
        else if (MarkGeometry.PickedAt(Tool, marks, point) is { } picked)
        {
            if (Tool is MarkupTool.Text)
            {
                BeginText(picked);
                return;
            }
            // Picking selects the mark and starts a move, whatever the tool.
            selectedId = picked.Id;
            drag = new(DragKind.Move, before, picked, point);
        }
        else if (Tool is MarkupTool.Select)
        {
            selectedId = null;
            barePress = point;
        }
        else if (Tool is MarkupTool.Text)
        {
            // The new text mark is not in marks yet; CommitText adds it only if words were typed,
            // though its id is used up either way.
            BeginText(new(nextId++, MarkupTool.Text, ImmutableCollectionsMarshal.AsImmutableArray([point, point]),
                MarkStyle, string.Empty));
            return;
        }
        else
        {
            // The start point is doubled so a still pointer has two endpoints to
            // drag; a mark that never moves is discarded rather than left as a dot.
            var mark = new Mark(nextId++, Tool,
                Tool is MarkupTool.Pencil or MarkupTool.Highlighter or MarkupTool.Steps
                    ? ImmutableCollectionsMarshal.AsImmutableArray([point])
                    : ImmutableCollectionsMarshal.AsImmutableArray([point, point]),
                MarkStyle, string.Empty);
            // Added directly rather than through Change; EndDrag records history once the gesture
            // ends.
            marks = marks.Add(mark);
            selectedId = null;
            drag = new(DragKind.Create, before, mark, point);
        }

        // Capture keeps move and release events coming if the pointer leaves the surface.
        if (drag is not null)
            surface.CapturePointer(args.Pointer);
        Redraw();
    }

    private void OnPointerMoved(object sender, PointerRoutedEventArgs args)
    {
        // A bare press turns into a picture drag once the pointer is more than 4 points away, and
        // only while the left button is down; the press is forgotten either way.
        if (barePress is { } start &&
            Vector2.Distance(start, PointOf(args)) > PictureDragDistance)
        {
            barePress = null;
            // A drag that starts on the bare picture moves the picture instead.
            if (args.GetCurrentPoint(surface).Properties.IsLeftButtonPressed)
                PictureDragRequested?.Invoke(args.GetCurrentPoint(null));
            return;
        }

        // The current version is found by id; if the mark is gone, the move is ignored.
        if (drag is null || marks.FirstOrDefault(mark => mark.Id == drag.Original.Id) is not { } current)
            return;

        var point = PointOf(args);
        var shift = args.KeyModifiers.HasFlag(VirtualKeyModifiers.Shift);
        // Move and Resize are computed from the mark at press time and the press point, not from
        // the previous move, so steps do not accumulate. While creating, pencil and highlighter
        // append points that KeepsPencilPoint accepts, Steps follows the pointer with its one
        // point, and other kinds keep their first point and move the second, constrained when
        // Shift is held.
        var moved = drag.Kind switch
        {
            DragKind.Move => drag.Original.Moved(point - drag.Start),
            DragKind.Resize => MarkGeometry.DragHandle(drag.Original, drag.Handle, point, shift),
            _ => current.Kind switch
            {
                MarkupTool.Pencil or MarkupTool.Highlighter when MarkGeometry.KeepsPencilPoint(current.Last, point) =>
                    (current with { }) with { Points = current.Points.Add(point) },
                MarkupTool.Pencil or MarkupTool.Highlighter => current,
                MarkupTool.Steps => current with { Points = ImmutableCollectionsMarshal.AsImmutableArray([point]) },
                _ => current with
                {
                    Points = ImmutableCollectionsMarshal.AsImmutableArray(
                    [
                        current.First,
                        shift ? MarkGeometry.Constrain(current.Kind, current.First, point) : point,
                    ])
                },
            }
        };
        // Nothing to repaint when the result equals the current mark, as when a pencil point is
        // rejected.
        if (moved == current)
            return;

        marks = marks.Replace(current, moved);
        Redraw();
    }

    private void EndDrag(Pointer pointer)
    {
        barePress = null;
        var finished = drag;
        if (finished is null)
            return;
        // Cleared before releasing capture, so the capture loss that release can raise reaches an
        // EndDrag that returns at once.
        drag = null;
        surface.ReleasePointerCapture(pointer);

        if (marks.FirstOrDefault(mark => mark.Id == finished.Original.Id) is not { } mark)
            return;

        if (finished.Kind == DragKind.Create)
        {
            // A two-point mark whose ends lie under 2 points apart, such as a click at (5,5)
            // ending at (6,6), about 1.4 apart, is removed with no history entry; one-point pencil
            // and step marks are kept.
            if (mark.Points.Length == 2 && Vector2.Distance(mark.First, mark.Last) < 2)
            {
                marks = marks.Remove(mark);
                Redraw();
                return;
            }
        }
        // A move or resize that left the mark as it was records nothing.
        if (mark == finished.Original && finished.Kind != DragKind.Create)
            return;

        // One history entry per gesture, holding the state from before the press; FirstUse counts
        // only created marks.
        history.Record(finished.Before);
        if (finished.Kind == DragKind.Create)
            NoteUse(mark.Kind);
        Refresh();
    }

    private void BeginText(Mark mark)
    {
        editing = mark;
        selectedId = null;
        var metrics = mark.Style.Metrics;
        var padding = MarkRenderer.TextPadding(mark.Style);
        editor = new()
        {
            Text = mark.Text,
            AcceptsReturn = true,
            MinWidth = metrics.TextSize * 3,
            FontSize = metrics.TextSize,
            FontFamily = new("Segoe UI"),
            FontWeight = Microsoft.UI.Text.FontWeights.SemiBold,
        };
        // The editor sits at the mark's first point plus padding, moved by the crop origin into
        // surface coordinates, the reverse of PointOf.
        Microsoft.UI.Xaml.Controls.Canvas.SetLeft(editor, mark.First.X + padding.X - crop.X);
        Microsoft.UI.Xaml.Controls.Canvas.SetTop(editor, mark.First.Y + padding.Y - crop.Y);
        // Losing focus commits, so clicking elsewhere keeps the text.
        editor.LostFocus += (_, _) => CommitText();
        textLayer.Children.Add(editor);
        editor.Focus(FocusState.Programmatic);
        Redraw();
    }

    private void CommitText()
    {
        if (editor is null || editing is null)
            return;
        (TextBox text, Mark mark) = (editor, editing);
        editor = null;
        editing = null;
        textLayer.Children.Remove(text);

        // Trailing whitespace is dropped; text left empty deletes an existing mark, and a new one
        // is never added.
        var words = text.Text.TrimEnd();
        var existing = marks.FirstOrDefault(other => other.Id == mark.Id);
        if (words.Length == 0)
        {
            if (existing is not null)
                Change(marks.Remove(existing));
        }
        else if (existing is null)
        {
            // New text marks go through Change so they can be undone; only they raise FirstUse for
            // Text.
            Change(marks.Add(Sized(mark with { Text = words })));
            NoteUse(MarkupTool.Text);
        }
        else if (existing.Text != words)
        {
            // Unchanged text records nothing.
            Change(marks.Replace(existing, Sized(existing with { Text = words })));
        }
        Redraw();
    }

    private static Mark Sized(Mark mark)
    {
        // The second point is the first plus the measured box: first (10,20) with size 80×30 gives
        // (90,50).
        var size = MarkRenderer.TextBoxSize(
            Microsoft.Graphics.Canvas.CanvasDevice.GetSharedDevice(), mark.Text, mark.Style);
        return mark with
        {
            Points = ImmutableCollectionsMarshal.AsImmutableArray([
                mark.First,
                mark.First + new Vector2(size.Width, size.Height),
            ]),
        };
    }

    private Vector2 PointOf(PointerRoutedEventArgs args)
    {
        var point = args.GetCurrentPoint(surface).Position;
        // Surface position plus the crop origin gives picture points.
        return new((float)(point.X + crop.X), (float)(point.Y + crop.Y));
    }

    /// <summary>
    /// Original is the mark at press time and Before the snapshot recorded on release; Handle
    /// matters only for Resize.
    /// </summary>
    private sealed record Drag(DragKind Kind, MarkupSnapshot Before, Mark Original, Vector2 Start, int Handle = 0);

    private enum DragKind
    {
        Create,
        Move,
        Resize,
    }
}
