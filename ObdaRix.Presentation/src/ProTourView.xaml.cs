/*
 * Refreshes compiled bindings when ViewModel or Upgrade is set, and re-attaches the children of
 * Rows in their original order each time the view becomes visible.
 */
using System.Linq;
using Microsoft.Graphics.Canvas.Geometry;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace ObdaRix.Presentation;

public sealed partial class ProTourView
{
    BusyAction? upgrade;
    ProTourViewModel? viewModel;

    public ProTourView()
    {
        InitializeComponent();

        RegisterPropertyChangedCallback(VisibilityProperty, (_, _) => Enter());
    }

    public ProTourViewModel? ViewModel
    {
        get => viewModel;

        set
        {
            viewModel = value;
            // The fields raise no change notification, so x:Bind values refresh only here.
            Bindings.Update();
        }
    }

    public BusyAction? Upgrade
    {
        get => upgrade;

        set
        {
            upgrade = value;
            Bindings.Update();
        }
    }

    void Enter()
    {
        if (Visibility != Visibility.Visible) return;

        // The children are copied first because Clear would otherwise empty the list before it is
        // re-added.
        var controls = Rows.Children.ToList();

        Rows.Children.Clear();

        foreach (var control in controls)
            Rows.Children.Add(control);
    }
}
