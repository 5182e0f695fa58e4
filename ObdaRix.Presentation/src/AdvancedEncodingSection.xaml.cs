/*
 * Settings section that commits the bit rate only when a slider drag or key press ends.
 */
using Microsoft.UI.Xaml.Input;

namespace ObdaRix.Presentation;

public sealed partial class AdvancedEncodingSection : SettingsSection, Microsoft.UI.Xaml.Markup.IComponentConnector
{
    public AdvancedEncodingSection()
    {
        this.InitializeComponent();
        // Passing true makes these handlers run even after the slider has already marked the
        // pointer or key event handled.
        BitRateSlider.AddHandler(PointerCaptureLostEvent, (PointerEventHandler)((_, _) => ViewModel.Advanced.CommitBitRate()), true);
        BitRateSlider.AddHandler(KeyUpEvent, (KeyEventHandler)((_, _) => ViewModel.Advanced.CommitBitRate()), true);
    }

    protected override void UpdateBindings() => Bindings.Update();

    /// <summary>
    /// True selects SecondaryStyle, false AutomaticBitRateStyle.
    /// </summary>
    private Microsoft.UI.Xaml.Style BitRateTextStyle(bool limited) =>
        (Microsoft.UI.Xaml.Style)Resources[limited ? "SecondaryStyle" : "AutomaticBitRateStyle"];
}
