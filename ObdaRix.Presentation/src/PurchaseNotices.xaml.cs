/*
 * User control whose compiled bindings read from a view model; assigning ViewModel stores it, then
 * refreshes those bindings with Bindings.Update.
 */
using System.Runtime.CompilerServices;
using Microsoft.UI.Xaml.Controls;
using ObdaRix.Text;

namespace ObdaRix.Presentation;

public sealed partial class PurchaseNotices : UserControl
{
    PurchaseViewModel viewModel = null!;

    public PurchaseNotices()
    {
        InitializeComponent();
    }

    public PurchaseViewModel ViewModel {
        get => viewModel;

        set {
            viewModel = value;
            Bindings!.Update();
        }
    }
}
