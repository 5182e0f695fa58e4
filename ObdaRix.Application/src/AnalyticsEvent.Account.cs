/*
 * Declares account, sign-in, camera, sound and licence analytics events as sealed records nested
 * in AnalyticsEvent, each deriving from it; positional records carry their data as init-only
 * properties, while parameterless ones record only that the event happened.
 */
using System;

using ObdaRix.Domain;


namespace ObdaRix.Application;

public abstract partial record AnalyticsEvent
{
    /// <summary>
    /// Records compare by value, so two SignInFailed events with the same Method and Failure are
    /// equal.
    /// </summary>
    public sealed record SignInFailed(SignInMethod Method,
                                      SignInFailure Failure) : AnalyticsEvent;


    public sealed record SignedIn(SignInMethod Method,
                                  Boolean IsNewAccount) : AnalyticsEvent;

    public sealed record PictureTimeUsedUp : AnalyticsEvent;
    public sealed record SignedOut : AnalyticsEvent;
    public sealed record TrustReset(TrustResetScope Scope) : AnalyticsEvent;

    public sealed record CameraUnavailable(CameraUnavailableCause Cause) : AnalyticsEvent;
    public sealed record CameraStarted(LinkKind Link) : AnalyticsEvent;

    public sealed partial record SoundUnavailable : AnalyticsEvent;

    public sealed record SignedOutByDeviceLimit(Int32 Limit) : AnalyticsEvent;
    public sealed record LicenceConfirmed : AnalyticsEvent;
}
