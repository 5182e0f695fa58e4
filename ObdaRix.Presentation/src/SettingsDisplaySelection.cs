using System.Linq;
using ObdaRix.Application;
using ObdaRix.Domain;

namespace ObdaRix.Presentation;

/// <summary>Which display the settings are about, and the reads that answer whether there is more than one to choose from.</summary>
public sealed class SettingsDisplaySelection : Observable
{
    private DisplayList displays;
    private InstallationId? chosen;
    private DisplayItem? lastShown;
    private ComputerStatus status = ComputerStatus.Empty;

    public SettingsDisplaySelection(DisplayList displays) => this.displays = displays;

    public bool HasNoDisplays => displays.Items.Count == 0;
    public bool HasDisplayChoice => displays.Items.Count > 1;
    public bool HasOneDisplay => displays.Items.Count == 1;
    public bool HasDisplays => displays.Items.Count > 0;

    /// <summary>The display the settings are about: the one chosen, or else the one connected now, or else the first.</summary>
    public DisplayItem? Shown =>
        displays.Items.FirstOrDefault(item => item.Id == chosen)
        ?? displays.Items.FirstOrDefault(item => item.IsConnected)
        ?? displays.Items.FirstOrDefault();

    /// <summary>What the computer knows about the one shown, for the read-outs the list of its displays does not carry.</summary>
    public DisplayStatus? ShownStatus => Shown is { } shown
        ? status.Displays.FirstOrDefault(display => display.Id == shown.Id)
        : null;

    public int ShownIndex
    {
        // -1 when the list is empty, matching no selection.
        get => Shown is { } shown ? displays.Items.IndexOf(shown) : -1;
        set
        {
            // Out-of-range indexes and picking the display already shown are ignored, so an index
            // bounced back from the list control does not pin a choice.
            if (value >= 0 && value < displays.Items.Count && displays.Items[value].Id != Shown?.Id)
            {
                // The choice is kept by id, not index, so it follows the display when the list
                // reorders; if it disappears, Shown falls back to the connected one, then the
                // first.
                chosen = displays.Items[value].Id;
                RaiseShownIfChanged();
            }
        }
    }

    public void Show(ComputerStatus status)
    {
        this.status = status;
        // The counts and index may change with the list even when the shown display stays the
        // same.
        Raise(nameof(HasNoDisplays), nameof(HasDisplayChoice), nameof(HasOneDisplay), nameof(HasDisplays), nameof(ShownIndex));
        RaiseShownIfChanged();
    }

    private void RaiseShownIfChanged()
    {
        // Compared by reference, so a rebuilt item for the same display still raises Shown.
        if (!ReferenceEquals(Shown, lastShown))
        {
            lastShown = Shown;
            Raise(nameof(Shown));
        }
    }
}
