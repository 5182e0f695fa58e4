using Microsoft.UI.Xaml;

namespace ObdaRix.Presentation;

/// <summary>
/// Account surface of the settings: sign-in, identity, edition, update
/// eligibility and the purchase, upgrade, manage and sign-out actions.
///
/// The account labels and Buy action text descend from ObdaRix.Text, so no
/// hardcoded English remains in these files.
/// </summary>
public sealed partial class AccountPage : SettingsSection
{
    public AccountPage()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Default x:Bind bindings here are one-time, so the Text labels and actions only refresh when
    /// Bindings.Update re-evaluates every binding on the page.
    /// </summary>
    protected override void UpdateBindings()
    {
        Bindings.Update();
    }
}
