using ObdaRix.Domain;

namespace ObdaRix.Text;

/// <summary>
/// The Screenshots section: its settings page, the capture actions and their shortcuts, the after-capture choices,
/// and the notices the capture tools show.
/// </summary>
public sealed class ScreenshotsText(TextCatalog text)
{
    /// <summary>The section's page in the Settings menu.</summary>
    public string GroupTitle => text.Get("screenshots.groupTitle");
    /// <summary>
    /// Settings page strings are plain lookups; only the methods below pick keys or fill values.
    /// </summary>
    public string Switch => text.Get("screenshots.switch");
    public string SwitchCaption => text.Get("screenshots.switchCaption");
    public string SaveTo => text.Get("screenshots.saveTo");
    public string FolderOther => text.Get("screenshots.folderOther");
    public string AfterCaptureTitle => text.Get("screenshots.afterCapture");
    public string ShowPointer => text.Get("screenshots.showPointer");
    public string ShowLoupe => text.Get("screenshots.showLoupe");
    public string NoShortcut => text.Get("screenshots.noShortcut");
    public string NoModifier => text.Get("screenshots.noModifier");
    public string KeyBoxHelp => text.Get("screenshots.keyBoxHelp");
    public string TypeShortcut => text.Get("shortcuts.typeShortcut");
    public string ProOnly => text.Get("shortcuts.proOnly");
    public string RestoreDefault => text.Get("shortcuts.restoreDefault");
    public string MenuTitleLocked => text.Get("screenshots.menuTitleLocked");
    public string RestoreLast => text.Get("screenshots.restoreLast");
    public string Close => text.Get("screenshots.close");
    public string Save => text.Get("screenshots.save");
    public string CopyText => text.Get("screenshots.copyText");
    public string Pin => text.Get("screenshots.pin");
    public string Share => text.Get("common.share");
    public string Copy => text.Get("menu.copy");
    public string Copied => text.Get("screenshots.copied");
    public string ShowInExplorer => text.Get("screenshots.showInExplorer");
    public string NoText => text.Get("screenshots.noText");
    public string SaveFailed => text.Get("screenshots.saveFailed");
    public string ClipboardBusy => text.Get("screenshots.clipboardBusy");
    public string PictureFileType => text.Get("screenshots.pictureFileType");
    public string Ok => text.Get("screenshots.ok");
    public string OverlayAccessibility => text.Get("screenshots.overlayAccessibility");
    public string Pinned => text.Get("screenshots.pinned");
    public string Timer => text.Get("screenshots.timer");
    public string TimerStart => text.Get("screenshots.timerStart");

    /// <summary>
    /// Any action other than the four named ones, including an unknown value, maps to the
    /// repeat-area text.
    /// </summary>
    public string Action(CaptureAction action) => text.Get(action switch
    {
        CaptureAction.CaptureArea => "screenshots.captureArea",
        CaptureAction.CaptureScreen => "screenshots.captureScreen",
        CaptureAction.CaptureText => "screenshots.captureText",
        CaptureAction.RecordScreen => "screenshots.recordScreen",
        _ => "screenshots.repeatArea",
    });

    /// <summary>
    /// Fully qualified because the method shares the enum's name; otherwise the name would mean
    /// this method.
    /// </summary>
    public string AfterCapture(AfterCapture choice) => text.Get(choice switch
    {
        ObdaRix.Domain.AfterCapture.CopyAndClose => "screenshots.afterCopy",
        ObdaRix.Domain.AfterCapture.SaveAndClose => "screenshots.afterSave",
        _ => "screenshots.afterShowMarkup",
    });

    /// <summary>
    /// A bare "no modifier" label replaces an empty modifier list; otherwise the wording comes from
    /// the toolbox's shared formatter.
    /// </summary>
    public string Modifiers(ShortcutModifiers modifiers) =>
        modifiers == 0 ? NoModifier : ToolboxText.Modifiers(modifiers);

    /// <summary>One key's own name — most are themselves; PrintScreen gets the language's name for it.</summary>
    public string KeyName(string key) =>
        key == "PrintScreen" ? text.Get("screenshots.printScreenKey") : key;

    /// <summary>The shortcut as one string — "None" when there is none, the key alone when it has no modifier,
    /// otherwise the modifiers and the key joined by "+".</summary>
    public string Shortcut(CaptureShortcut? shortcut) => shortcut switch
    {
        null => NoShortcut,
        { Modifiers: 0 } s => KeyName(s.Key),
        { } s => $"{ToolboxText.Modifiers(s.Modifiers)}+{KeyName(s.Key)}",
    };

    /// <summary>A menu item's line — its title, and the shortcut after a tab when there is one.</summary>
    public string WithShortcut(string title, CaptureShortcut? shortcut) => shortcut is not null ? $"{title}\t{Shortcut(shortcut)}" : title;

    /// <summary>Why the shortcut box refused what was typed.</summary>
    public string Refusal(CaptureShortcutRefusal refusal) => text.Get(refusal == CaptureShortcutRefusal.NoModifierKeys
        ? "screenshots.noModifierKeys"
        : "shortcuts.sameAsOther");
    public string WindowsPrintScreen => text.Get("screenshots.windowsPrintScreen");
    /// <summary>
    /// The shortcut is formatted the same way as elsewhere, so the notice shows the combination
    /// exactly as the box does.
    /// </summary>
    public string Taken(CaptureShortcut shortcut) => text.Format("shortcuts.taken", Shortcut(shortcut));
    /// <summary>
    /// Width goes to the first placeholder and height to the second.
    /// </summary>
    public string SizeLabel(int width, int height) => text.Format("format.size", width, height);
    public string TimerSeconds(int seconds) => text.Format("screenshots.timerSeconds", seconds);
    public string SavedTo(string folder) => text.Format("screenshots.savedTo", folder);
    public string FolderMissing(string folder) => text.Format("screenshots.folderMissing", folder);
    /// <summary>
    /// Only the first line of the copied text is passed, keeping the notice short.
    /// </summary>
    public string TextCopied(string firstLine) => text.Format("screenshots.textCopied", firstLine);
    public string HelpWithKey(string name, string keys) => text.Format("format.dashed", name, keys);

    /// <summary>A fresh screenshot's file name, from its date and its time.</summary>
    public string FileName(System.DateTime time) => text.Format("screenshots.fileNameScreenshotWindows",
        ScreenshotFileName.DatePart(time), ScreenshotFileName.TimePart(time));
}
