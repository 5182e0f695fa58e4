using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using ObdaRix.Application;
using ObdaRix.Domain;
using Windows.System;

namespace ObdaRix.Presentation;

/// <summary>The markup over a capture, in screen coordinates, as the overlay and the coordinator see it.</summary>
public interface ICaptureMarkup
{
    FrameworkElement Canvas { get; }

    FrameworkElement ToolColumn { get; }

    event Action<PointerPoint>? PictureDragRequested;

    MarkupSnapshot Snapshot { get; }

    void CropChanged(ScreenRect crop);

    void CropSettled(ScreenRect from);

    bool HandleKey(VirtualKey key, VirtualKeyModifiers modifiers);

    Task<StillPicture> FlattenAsync();
}
