/*
 * Shows a BusyAction as a button: it sets the action as its Command only while loaded, and shows a
 * small ring beside the caption whenever the action reports IsBusy. Loading attaches, unloading
 * detaches, and setting Action first detaches the old one, so at most one action's PropertyChanged
 * is subscribed at a time.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace ObdaRix.Presentation;

/// <summary>
/// A button that looks busy when it is.
///
/// It runs a <see cref="BusyAction"/>, and spins a ring beside its caption
/// while that action runs.
/// </summary>
public sealed class BusyButton : Button
{
    private readonly ProgressRing ring;
    private readonly TextBlock label;
    private BusyAction? action;

    public BusyButton()
    {
        ring = new ProgressRing { Width = 16, Height = 16, IsActive = false, Visibility = Visibility.Collapsed };
        label = new TextBlock();

        var panel = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 8 };
        panel.Children.Add(ring);
        panel.Children.Add(label);
        Content = panel;

        Loaded += (_, _) => Attach();
        Unloaded += (_, _) => Detach();
    }

    public string Text
    {
        get => label.Text;
        set => label.Text = value;
    }

    public BusyAction? Action
    {
        get => action;
        set
        {
            // Detaching before replacing removes the old action's handler, so that action no
            // longer drives this button.
            Detach();
            action = value;
            if (IsLoaded)
            {
                Attach();
            }
        }
    }

    private void Attach()
    {
        // Detaching first keeps a repeated Loaded from subscribing the same handler twice.
        Detach();
        Command = action;
        if (action is not null)
        {
            action.PropertyChanged += OnActionChanged;
        }
        ShowBusy();
    }

    private void Detach()
    {
        if (action is not null)
        {
            action.PropertyChanged -= OnActionChanged;
        }
        Command = null;
    }

    private void OnActionChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs args) => ShowBusy();

    private void ShowBusy()
    {
        // No action counts as idle, so the ring stays collapsed.
        var busy = action?.IsBusy ?? false;
        ring.IsActive = busy;
        ring.Visibility = busy ? Visibility.Visible : Visibility.Collapsed;
    }
}
