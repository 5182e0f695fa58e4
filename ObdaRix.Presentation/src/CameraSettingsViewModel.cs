using System.Collections.ObjectModel;
using ObdaRix.Application;
using ObdaRix.Text;

namespace ObdaRix.Presentation;

/// The Camera section: one switch per camera, which of them the display
/// shows, and under each which one it is received from.
public sealed class CameraSettingsViewModel(
    SettingsText text, StatusLines lines, DisplayMedia media, ISettingsStore settings)
{
    /// The cameras of the list, in the order they are listed in: a camera
    /// that comes or goes is given its switch or not.
    public ObservableCollection<CameraSwitch> Switches { get; } = [];

    /// Draws the list as the status facts name it now.
    public void Show(ComputerStatus status)
    {
        var cameras = media.NamedCameras(status);
        // Switches are matched to cameras by installation id, so an existing switch, and any
        // binding to it, survives a refresh; only new cameras get a new switch.
        KeyedItems.Sync(Switches, cameras.Select(entry => entry.Camera.Display).ToList(),
            item => item.Id,
            index => new CameraSwitch(cameras[index].Camera.Display, media, settings));
        // Pairs by order: `Sync` keeps the switches in the cameras' order.
        foreach (var ((name, camera), switch_) in cameras.Zip(Switches))
        {
            // Uses the switch's current choice, so a camera that is on is never said to be not
            // connected.
            var reason = UnavailableReason(camera.Fact, switch_.IsOn);
            switch_.Show(
                title: text.Option(name, reason),
                unavailableReason: reason,
                line: lines.Camera(camera.Fact, name),
                isSettingUp: camera.Fact is CameraFact.SettingUp);
        }
    }

    private string? UnavailableReason(CameraFact fact, bool isOn) => fact switch
    {
        CameraFact.NotConnected when !isOn => text.NotConnectedReason,
        CameraFact.Unavailable { Cause: CameraUnavailableCause.DisplayNeedsUpdate } => text.NeedsUpdateReason,
        CameraFact.Unavailable { Cause: CameraUnavailableCause.NoCamera } => text.NoCameraReason,
        CameraFact.Unavailable { Cause: CameraUnavailableCause.Unsupported } => text.CameraUnsupportedReason,
        _ => null
    };
}
