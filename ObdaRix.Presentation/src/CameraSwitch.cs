using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Text;

namespace ObdaRix.Presentation;

/// One camera of the settings list: its name, the caption under it, and the
/// control that chooses it.
public sealed class CameraSwitch : Observable
{
    private readonly InstallationId id;
    private readonly DisplayMedia media;
    private readonly ISettingsStore settings;

    public CameraSwitch(InstallationId id, DisplayMedia media, ISettingsStore settings)
    {
        this.id = id;
        this.media = media;
        this.settings = settings;
        title = caption = "";
    }

    /// The installation that names the switch, so a switch survives the list
    /// it draws re-reading itself.
    public InstallationId Id => id;

    public string Title
    {
        get => title;
        private set => Set(ref title, value);
    }

    public string Caption
    {
        get => caption;
        private set => Set(ref caption, value);
    }

    /// Whether it may be chosen at all: not while it cannot be on, nor
    /// while setting up, which is none of its doing.
    public bool IsEnabled
    {
        get => isEnabled;
        private set => Set(ref isEnabled, value);
    }

    /// Whether the list is installing right now: the change is not done,
    /// and its switch says so while the status awaits that.
    public bool IsBusy
    {
        get => isBusy;
        private set => Set(ref isBusy, value);
    }

    /// Whether it is on – its choice, not what the stream offers: the name
    /// in the caption is what is received.
    public bool IsOn
    {
        // Read from the settings store each time, so raising IsOn is enough to refresh a binding
        // after the stored choice changes.
        get => settings.Read(ComputerCamera.UsesCamera(id));
        set
        {
            // Setting the current value does nothing, so a binding writing back what it just read
            // starts no camera change.
            if (value != IsOn) media.ChooseCamera(id, value);
        }
    }

    internal void Show(string title, string? unavailableReason, string line,
        bool isSettingUp)
    {
        Title = title;
        // Busy only for a switched-on camera; setting up a camera that is off does not lock its
        // switch.
        IsBusy = IsOn && isSettingUp;
        // An unavailable camera that is on stays enabled so it can still be switched off, but
        // never while busy.
        IsEnabled = (unavailableReason is null || IsOn) && !IsBusy;
        // The caption shows only for a camera that is on; an off one shows no status line.
        Caption = IsOn ? line : "";
        // Raised every time because the stored choice may have changed without this switch being
        // set.
        Raise(nameof(IsOn));
    }

    private string title;
    private string caption;
    private bool isEnabled;
    private bool isBusy;
}
