/*
 * Gathers every command the display screens can issue into one immutable record of delegates, so
 * views call actions without holding the session object. Of builds the record from a
 * ComputerSessions instance, binding each field to the matching member of that instance or of its
 * GraphicsCards object. The one wrapped entry is GraphicsCards, which moves the card listing onto
 * the thread pool.
 */
using ObdaRix.Application;
using ObdaRix.Domain;
namespace ObdaRix.Presentation;

/// <summary>
/// As a record, equality compares every delegate field, and delegates compare equal only when they
/// share target and method.
/// </summary>
public sealed record DisplayActions(
    Action<InstallationId> Connect,
    Action<InstallationId> Disconnect,
    Action<InstallationId, QualityChoice> ChooseQuality,
    Action<InstallationId> TestConnection,
    Action<InstallationId> CancelSpeedTest,
    Action<InstallationId> Forget,
    Action<InstallationId> TrustAgain,
    Func<Task> ForgetTrustedDisplays,
    Action<InstallationId, EncoderPreference> ChooseEncoder,
    Action<InstallationId, bool> ChooseFullColour,
    Action<InstallationId, PanelBrightness> ChooseBrightness,
    Action<bool> ShowStatisticsOverlay,
    Action<InstallationId, Func<LinkPreferences, LinkPreferences>> ChangeLinkPreferences,
    Func<bool, Task> ChangeEncryption,
    Action<InstallationId, FrameRateCap> ChooseFrameRateCap,
    Action<InstallationId, BitRate?> ChooseBitRateLimit,
    Action<InstallationId, bool> ChooseLowLatency,
    Action<InstallationId, bool> ChooseKeepsMotionSmooth,
    Func<InstallationId, Task> ResetAdvanced,
    // Reading the graphics cards is a little slow, so it happens off the
    // interface thread.
    Func<Task<IReadOnlyList<Gpu>>> GraphicsCards,
    Action<string> ChooseGraphicsCard,
    Func<Task> ResetAllSettings,
    // Keeps the obdarix's picture on while the setup pages are open.
    Action<bool> HoldPictureForSetup,
    Action<InstallationId> UseCable,
    Action<InstallationId, bool> ChooseKeyboardMouse)
{
    /// <summary>
    /// Method groups fix their target when Of runs, so ChooseGraphicsCard stays bound to whatever
    /// sessions.GraphicsCards returned at that moment. The GraphicsCards lambda reads that property
    /// again on every call, and Task.Run gives the caller a task that completes with the listing.
    /// </summary>
    public static DisplayActions Of(ComputerSessions sessions) => new(
        Connect: sessions.Connect,
        Disconnect: sessions.Disconnect,
        ChooseQuality: sessions.ChooseQuality,
        TestConnection: sessions.TestConnection,
        CancelSpeedTest: sessions.CancelSpeedTest,
        Forget: sessions.Forget,
        TrustAgain: sessions.TrustAgain,
        ForgetTrustedDisplays: sessions.ForgetTrustedDisplays,
        ChooseEncoder: sessions.ChooseEncoder,
        ChooseFullColour: sessions.ChooseFullColour,
        ChooseBrightness: sessions.ChooseBrightness,
        ShowStatisticsOverlay: sessions.ShowStatisticsOverlay,
        ChangeLinkPreferences: sessions.ChangeLinkPreferences,
        ChangeEncryption: sessions.ChangeEncryption,
        ChooseFrameRateCap: sessions.ChooseFrameRateCap,
        ChooseBitRateLimit: sessions.ChooseBitRateLimit,
        ChooseLowLatency: sessions.ChooseLowLatency,
        ChooseKeepsMotionSmooth: sessions.ChooseKeepsMotionSmooth,
        ResetAdvanced: sessions.ResetAdvanced,
        GraphicsCards: () => Task.Run(() => sessions.GraphicsCards.Listing()),
        ChooseGraphicsCard: sessions.GraphicsCards.Choose,
        ResetAllSettings: sessions.ResetAllSettings,
        HoldPictureForSetup: sessions.HoldPictureForSetup,
        UseCable: sessions.UseCable,
        ChooseKeyboardMouse: sessions.ChooseKeyboardMouse);

}
