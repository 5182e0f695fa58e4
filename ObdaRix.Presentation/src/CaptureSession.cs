using System.Numerics;
using ObdaRix.Application;
using ObdaRix.Domain;

namespace ObdaRix.Presentation;

/// <summary>A taken screenshot: the frozen picture, what the window covered, what to do with the
/// capture, and the markup over it.</summary>
public sealed class CaptureSession
{
    public CaptureSession(FrozenScreen screen, ScreenRect covered, CaptureAction action,
        IReadOnlyList<MonitorArea> monitors)
    {
        Screen = screen;
        Monitors = monitors;
        Covered = covered;
        Action = action;
    }

    public FrozenScreen Screen { get; }

    public IReadOnlyList<MonitorArea> Monitors { get; }

    public ScreenRect Covered { get; }

    public CaptureAction Action { get; }

    /// <summary>What the selection cropped from the picture.</summary>
    public ScreenRect Crop { get; set; }

    /// <summary>What is on the image; a session without it is flattened as it stands.</summary>
    public ICaptureMarkup? Markup { get; set; }

    public WindowFrame? Window { get; private init; }

    public MarkupSnapshot? KeptMarks { get; private init; }

    /// <summary>The picture before any markup, cropped to the selection.</summary>
    public StillPicture Original => Pictures.Crop(Screen.Picture, Covered, Crop, Screen.Scale);

    /// <summary>Pulls a rectangle in screen coordinates inside the covered area.</summary>
    public ScreenRect Limit(ScreenRect rect)
    {
        // The edges are clamped and the size floored at zero, so a rectangle wholly outside gives
        // an empty area and never a negative one. With Covered at (0,0,100,100) and rect
        // (90,90,50,50), the result is (90,90,10,10).
        var left = Math.Max(rect.X, Covered.X);
        var top = Math.Max(rect.Y, Covered.Y);
        var right = Math.Min(rect.Right, Covered.Right);
        var bottom = Math.Min(rect.Bottom, Covered.Bottom);

        return new ScreenRect(left, top, Math.Max(0, right - left), Math.Max(0, bottom - top));
    }

    /// <summary>The capture with its markup burned in, or the original when there is none.</summary>
    public Task<StillPicture> FlattenAsync() =>
        Markup?.FlattenAsync() ?? Task.FromResult(Original);

    public static CaptureSession Whole(FrozenScreen screen, CaptureAction action, ScreenRect crop,
        IReadOnlyList<MonitorArea> monitors, WindowFrame? window = null) =>
        new(screen, new ScreenRect(0, 0, screen.Size.Width, screen.Size.Height), action, monitors)
        {
            Crop = crop,
            Window = window,
        };

    /// <summary>Takes again and keeps the markup, moved to where it now lands.</summary>
    public CaptureSession Retaken(FrozenScreen screen, ScreenRect crop, WindowFrame? window)
    {
        // A retake covers the whole new screen from (0,0), like Whole, and does not keep the old
        // Covered.
        var session = new CaptureSession(screen, new ScreenRect(0, 0, screen.Size.Width, screen.Size.Height),
            Action, Monitors)
        {
            Crop = crop,
            Window = window,
            KeptMarks = (Markup?.Snapshot ?? KeptMarks) is { } marks
                ? CaptureMarkup.Moved(marks, new Vector2((float)(crop.X - Crop.X), (float)(crop.Y - Crop.Y))) with
                    {
                        Crop = new System.Drawing.RectangleF((float)crop.X, (float)crop.Y, (float)crop.Width,
                            (float)crop.Height),
                    }
                : null,
        };

        return session;
    }

    /// <summary>A snapshot that lives on without the window, and its image is its own, cropped
    /// from the capture it came from.</summary>
    public CaptureSession Pinned()
    {
        // The screen record is copied with the picture replaced, so the session it came from
        // keeps its full picture.
        var screen = Screen with { Picture = Original };

        // The picture is now only the crop, so Covered equals Crop, and Original crops it again to
        // the same area.
        return new CaptureSession(screen, Crop, Action, Monitors)
        {
            Crop = Crop,
            KeptMarks = Markup?.Snapshot,
        };
    }
}
