using System.Globalization;

using ObdaRix.Domain;

namespace ObdaRix.Text;

/// <summary>
/// The text of adding a display: the window that walks you through it,
/// finding and connecting the displays, and testing how fast they connect.
/// </summary>
public sealed class OnboardingText(TextCatalog text)
{

    // The window that adds a display.
    public string WelcomeTitle => text.Get("win.onboarding.welcomeTitle");
    public string WelcomeMessage => text.Get("win.onboarding.welcomeMessage");

    public string ChooseTitle => text.Get("win.onboarding.findTitle");
    public string LookingMessage => text.Get("win.connect.lookingMessage");
    public string LookingForAnother => text.Get("win.connect.lookingForAnother");

    public string SameLinkTip => text.Get("connect.sameLinkTip");

    public string TestDuration => text.Get("speedTest.duration");
    public string InterruptedMessage => text.Get("speedTest.interruptedMessage");
    public string TestNow => text.Get("common.testNow");

    /// <summary>
    /// The button to run the speed test again.
    /// </summary>
    public string TestAgain => text.Get("common.testAgain");

    public string TestAgainLink => text.Get("speedTest.testAgainLink");
    public string NotNow => text.Get("common.notNow");

    // The closing note adding one ends on - camera switch-on rides the same
    // closing slide, not a separate window.
    public string CameraMessage => text.Get("win.onboarding.cameraMessage");

    /// <summary>
    /// Asking to show the computer's camera on the display.
    /// </summary>
    public string TurnOnCamera => text.Get("onboarding.camera.turnOn");

    /// <summary>
    /// What the closing note says while the camera is being set up.
    /// </summary>
    public string CameraSettingUp => text.Get("camera.settingUp");
    public string DoneMessage => text.Get("win.onboarding.doneMessage");

    /// <summary>
    /// Saying the computer's camera stays off - the prompt's other answer,
    /// on the same closing slide.
    /// </summary>
    public string SetUpLater => text.Get("onboarding.later.setUpLater");
    public string LaterDoneTitle => text.Get("win.onboarding.laterDoneTitle");
    public string LaterDoneMessage => text.Get("win.onboarding.laterDoneMessage");
    public string OpenAtSignIn => text.Get("win.onboarding.openAtSignIn");
    public string ArrangeDisplays => text.Get("common.arrangeDisplays");

    public string Continue => text.Get("common.continue");
    public string Back => text.Get("common.back");
    public string Done => text.Get("common.done");

    // The messages that name the display being added.
    public string AlreadyConnected(string displayName) =>
        text.Format("connect.alreadyConnected", displayName);

    public string NotTestedMessage(string displayName) =>
        text.Format("speedTest.touchNotTestedMessage", displayName);

    public string Awake(string displayName) => text.Format("speedTest.touchAwake", displayName);

    /// <summary>
    /// The camera switch-on's window title, naming the display.
    /// </summary>
    public string CameraTitle(string displayName) => text.Format("onboarding.camera.title", displayName);

    // What the window says before, while, and after the camera is switched on.
    public string AllowCameraOn(string displayName) => text.Format("camera.allowOnDisplay", displayName);
    public string CameraReady(string displayName) => text.Format("camera.ready", displayName);
    public string CameraWhenConnected(string displayName) => text.Format("camera.worksWhenConnected", displayName);
    public string CameraDenied(string displayName) => text.Format("camera.denied", displayName);
    public string CameraSuspended(string displayName) => text.Format("camera.suspended", displayName);
    public string CameraFailed(string displayName) => text.Format("camera.failed", displayName);
    public string NoCamera(string displayName) => text.Format("camera.noCamera", displayName);
    public string CameraUnsupported(string displayName) => text.Format("camera.unsupported", displayName);
    public string CameraNeedsUpdate(string displayName) => text.Format("camera.displayNeedsUpdate", displayName);

    /// <summary>
    /// The closing slide's title once the display is added, naming it.
    /// </summary>
    public string DoneTitle(string displayName) => text.Format("onboarding.doneAddedTitle", displayName);

    /// <summary>
    /// How a display's link is spoken of - megabits per second below a
    /// thousand and gigabits at and above it.
    /// </summary>
    public string Speed(BitRate rate)
    {
        // Negative rates are raised to zero first. The switch to gigabits looks at the rounded
        // megabits, so 999.6 is shown as 1 gigabit and not as 1000 megabits, while 999.4 stays in
        // megabits.
        var megabits = Math.Max(0.0, rate.Megabits);
        return Math.Round(megabits) >= 1000
            ? text.Decimal(megabits / 1000, "unit.gigabits")
            : text.Decimal(megabits, "unit.megabits");
    }

    /// <summary>
    /// How long a touch takes to reach the computer - one decimal place
    /// below a millisecond and a whole number of milliseconds above.
    /// </summary>
    public string Delay(TimeSpan delay)
    {
        // Negative delays count as zero. Anything below one millisecond keeps one decimal, so 0.46
        // shows as "0.5"; from one millisecond up the value is rounded to a whole number, so 1.4
        // shows as "1". The digits use the current culture's decimal mark.
        var milliseconds = Math.Max(0.0, delay.TotalMilliseconds);
        return text.Spaced(
            milliseconds.ToString(milliseconds < 1 ? "0.0" : "0", CultureInfo.CurrentCulture),
            "unit.milliseconds");
    }
}
