using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ObdaRix.Application;
using ObdaRix.Domain;

namespace ObdaRix.Presentation;

/// <summary>
/// What the display window works with.
///
/// Each field is a bundle: some actions, or the latest word about the
/// displays, or both. The constructor takes all seven.
/// </summary>
public sealed record DisplayServices(Words Words,
                                     StatusLines Lines,
                                     DisplayActions Actions,
                                     ISettingsStore Settings,
                                     DisplayMedia Media,
                                     StreamReadouts Readouts,
                                     SmoothnessActions Smoothness);

/// <summary>
/// The media this computer can show, and the two moves made about them.
/// </summary>
public sealed class DisplayMedia
{
    private Action<InstallationId, bool> chooseSound;
    private Action<InstallationId, bool> chooseCamera;

    public DisplayMedia(Action<InstallationId, bool> chooseSound, Action<InstallationId, bool> chooseCamera)
    {
        this.chooseSound = chooseSound;
        this.chooseCamera = chooseCamera;
        // Both lists start empty so NamedSounds and NamedCameras can run before any display has
        // reported.
        Sounds = Array.Empty<DisplaySound>();
        Cameras = Array.Empty<DisplayCamera>();
    }

    /// <summary>
    /// What each display reported it can play.
    /// </summary>
    public IReadOnlyList<DisplaySound> Sounds { get; set; }

    /// <summary>
    /// What each display reported it can capture.
    /// </summary>
    public IReadOnlyList<DisplayCamera> Cameras { get; set; }

    /// <summary>
    /// Hands the choice straight to the action given at construction; this class keeps no record of
    /// what was chosen.
    /// </summary>
    public void ChooseSound(InstallationId display, bool on) => chooseSound(display, on);

    public void ChooseCamera(InstallationId display, bool on) => chooseCamera(display, on);

    // Each paired with the name of the display that reported it: a
    // display no longer listed in the status contributes nothing.

    public IReadOnlyList<(string Display, DisplaySound Sound)> NamedSounds(ComputerStatus status) => Named(status, Sounds, sound => sound.Display);

    public IReadOnlyList<(string Display, DisplayCamera Camera)> NamedCameras(ComputerStatus status) => Named(status, Cameras, camera => camera.Display);

    /// <summary>
    /// Walks the status's displays in their own order and, for each, keeps the reports whose
    /// display matches its id, so the result follows the status order rather than the report order.
    /// A report whose display is absent from the status is dropped. A display with several matching
    /// reports appears once per report, and with an empty status or empty reports the list is
    /// empty.
    /// </summary>
    private static List<(string Display, T Report)> Named<T>(ComputerStatus status, IReadOnlyList<T> reports, Func<T, InstallationId> displayOf) => status.Displays.SelectMany(display => reports.Where(report => displayOf(report) == display.Id).Select(report => (display.Name, report))).ToList();
}

/// <summary>
/// What each display reported, that it is playing.
/// </summary>
public sealed class StreamReadouts
{
    /// <summary>
    /// Replaced as a whole by whoever sets it rather than edited in place; a display missing from
    /// it has no readout yet.
    /// </summary>
    public IReadOnlyDictionary<InstallationId, StreamReadout> Current { get; set; }
        = new Dictionary<InstallationId, StreamReadout>();
}

/// <summary>
/// What this computer can say to ObdaRix's account.
/// </summary>
public sealed record AccountActions(Func<string, CancellationToken, Task<CodeRequestOutcome>> RequestCode,
                                    Func<string, string, CancellationToken, Task<SignInRefusal>> VerifyCode,
                                    Func<SignInMethod, Action, CancellationToken, Task<SignInRefusal>> SignInWithProvider,
                                    Func<CancellationToken, Task<EntitlementRefresh>> Refresh,
                                    Func<CancellationToken, Task<EntitlementRefresh>> VerifyPurchase,
                                    Func<CancellationToken, Task<ManageOutcome>> Manage,
                                    Func<ProUpgradeEntryPoint, CancellationToken, Task<CheckoutOutcome>> Upgrade,
                                    Action SignOut,
                                    Func<EntitlementSnapshot> Snapshot,
                                    Func<AccountIdentity> Identity,
                                    Func<int?> DeviceLimitSignOut,
                                    Action ProPageShown,
                                    Action PaywallShown,
                                    Action<PaywallChoice> PaywallChose)
{
    /// <summary>
    /// Each account member is passed as a method group, bound to this account instance. Identity
    /// and DeviceLimitSignOut are wrapped in lambdas so they are read on every call instead of once
    /// here. The snapshot comes from the caller rather than the account.
    /// </summary>
    public static AccountActions Of(AccountUseCases account, Func<EntitlementSnapshot> snapshot)
        => new(account.RequestCodeAsync,
               account.VerifyCodeAsync,
               account.SignInWithProviderAsync,
               account.RefreshAsync,
               account.VerifyPurchaseAsync,
               account.ManageAsync,
               account.UpgradeAsync,
               account.SignOut,
               snapshot,
               () => account.Identity,
               () => account.DeviceLimitSignOut,
               account.ProPageShown,
               account.PaywallShown,
               account.PaywallChose);
}
