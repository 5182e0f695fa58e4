using System.ComponentModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;

namespace ObdaRix.Presentation;

/// <summary>
/// The system's identity for one app.
///
/// Always the same thing, wherever it shows: the app's picture. Until that
/// loads, it falls back to a placeholder glyph — so a row or a card never
/// has a hole in it.
///
/// The size and the fade live on the <see cref="AppIcon"/>.
/// </summary>
public sealed partial class AppIconView : UserControl
{
    /// <summary>The icon to show.</summary>
    public static readonly DependencyProperty IconProperty =
        DependencyProperty.Register(
            nameof(Icon),
            typeof(AppIcon),
            typeof(AppIconView),
            new PropertyMetadata(null, (view, change) => ((AppIconView)view).Refresh((AppIcon?)change.OldValue)));

    /// <summary>The icon to show.</summary>
    public AppIcon? Icon
    {
        get => (AppIcon?)GetValue(IconProperty);
        set => SetValue(IconProperty, value);
    }

    public AppIconView() => InitializeComponent();

    /// <summary>Load its picture — once there is one.</summary>
    private async void ShowPicture()
    {
        var picture = Icon?.Image;

        // The picture is read before the await, so the check below can compare it with whatever
        // the icon holds once loading ends.
        var bitmap = picture is null ? null : await Pictures.SourceAsync(picture);

        // The icon may have gone, or changed its picture, while that was
        // being read — and an old picture must not land on another icon's
        // grid. If it changed, the newer call shows it.
        if (picture == Icon?.Image)
        {
            Picture.Source = bitmap;
        }
    }

    /// <summary>Stops listening to the previous icon and shows the current one.</summary>
    private void Refresh(AppIcon? previous)
    {
        // Unhooking the old icon keeps its later picture changes from reloading this view.
        if (previous is not null)
        {
            previous.PropertyChanged -= OnIconChanged;
        }

        if (Icon is not null)
        {
            Icon.PropertyChanged += OnIconChanged;
        }

        // The markup binds to Icon only one way through x:Bind, so swapping the icon needs this to
        // refresh size, fade and visibility.
        Bindings.Update();
        ShowPicture();

        ToolTipService.SetToolTip(this, Icon?.Name);
        // Automation names take a string, so a missing icon gives an empty name.
        AutomationProperties.SetName(this, Icon?.Name ?? "");
    }

    private void OnIconChanged(object? sender, PropertyChangedEventArgs args)
    {
        // Only a new picture needs loading; size and fade reach the grid through the bindings.
        if (args.PropertyName == nameof(AppIcon.Image))
        {
            ShowPicture();
        }
    }
}
