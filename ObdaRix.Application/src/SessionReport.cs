using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>Everything the User can see of one open display at this moment.</summary>
/// <param name="SpeedTest">How the computer's own picture to this display is checking out (LATENCY.md step 2).</param>
/// <param name="EncoderOutcome">Whether the picture can be encoded at the current quality.</param>
/// <param name="Smoothness">What this display is telling this computer about its own picture (LATENCY.md step 6).</param>
/// <param name="WifiStutters">Whether WiFi is spiking now, whatever the path — the other reason to hold back.</param>
/// <param name="Pattern">The computer's own old-picture count rendered the way the display would render it —
/// it <i>is</i> how the display shows; nil only where there is no computer counting to show it from.</param>
/// <param name="ShowsHostPicture">Whether the computer has the display today — the host window is showing
/// right now. False until its picture has actually got through to it; one display at a time.</param>
public sealed record SessionReport(InstallationId Display, string Name, ComputerSessionStatus Status, ResolvedQuality Quality, SpeedTestState SpeedTest, LinkInterface Path, DisplayPanel Panel, EncoderOutcome EncoderOutcome = null!, DisplaySmoothness Smoothness = null!, SmoothnessPattern? Pattern = null, PanelBrightness? Brightness = null, bool WifiStutters = false, DisplayAppVersion Version = null!, EncodingFacts Encoding = null!, DisplayTools Tools = default, VirtualMonitor? Monitor = null, FinishedSmoothness? Shareable = null, bool ShowsHostPicture = false);
