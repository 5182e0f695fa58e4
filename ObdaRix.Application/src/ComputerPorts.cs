/*
 * Gathers the services the application needs from the computer into one immutable record, so they
 * travel together; the first seventeen must be given and the last eight may be left null.
 */
using System;

namespace ObdaRix.Application;

/// <summary>
/// Callers that omit an optional port get null, so code that uses Keys, TextFocus, DisplayHardware
/// or the others must check for null before calling it.
/// </summary>
public sealed record ComputerPorts(
    IClock Clock,
    IDisplayConnections Connections,
    IPictureStreams Streams,
    ISpeedTestSender SpeedTests,
    IVirtualMonitors Monitors,
    ICursorWatch Cursors,
    IEncoderCapabilities Encoders,
    IDisplayDiscovery Discovery,
    ILinkFacts Links,
    ISettingsStore Settings,
    ISecureStore SecureStore,
    IKnownDisplays KnownDisplays,
    IAnalyticsRecorder Analytics,
    ILog Log,
    IInputPoster Input,
    IDesktopLayout Layout,
    IProcessUsage Usage,
    IKeyInjector? Keys = null,
    ITextFocusWatch? TextFocus = null,
    Func<string>? DisplayHardware = null,
    IConsoleHost? ConsoleHost = null,
    IWifiProfiles? WifiProfiles = null,
    IMonitorBounds? ConsoleBounds = null,
    IScreenWaker? ScreenWaker = null,
    IHostService? HostService = null)
{
    // The bounds the console pointer may travel across: the layout when there
    // is one, the console bounds otherwise.
    public IMonitorBounds InputBounds => Layout ?? ConsoleBounds;
}
