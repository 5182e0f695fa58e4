using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.UI.Xaml.Shapes;
using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Text;
using UiColor = Windows.UI.Color;
using PointerPoint = Microsoft.UI.Input.PointerPoint;
using Path = Microsoft.UI.Xaml.Shapes.Path;

namespace ObdaRix.Presentation;

// The one overlay that covers a screen: draw it on the screenshot, then save it.
//
// Four fixed z-layers inside one Grid, in paint order:
//   1. still      — the frozen capture, the whole desktop
//   2. dim        — a 40%-black geometry over everything but the selection
//   3. edit chrome — tools, stroke, colours (the capture markup) and the bar
//   4. live state — frames before a selection exists, the loupe round the cursor
internal sealed class OverlayWindow
{
    /// <summary>
    /// 0x66 alpha is 102 of 255, about 40% black over the still.
    /// </summary>
    private static readonly UiColor Dim = UiColor.FromArgb(0x66, 0x00, 0x00, 0x00);
    private const double HandleSide = 6;

    private readonly Window window;
    private readonly CaptureCoordinator owner;
    private readonly OverlaySurface surface;
    private readonly Grid layers;
    private readonly Image still;
    private readonly RectangleGeometry hole;          // the selection cut out of the dim
    private readonly RectangleGeometry whole;         // the whole screen under the dim
    private readonly Rectangle frame;
    private readonly Rectangle hover;                 // the frame round the window under the cursor
    private readonly Canvas handles, editorHost;
    private readonly Border sizeLabel, dragSource;
    private readonly TextBlock sizeText;
    private readonly Loupe loupe;
    private readonly ScreenshotsText text;

    private ICaptureMarkup? hosted;
    private ActionBar? actionBar;

    public OverlayWindow(CaptureCoordinator owner, ScreenshotsText text)
    {
        window = new Window();
        this.owner = owner;
        this.text = text;

        layers = new Grid { Background = new SolidColorBrush(Colors.Black) };
        still = new Image { Stretch = Microsoft.UI.Xaml.Media.Stretch.Fill };
        hole = new RectangleGeometry();
        whole = new RectangleGeometry();

        var accent = new SolidColorBrush(
            (UiColor)Microsoft.UI.Xaml.Application.Current.Resources["SystemAccentColor"]);
        frame = new Rectangle
        {
            Stroke = new SolidColorBrush(Colors.White),
            StrokeThickness = 1,
            IsHitTestVisible = false,
        };
        hover = new Rectangle
        {
            Stroke = accent,
            StrokeThickness = 2,
            IsHitTestVisible = false,
            Visibility = Visibility.Collapsed,
        };
        handles = new Canvas { IsHitTestVisible = false };
        editorHost = new Canvas();
        sizeText = new TextBlock { Foreground = new SolidColorBrush(Colors.White), FontSize = 12 };
        sizeLabel = new Border
        {
            Child = sizeText,
            Background = new SolidColorBrush(UiColor.FromArgb(0xB2, 0, 0, 0)),
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(5, 1, 5, 2),
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Top,
            IsHitTestVisible = false,
        };
        dragSource = new Border
        {
            Background = new SolidColorBrush(Colors.Transparent),
            CanDrag = true,
        };
        // Dragging out is handed to the coordinator, which provides the data and learns how the
        // drop ended.
        dragSource.DragStarting += (_, args) => owner.StartDragAsync(args);
        dragSource.DropCompleted += (_, args) => owner.Dropped(args.DropResult);
        loupe = new Loupe(accent);

        // The dim is one geometry: the whole screen minus the hovered window
        // before a selection, or minus the selection itself once there is one.
        var shadow = new Path
        {
            Fill = new SolidColorBrush(Dim),
            Data = new GeometryGroup
            {
                FillRule = FillRule.EvenOdd,
                Children = { whole, hole },
            },
            IsHitTestVisible = false,
        };

        // Add order is paint order: the still is lowest, the loupe is topmost, and the drag source
        // sits under the editor host so markup gets pointer input first.
        foreach (UIElement child in new UIElement[]
            { still, shadow, hover, frame, dragSource, editorHost, handles, sizeLabel, loupe })
            layers.Children.Add(child);
        foreach (var spot in Enum.GetValues<SelectionHandle>())
        {
            handles.Children.Add(new Rectangle
            {
                Width = HandleSide,
                Height = HandleSide,
                Fill = new SolidColorBrush(Colors.White),
                Stroke = new SolidColorBrush(UiColor.FromArgb(0x80, 0, 0, 0)),
                StrokeThickness = 1,
            });
        }

        surface = new OverlaySurface(this) { Content = layers };
        AutomationProperties.SetName(surface, text.OverlayAccessibility);
        window.Content = surface;
        WindowSetup.Floating(window, false);
    }

    public CaptureCoordinator Owner => owner;
    public FrozenScreen? Screen { get; private set; }
    public CaptureSession? Session { get; private set; }

    public bool IsShown => window.AppWindow.IsVisible;
    public nint Handle => WindowSetup.Handle(window);
    public Microsoft.UI.WindowId Id => window.AppWindow.Id;
    public XamlRoot? Root => surface.XamlRoot;

    // A frame: put one screen's picture up and outline the windows over it.
    public async Task SelectAsync(FrozenScreen screen, IReadOnlyList<WindowFrame> windows)
    {
        Screen = screen;
        Session = null;
        surface.Begin(screen, windows);
        // While selecting, the picture covers the full screen from the origin; in a session it
        // covers session.Covered instead.
        await ShowStillAsync(screen.Picture, new ScreenRect(0, 0, screen.Size.Width, screen.Size.Height));
        // Any area left from an earlier pass is cleared before the window appears.
        ShowArea(null);
        Show(screen);
        owner.ShowCrosshair();
    }

    // A session: the crop is edited in place, the capture's own markup and
    // the action bar are hosted over the picture.
    //
    // `fresh` is whether the session's screen is not the one shown already:
    // only then is its picture put up again.
    public async Task EditAsync(CaptureSession session, ActionBar bar)
    {
        // Reference comparison: the still is reloaded only when the session brings a different
        // screen, which avoids an await and a flicker when editing the same capture that was just
        // selected.
        bool fresh = Screen != session.Screen;
        Screen = session.Screen;
        Session = session;
        surface.Edit(session);
        if (fresh)
            await ShowStillAsync(session.Screen.Picture, session.Covered);
        // Clears the previous session's chrome and unhooks its drag handler before the new markup
        // is added, so an old markup never starts a picture drag.
        Unhost();
        if (session.Markup is { } markup)
        {
            editorHost.Children.Add(markup.Canvas);
            editorHost.Children.Add(markup.ToolColumn);
            markup.PictureDragRequested += DragPicture;
            hosted = markup;
        }
        editorHost.Children.Add(bar);
        actionBar = bar;
        // Loupe and hover belong to selecting; a session shows neither.
        loupe.Visibility = Visibility.Collapsed;
        hover.Visibility = Visibility.Collapsed;
        ShowArea(session.Crop);
        // A session may open on an overlay that was never shown or was hidden, so it is shown here
        // only if needed.
        if (!IsShown)
            Show(session.Screen);
    }

    public void Hide()
    {
        // The window is hidden first, then the hosted chrome and picture are dropped; Screen and
        // Session end null, so a later Reveal does nothing.
        window.AppWindow.Hide();
        Unhost();
        still.Source = null;
        Screen = null;
        Session = null;
        surface.End();
    }

    public void Close() => window.Close();

    // Hidden for a while, then shown again over the same screen.
    public void Conceal() => window.AppWindow.Hide();
    /// <summary>
    /// Without a screen there is nothing to show over, so Reveal is a no-op after Hide.
    /// </summary>
    public void Reveal() { if (Screen is { } screen) Show(screen); }

    private void Unhost()
    {
        if (hosted is not null)
        {
            // Detaching the handler matters because the markup may outlive this hosting and would
            // otherwise keep calling DragPicture.
            hosted.PictureDragRequested -= DragPicture;
            hosted = null;
        }
        actionBar = null;
        editorHost.Children.Clear();
    }

    private void DragPicture(PointerPoint point) => dragSource.StartDragAsync(point);

    // The selection: its frame and size label, and once there is a session its
    // handles, drag source and chrome; null or an empty area hides them.
    internal void ShowArea(ScreenRect? area)
    {
        bool shown = area is { IsEmpty: false };
        frame.Visibility = sizeLabel.Visibility = shown ? Visibility.Visible : Visibility.Collapsed;
        handles.Visibility = dragSource.Visibility =
            shown && Session != null ? Visibility.Visible : Visibility.Collapsed;
        // The dim shares `hole` with the hover cue; clearing it to an empty rect leaves the whole
        // screen dimmed, since the even-odd group then has nothing to cut out.
        hole.Rect = shown ? Rect(area!.Value) : default;
        if (!shown || Screen is null) return;
        var crop = area!.Value;
        Place(frame, crop);
        {
            // The drag source is shrunk by up to 8 on each side so the edges stay free for
            // resizing; on a crop 10 wide the inset is 5, leaving a zero-width source rather than
            // a negative one.
            var inset = Math.Min(8, Math.Min(crop.Width, crop.Height) / 2);
            Place(dragSource, new ScreenRect(crop.X + inset, crop.Y + inset,
                crop.Width - 2 * inset, crop.Height - 2 * inset));
        }
        sizeText.Text = text.SizeLabel((int)Math.Round(crop.Width), (int)Math.Round(crop.Height));
        // The label must be measured before its height is read; DesiredSize stays zero until a
        // measure pass runs.
        sizeLabel.Measure(new Windows.Foundation.Size(
            double.PositiveInfinity, double.PositiveInfinity));
        {
            // The label sits 4 above the crop, but if that would leave the screen top (above < 0)
            // it moves 4 inside the crop instead; with crop.Y = 10 and a label 18 high, above is
            // -12, so top becomes 14.
            double above = crop.Y - sizeLabel.DesiredSize.Height - 4;
            double top = above >= 0 ? above : crop.Y + 4;
            sizeLabel.Margin = new Thickness(crop.X, top, 0, 0);
        }
        // Handle rectangles were added in SelectionHandle enum order, so index i maps back to the
        // handle value; this only holds while the enum's values run 0, 1, 2 and so on.
        for (var i = 0; i < handles.Children.Count; i++)
        {
            var spot = SelectionGeometry.Spot(crop, (SelectionHandle)i);
            // Handles are centred on their spot: a side of 6 is offset by 3 on each axis.
            Canvas.SetLeft(handles.Children[i], spot.X - HandleSide / 2);
            Canvas.SetTop(handles.Children[i], spot.Y - HandleSide / 2);
        }
        if (Session is { } session)
            PlaceChrome(session, crop);
    }

    // The hover cue: a frame round the window under the cursor, cut out of
    // the dim. Ignored while a session exists; null clears it.
    internal void ShowHover(ScreenRect? area)
    {
        // Once a session exists the hole belongs to the selection, so a late hover would overwrite
        // the crop cut-out.
        if (Session != null) return;
        hover.Visibility = area is null ? Visibility.Collapsed : Visibility.Visible;
        hole.Rect = area is { } rect ? Rect(rect) : default;
        if (area is { } hoverRect) Place(hover, hoverRect);
    }

    // The lens round the cursor, while the coordinator asks for one.
    internal void ShowLoupe(ScreenPoint? point)
    {
        if (point is { } at && Screen is { } screen && owner.ShowsLoupe)
            loupe.Show(screen.Picture, at, screen.Scale, screen.Size);
        else
            loupe.Visibility = Visibility.Collapsed;
    }

    internal void SetCursor(Microsoft.UI.Input.InputSystemCursorShape shape)
        => surface.SetCursor(shape);

    // Lays the markup canvas over the crop and puts the tool column and the
    // action bar where the chrome placement says.
    private void PlaceChrome(CaptureSession session, ScreenRect crop)
    {
        var tools = session.Markup?.ToolColumn;
        var bar = actionBar;
        var max = new Windows.Foundation.Size(
            double.PositiveInfinity, double.PositiveInfinity);
        // Both the tool column and the bar are measured unbounded so ChromePlacement gets their
        // natural sizes; a missing one counts as 0 by 0.
        tools?.Measure(max);
        bar?.Measure(max);
        var (toolsAt, barAt) = ChromePlacement.Place(crop, session.Screen.Size,
            new ScreenSize(tools?.DesiredSize.Width ?? 0, tools?.DesiredSize.Height ?? 0),
            new ScreenSize(bar?.DesiredSize.Width ?? 0, bar?.DesiredSize.Height ?? 0));
        if (session.Markup is { } markup)
        {
            // The markup canvas is laid exactly over the crop, so strokes are in crop coordinates.
            Canvas.SetLeft(markup.Canvas, crop.X);
            Canvas.SetTop(markup.Canvas, crop.Y);
            markup.Canvas.Width = crop.Width;
            markup.Canvas.Height = crop.Height;
            Canvas.SetLeft(markup.ToolColumn, toolsAt.X);
            Canvas.SetTop(markup.ToolColumn, toolsAt.Y);
        }
        if (bar is not null)
        {
            Canvas.SetLeft(bar, barAt.X);
            Canvas.SetTop(bar, barAt.Y);
        }
    }

    private async Task ShowStillAsync(StillPicture picture, ScreenRect covered)
    {
        still.Source = await Pictures.SourceAsync(picture);
        Place(still, covered);
        // `whole` spans the screen's own size, not the picture's.
        var size = Screen!.Size;
        whole.Rect = new Windows.Foundation.Rect(0, 0, size.Width, size.Height);
    }

    private void Show(FrozenScreen screen)
    {
        var bounds = screen.Screen.Bounds;
        WindowSetup.Place(window.AppWindow,
            new Windows.Graphics.RectInt32(bounds.X, bounds.Y, bounds.Width, bounds.Height));
        // The coordinator is told about the handle before the window appears, then asked to bring
        // it to front after activation; focus goes to the surface last so keys reach it.
        owner.Showing(Handle);
        window.AppWindow.Show();
        window.Activate();
        owner.BringToFront(Handle);
        surface.Focus(FocusState.Programmatic);
    }

    /// <summary>
    /// Elements are placed by top-left margin inside the Grid rather than with Canvas attached
    /// properties, because the Grid layers ignore Canvas.Left and Canvas.Top.
    /// </summary>
    private static void Place(FrameworkElement element, ScreenRect rect)
    {
        element.HorizontalAlignment = HorizontalAlignment.Left;
        element.VerticalAlignment = VerticalAlignment.Top;
        element.Margin = new Thickness(rect.X, rect.Y, 0, 0);
        element.Width = rect.Width;
        element.Height = rect.Height;
    }

    private static Windows.Foundation.Rect Rect(ScreenRect rect)
        => new(rect.X, rect.Y, rect.Width, rect.Height);
}
