using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Text;

namespace ObdaRix.Presentation;

/// <summary>The Settings page: the computer's displays, its sound and camera, its account, the toolbox, advanced settings,
/// startup, keyboard and mouse, and the about section.</summary>
public sealed class SettingsViewModel : Observable
{
    private readonly Action<AnalyticsScreen> appeared;

    public SettingsViewModel(DisplayServices displays, AccountActions account, PurchaseViewModel purchase,
                             ToolboxActions toolbox, SystemActions system, ComputerIdentity computer,
                             Action<AnalyticsScreen> appeared, ReviewPrompt reviewPrompt)
    {
        var words = displays.Words;
        Text = words.Settings;
        this.appeared = appeared;
        // This list only carries the computer's displays, not every known one.
        Displays = new DisplayList(displays, listsNearby: false);
        // The selection reads the same list instance, so Displays.Show must run before
        // Selection.Show for it to see the new items.
        Selection = new SettingsDisplaySelection(Displays);
        Sound = new SoundSettingsViewModel(Text, displays.Media);
        Camera = new CameraSettingsViewModel(Text, displays.Lines, displays.Media, displays.Settings);
        Account = new AccountSettingsViewModel(words, displays.Lines, account, purchase);
        Toolbox = new ToolboxSettingsViewModel(words, toolbox, account);
        Advanced = new AdvancedSettingsViewModel(displays, system, Selection);
        About = new AboutViewModel(Text, words.About, system, Text.Version(computer.AppVersion, computer.Build), appeared, reviewPrompt);
        Startup = new StartupSwitch(system, Text);
        KeyboardMouse = new KeyboardMouseSettingsViewModel(displays);
        // Both buttons open the same system display settings but keep separate busy states.
        ArrangeDisplays = BusyAction.Opening(system.OpenDisplaySettings, Text.OpenFailed);
        ChangeSize = BusyAction.Opening(system.OpenDisplaySettings, Text.OpenFailed);
        // The reset runs only if the confirmation answers true; with no confirmation set, it never
        // runs.
        ResetAll = new BusyAction(() => ResetAllSettings(displays.Actions), Text.ResetFailed,
            () => ConfirmResetAll?.Invoke() ?? Task.FromResult(false));
    }

    public SettingsText Text { get; }
    public DisplayList Displays { get; }
    public SettingsDisplaySelection Selection { get; }
    public SoundSettingsViewModel Sound { get; }
    public CameraSettingsViewModel Camera { get; }
    public AccountSettingsViewModel Account { get; }
    public ToolboxSettingsViewModel Toolbox { get; }
    public AdvancedSettingsViewModel Advanced { get; }
    public AboutViewModel About { get; }
    public StartupSwitch Startup { get; }
    public KeyboardMouseSettingsViewModel KeyboardMouse { get; }
    public BusyAction ArrangeDisplays { get; }
    public BusyAction ChangeSize { get; }
    public BusyAction ResetAll { get; }

    /// <summary>What the member must answer before everything is reset.</summary>
    public Func<Task<bool>>? ConfirmResetAll { get; set; }

    public void Show(ComputerStatus status, DateTimeOffset now)
    {
        // Order matters: the display list is refreshed before the selection and advanced section,
        // which read from it.
        Displays.Show(status, now);
        About.Show(status);
        Selection.Show(status);
        Advanced.Show(status);
        Sound.Show(status);
        Camera.Show(status);
        Account.Show(status, now);
        Toolbox.Show(status, now);
        KeyboardMouse.Show(status);
    }

    /// <summary>One of the settings screens came into view.</summary>
    public void Appeared(AnalyticsScreen section)
    {
        // Every screen is reported; only the settings and computer screens also tell their
        // section.
        appeared(section);
        if (section == AnalyticsScreen.SettingsAccount)
            Account.Appeared();
        else if (section == AnalyticsScreen.SettingsToolbox)
            Toolbox.Appeared();
    }

    public event Action? AddDisplayRequested;

    /// <summary>Asks the owner to open the window that adds a display.</summary>
    public void AddDisplay() => AddDisplayRequested?.Invoke();

    /// <summary>Raised for the page that owns the toolbox sign-in it brings up.</summary>
    public event Action? SignInRequested;

    /// <summary>The account identity line's Sign in button: brings up the shared toolbox sign-in.</summary>
    public void SignIn() => SignInRequested?.Invoke();

    /// <summary>Resets every setting, then has each section and display read its settings again.</summary>
    private async Task ResetAllSettings(DisplayActions actions)
    {
        try
        {
            await actions.ResetAllSettings();
            // The startup switch is turned back on only when the reset succeeded.
            Startup.IsOn = true;
        }
        finally
        {
            // Runs even when the reset fails, since some settings may already have changed; every
            // section and display rereads rather than trusting its own state.
            Advanced.SettingsWereReset();
            Toolbox.SettingsWereReset();
            foreach (var display in Displays.Items)
                display.Reread();
        }
    }
}
