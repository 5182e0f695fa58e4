using ObdaRix.Application;
using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>
/// The stored settings the screenshots feature declares, and the wire tokens the
/// desktop app writes them with.
/// </summary>
public static class ScreenshotSettings
{
    /// <summary>Whether the capture hot keys are active, one flag for both.</summary>
    public static readonly SettingKey<bool> Enabled = new("screenshots.enabled", true);

    /// <summary>The chosen screenshot folder; empty to use the desktop folder.</summary>
    public static readonly SettingKey<string> SaveFolder = new("screenshots.saveFolder", "");

    /// <summary>What happens after a region is captured, as a wire token.</summary>
    public static readonly SettingKey<string> AfterCaptureKey =
        new("screenshots.afterCapture", "openEditor");

    /// <summary>Whether a capture draws the pointer over its picture.</summary>
    public static readonly SettingKey<bool> ShowsPointer = new("screenshots.showsPointer", true);

    /// <summary>Whether a captured picture carries a magnifier.</summary>
    public static readonly SettingKey<bool> ShowsLoupe = new("screenshots.showsLoupe", false);

    /// <summary>Whether a recording includes the input the desktop's primary microphone listens to.</summary>
    public static readonly SettingKey<bool> RecordsMicrophone = new("screenshots.recordsMicrophone", false);

    /// <summary>Whether a recording includes the sounds the computer plays.</summary>
    public static readonly SettingKey<bool> RecordsComputerSound =
        new("screenshots.recordsComputerSound", false);

    /// <summary>What a finished recording becomes, as a wire token.</summary>
    public static readonly SettingKey<string> RecordingFormat =
        new("screenshots.recordingFormat", "video");

    /// <summary>
    /// The recording microphone the user picked from the enumeration the recording
    /// screen shows; empty while the desktop chooses the primary one.
    /// </summary>
    public static readonly SettingKey<string> RecordingMicrophone =
        new("screenshots.recordingMicrophone", "");

    /// <summary>The colour the editor's mark tools draw in, as a wire token.</summary>
    public static readonly SettingKey<string> MarkColour = new("screenshots.markColour", "red");

    /// <summary>The stroke width the editor's shape and freehand pen tools draw in, as a wire token.</summary>
    public static readonly SettingKey<string> MarkSize = new("screenshots.markSize", "medium");

    /// <summary>The shape the Shape pen draws, as a wire token.</summary>
    public static readonly SettingKey<string> ShapeTool = new("screenshots.shapeTool", "rectangle");

    /// <summary>The look the editor's text marks start in, as a wire token.</summary>
    public static readonly SettingKey<string> TextLook = new("screenshots.textLook", "plain");

    /// <summary>The delayed screenshot's countdown in seconds.</summary>
    public static readonly SettingKey<int> TimerSeconds = new("screenshots.timerSeconds", 5);

    /// <summary>Each action's hot key combination, by action.</summary>
    static readonly Dictionary<CaptureAction, SettingKey<string>> ShortcutKeys = new()
    {
        [CaptureAction.CaptureArea] =
            new("screenshots.captureAreaKeys", CaptureShortcut.CaptureAreaDefault.Stored),
        [CaptureAction.CaptureScreen] = new("screenshots.captureScreenKeys", ""),
        [CaptureAction.CaptureText] = new("screenshots.captureTextKeys", ""),
        [CaptureAction.RecordScreen] =
            new("screenshots.recordKeys", CaptureShortcut.RecordScreenDefault.Stored),
        [CaptureAction.RepeatLastArea] = new("screenshots.repeatAreaKeys", ""),
    };

    /// <summary>The hot-key store key holding an action's shortcut.</summary>
    public static SettingKey<string> Shortcut(CaptureAction action) => ShortcutKeys[action];

    /// <summary>Every setting name the feature declares, for bulk reads.</summary>
    public static IEnumerable<string> Names =>
        new[]
        {
            Enabled.Name,
            SaveFolder.Name,
            AfterCaptureKey.Name,
            ShowsPointer.Name,
            ShowsLoupe.Name,
            RecordsMicrophone.Name,
            RecordsComputerSound.Name,
            RecordingFormat.Name,
            RecordingMicrophone.Name,
            MarkColour.Name,
            MarkSize.Name,
            ShapeTool.Name,
            TextLook.Name,
            TimerSeconds.Name,
        }.Concat(ShortcutKeys.Values.Select(key => key.Name));

    /// <summary>The wire token an after-capture choice is stored under.</summary>
    /// <param name="value">The choice.</param>
    public static string Token(AfterCapture value) => value switch
    {
        Domain.AfterCapture.CopyAndClose => "copyAndClose",
        Domain.AfterCapture.SaveAndClose => "saveAndClose",
        _ => "openEditor",
    };

    /// <summary>Reads a stored after-capture token, <c>openEditor</c> when nothing is.</summary>
    /// <param name="token">The stored value.</param>
    public static AfterCapture ParseAfterCapture(string token) => token switch
    {
        "copyAndClose" => Domain.AfterCapture.CopyAndClose,
        "saveAndClose" => Domain.AfterCapture.SaveAndClose,
        _ => Domain.AfterCapture.OpenEditor,
    };
}
