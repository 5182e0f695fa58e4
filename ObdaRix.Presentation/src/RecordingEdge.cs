using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using ObdaRix.Application;
using ObdaRix.Domain;
using Windows.Graphics;

namespace ObdaRix.Presentation;

/// <summary>
/// A dashed strip drawn frameless along one side of a region being recorded.
/// </summary>
public sealed class RecordingEdge : Window
{
    /// <summary>
    /// One edge window for each side of <paramref name="area"/> that fits within the bounds of
    /// <paramref name="monitor"/>. Each window is kept out of stills.
    /// </summary>
    public static List<RecordingEdge> Around(string title, DesktopRect area, MonitorArea monitor, ScreenshotFeature feature)
    {
        var edges = Sides(area, monitor).Select(side => new RecordingEdge(title, side, feature.MakeFrameless)).ToList();
        edges.ForEach(edge => feature.KeepOutOfStills(WindowSetup.Handle(edge)));
        return edges;
    }

    /// <summary>
    /// The strips, one stroke wide, just outside each side of the area. Only those that lie wholly
    /// within the monitor's bounds are kept.
    /// </summary>
    public static IEnumerable<RectInt32> Sides(DesktopRect area, MonitorArea monitor)
    {
        // The stroke is one point wide on this monitor, never less than one pixel.
        var strokeWidth = RecordingChrome.Points(1, monitor);
        DesktopRect bounds = monitor.Bounds;
        return new RectInt32[]
        {
            new(area.X - strokeWidth, area.Y - strokeWidth, area.Width + 2 * strokeWidth, strokeWidth),
            new(area.X - strokeWidth, area.Bottom, area.Width + 2 * strokeWidth, strokeWidth),
            new(area.X - strokeWidth, area.Y, strokeWidth, area.Height),
            new(area.Right, area.Y, strokeWidth, area.Height)
        }.Where(side => side.X >= bounds.X && side.Y >= bounds.Y && side.X + side.Width <= bounds.Right && side.Y + side.Height <= bounds.Bottom);
    }

    public RecordingEdge(string title, RectInt32 frame, Action<nint, bool> makeFrameless)
    {
        // A square frame counts as horizontal.
        var horizontal = frame.Width >= frame.Height;
        var black = new SolidColorBrush(Colors.Black);
        var dashes = new Line { Stroke = black, StrokeThickness = 1, StrokeDashArray = new DoubleCollection { 4, 4 } };
        var content = new Grid { Background = new SolidColorBrush(Colors.White), Children = { dashes } };
        content.SizeChanged += (_, args) =>
        {
            // Drawing at 0.5 puts the one-pixel line on the middle of the strip's pixel instead of
            // splitting it across two.
            dashes.X1 = horizontal ? 0 : 0.5; dashes.Y1 = horizontal ? 0.5 : 0;
            dashes.X2 = horizontal ? args.NewSize.Width : 0.5; dashes.Y2 = horizontal ? 0.5 : args.NewSize.Height;
        };
        Content = content;

        WindowSetup.Floating(this, framed: false);
        Title = title;
        // Passes false where the controls pass true to the same setup.
        makeFrameless(WindowSetup.Handle(this), false);
        WindowSetup.Place(AppWindow, frame);
        AppWindow.Show(activateWindow: false);
    }
}
