using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>
/// One display the WORKSPACE window can occupy (value equality) (CTX-DISPLAY,
/// INV-WS-23). The supervisor enumerates the attached monitors and sends
/// every virtual one setup has granted as a <see cref="GrantedMonitor"/>
/// (<seealso cref="WorkspaceScreens.FromGrants"/>); the original display and the workspace window's own
/// display also appear, when attached, without a
/// <see cref="VirtualMonitorId"/> — the warp exemption (DEC-WS-18) applies only to virtual
/// ones. The listed order is the cycle order (INV-WS-24).
/// </summary>
/// <param name="Area">The display's work area.</param>
/// <param name="Monitor">The virtual monitor's id, or <c>null</c> for the original and window displays.</param>
/// <param name="DevicePath">The display's device path (INV-WS-17).</param>
/// <param name="Name">The display's name, for diagnostic logging.</param>
public sealed record WorkspaceScreen(
    MonitorArea Area,
    VirtualMonitorId? Monitor,
    string DevicePath,
    string Name);
