using System.Collections.ObjectModel;
using ObdaRix.Application;
using ObdaRix.Domain;

namespace ObdaRix.Presentation;

/// <summary>
/// The switch that chooses one macOS computer's keyboard and mouse for this Windows computer,
/// or gives the choice back to that computer. What is read after it is switched is the
/// stored setting for that computer.
/// </summary>
public sealed class KeyboardMouseSwitch : Observable
{
    private readonly InstallationId id;
    private readonly DisplayActions actions;
    private readonly ISettingsStore settings;
    private string title;

    public KeyboardMouseSwitch(InstallationId id, DisplayActions actions, ISettingsStore settings)
    {
        this.id = id;
        this.actions = actions;
        this.settings = settings;
        title = "";
    }

    /// <summary>The computer the switch is shown for.</summary>
    public InstallationId Id => id;

    /// <summary>The computer's name.</summary>
    public string Title
    {
        get => title;
        internal set => Set(ref title, value);
    }

    public bool IsOn
    {
        // Nothing is kept on the switch, so IsOn follows the store, and Reread is what tells the
        // view to read it again.
        get => settings.Read<bool>(ComputerSettings.KeyboardMouse(id));
        // Only a change is passed on; the value read afterwards is whatever the stored setting
        // becomes, not the value set here.
        set { if (value != IsOn) actions.ChooseKeyboardMouse(id, value); }
    }
}

/// <summary>
/// The switches of the keyboard and mouse group: one per connected macOS computer. With none
/// connected, it shows nothing at all.
/// </summary>
public sealed class KeyboardMouseSettingsViewModel : Observable
{
    private DisplayServices displays;
    private bool isShown;

    public KeyboardMouseSettingsViewModel(DisplayServices displays)
    {
        this.displays = displays;
        Switches = new();
    }

    /// <summary>The switches of the macOS computers connected now.</summary>
    public ObservableCollection<KeyboardMouseSwitch> Switches { get; }

    public bool IsShown
    {
        get => isShown;
        private set => Set(ref isShown, value);
    }

    /// <summary>Shows one switch per macOS computer in the status, and hides the group when there is none.</summary>
    public void Show(ComputerStatus status)
    {
        var macs = status.Displays.Where(display => display.Device == DisplayDevice.Mac).ToList();
        KeyedItems.Sync(Switches, macs.Select(display => display.Id).ToList(), item => item.Id,
            index => new KeyboardMouseSwitch(macs[index].Id, displays.Actions, displays.Settings));
        // Switches now holds one item per Mac in the order of macs, so Zip pairs each display with
        // its own switch.
        foreach (var (display, displaySwitch) in macs.Zip(Switches))
        {
            displaySwitch.Title = display.Name;
            // IsOn has no field and no notice of its own; raising every property makes a reused
            // switch pick up a setting stored meanwhile.
            displaySwitch.Reread();
        }
        // With no macOS computer connected the group is hidden, not left as an empty heading.
        IsShown = Switches.Count > 0;
    }
}
