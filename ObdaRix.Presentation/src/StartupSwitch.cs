namespace ObdaRix.Presentation;

// The switch that says whether this app opens when its PC is switched on.
//
// When the change is refused, or the registration is switched off in Windows's own
// settings, the caption says so and a link to Windows's startup settings is offered.
public sealed class StartupSwitch : Observable
{
    private readonly SystemActions system;
    private readonly ObdaRix.Text.SettingsText text;

    // The value whose change was refused; `null` once a change has been accepted or
    // before any has been made.
    private bool? refused;

    public StartupSwitch(SystemActions system, ObdaRix.Text.SettingsText text)
    {
        (this.system, this.text) = (system, text);
        OpenSettings = BusyAction.Opening(this.system.OpenStartupSettings, this.text.OpenFailed);
    }

    public bool IsOn
    {
        get => system.OpensAtStartup();
        set
        {
            // Setting the value it already has does nothing, so a refusal shown earlier stays on
            // screen.
            if (value == system.OpensAtStartup())
            {
                return;
            }

            // The refusal is kept as the value that was asked for. That way the caption can say
            // whether turning on or turning off failed, and a later success clears it.
            refused = system.SetOpensAtStartup(value) ? null : value;
            Refresh();
        }
    }

    // A refusal, or the registration switched off in Windows although it reads on.
    public string Caption => refused switch
    {
        true => text.StartupNotTurnedOn,
        false => text.StartupNotTurnedOff,
        null when IsOn && system.StartupTurnedOffInWindows() => text.StartupTurnedOffInWindows,
        _ => "",
    };

    public bool ShowsSettings => Caption.Length > 0;

    public string OpenSettingsTitle => text.OpenStartupSettings;

    public BusyAction OpenSettings { get; }

    /// <summary>
    /// The values are read from the system each time, so raising these notifications is all it
    /// takes to pick up changes made outside the app.
    /// </summary>
    public void Refresh() => Raise(nameof(IsOn), nameof(Caption), nameof(ShowsSettings));
}
