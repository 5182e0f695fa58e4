/*
 * Declares the application layer's fixed value sets as plain enumerations with no logic. Every
 * type except PenState takes implicit values counting up from 0 in declaration order, so each
 * type's first member is its default value. SessionStage, SessionTimer and SpeedTestPurpose are
 * internal to this assembly; the rest are public. The types named ...Bucket split a quantity into
 * coarse ordered bands. PenState is the one bit-flag set whose members can be combined.
 */
using System;

namespace ObdaRix.Application;

/// <summary>
/// Values run 0 to 5 in the order shown, so comparing two buckets numerically follows their
/// declared order; for example From15To30Milliseconds is 2 and AtLeast120Milliseconds is 5.
/// </summary>
public enum LatencyBucket
{
    Under8Milliseconds,
    From8To15Milliseconds,
    From15To30Milliseconds,
    From30To60Milliseconds,
    From60To120Milliseconds,
    AtLeast120Milliseconds
}

public enum LicenceTier
{
    Standard,
    Pro
}

/// <summary>
/// Uses the same ascending layout as LatencyBucket: Under25Megabits is 0 and AtLeast10Gigabits is
/// 5.
/// </summary>
public enum LinkSpeedBucket
{
    Under25Megabits,
    From25To100Megabits,
    From100To300Megabits,
    From300MegabitsTo1Gigabit,
    From1To10Gigabits,
    AtLeast10Gigabits
}

/// <summary>
/// Error is 0 and Debug is 3, so the underlying value grows from Error through Warning and Info to
/// Debug. An unset LogLevel is Error.
/// </summary>
public enum LogLevel
{
    Error,
    Warning,
    Info,
    Debug
}

public enum LogVerbosity
{
    Standard,
    Detailed
}

public enum MediaChannel
{
    Sound,
    Camera
}

public enum PaywallChoice
{
    Buy,
    AlreadyPurchased,
    NotNow
}

/// <summary>
/// None is 0, which is also the value an unassigned field of this type holds.
/// </summary>
public enum PeerCountBucket
{
    None,
    One,
    Two,
    ThreeOrMore
}

/// <summary>
/// Each member is a distinct power of two, so one value can hold several states at once; for
/// example InRange | InContact | Barrel is 7. Because None is 0, HasFlag(PenState.None) is true for
/// every value.
/// </summary>
[Flags]
public enum PenState
{
    None = 0,
    InRange = 1,
    InContact = 2,
    Barrel = 4,
    Eraser = 8,
    Cancelled = 16
}

public enum PointerButton
{
    Primary,
    Secondary,
    Middle,
    Back,
    Forward
}

public enum ProFeatureState
{
    Allowed,
    Upgradable,
    Locked
}

public enum ProMenuItem
{
    MoveWindow,
    SnapWindow,
    PictureInPicture,
    DesktopControl,
    Workspace,
    ShowPro
}

public enum ProMenuSource
{
    Menu,
    Shortcut
}

public enum ProUpgradeEntryPoint
{
    AccountTab,
    Toolbox,
    ProIntroduction
}

public enum PurchaseEntryPoint
{
    StatusMenuTrialLine,
    AccountTab,
    Paywall
}

public enum QualityChangeCause
{
    UserChoice,
    FollowedRecommendation,
    LinkLimit
}

public enum RecordingSource
{
    Area,
    Window,
    Screen
}

public enum ReviewPromptStep
{
    Hidden,
    Asking,
    Liked,
    NotLiked
}

public enum ScreenshotSwitch
{
    Enabled,
    ShowsPointer
}

public enum SealMode
{
    None,
    ControlOnly,
    All
}

public enum SecureReadStatus
{
    Found,
    Absent,
    Unreadable
}

public enum SessionEnd
{
    SignOut,
    Shutdown,
    Restart,
    AppClosed
}

public enum SessionLengthBucket
{
    UnderOneMinute,
    OneToFiveMinutes,
    FiveToThirtyMinutes,
    ThirtyMinutesToTwoHours,
    TwoToEightHours,
    OverEightHours
}

/// <summary>
/// Idle is declared first, so default(SessionStage) is Idle.
/// </summary>
internal enum SessionStage
{
    Idle,
    Searching,
    Dialing,
    Greeting,
    Measuring,
    Held,
    StartingPicture,
    Streaming
}

/// <summary>
/// Twenty members numbered 0 to 19 in the order shown; inserting or reordering members shifts the
/// number of every later member.
/// </summary>
internal enum SessionTimer
{
    Search,
    DialDeadline,
    Redial,
    GreetingDeadline,
    Beat,
    Grace,
    CaptureRecovery,
    PanelChange,
    SpeedTest,
    SpeedTestStep,
    PersonTestWait,
    PathDeadline,
    Away,
    Smoothness,
    Brightness,
    MonitorArrival,
    EncoderRecheck,
    Activity,
    HostRelease,
    HelperAnswer
}

public enum SettingsResetScope
{
    AdvancedDefaults,
    AllSettings
}

public enum ShareBucket
{
    None,
    UnderTenPercent,
    TenToFiftyPercent,
    OverFiftyPercent
}

public enum SignInFailure
{
    NotAnEmail,
    WrongCode,
    CodeExpired,
    TooManyAttempts,
    Offline,
    ServiceUnavailable,
    ProviderCancelled,
    ProviderFailed,
    DeviceLimitReached
}

public enum SignInMethod
{
    Email,
    Apple,
    Google
}

public enum SmoothnessStopReason
{
    StoppedByUser,
    PictureLost,
    StreamChanged,
    PatternNotShown,
    Mirrored,
    NothingMeasured
}

public enum SoundOutputClass
{
    BuiltIn,
    Headphones,
    Bluetooth,
    AirPlay,
    DisplayCable,
    Usb,
    Other
}

public enum SpeedTestFailure
{
    Unreachable,
    Interrupted,
    Cancelled
}

internal enum SpeedTestPurpose
{
    SessionTest,
    Confirmation,
    PersonTest,
    PathTest
}

public enum SpeedTestSendOutcome
{
    Sent,
    Cancelled,
    Failed
}

public enum SyncRootFailure
{
    Offline,
    Refused,
    Failed,
    Cancelled,
    CancelledByPerson,
    NotFound,
    Moved,
    Changed,
    Exists,
    Conflict,
    Denied,
    NoSpace,
    TooLarge,
    Invalid
}

public enum TileLayerReason
{
    Adopted,
    RasterNotLimited,
    NotOffered,
    LinkTooSlow,
    ComputerTooSlow,
    ManualCodec,
    ManualBc7,
    FullNotCarried,
    VideoNotHevc,
    LevelNotLow,
    FullColour
}

public enum TileMode
{
    None,
    Overlay,
    OverlaySkip,
    Whole,
    OverlayYielding
}

public enum TransfersWindowTrigger
{
    Menu,
    Automatic
}

public enum TrustResetScope
{
    One,
    All
}

/// <summary>
/// NotChecked is declared first, so it is the value of default(UpdateStatus).
/// </summary>
public enum UpdateStatus
{
    NotChecked,
    Checking,
    UpToDate,
    Found,
    Failed,
    Disabled
}

public enum WaitBucket
{
    UnderOneSecond,
    OneToThreeSeconds,
    ThreeToFiveSeconds,
    FiveToTenSeconds,
    TenToThirtySeconds,
    OverThirtySeconds
}

/// <summary>
/// Five bands with values 0 to 4, starting from None.
/// </summary>
public enum WindowCountBucket
{
    None,
    One,
    UpToFive,
    UpToTwenty,
    MoreThanTwenty
}

public enum WindowRefusal
{
    NoWindow,
    Desktop,
    Hidden,
    Minimised
}

public enum WorkspaceOutcome
{
    Complete,
    Partial,
    Empty
}

public enum WorkspaceSource
{
    Key,
    Menu,
    Settings
}
