/*
 * A settings view-model for one capture action's shortcut. Show loads the stored shortcut, whether
 * it is taken, and whether the row is enabled. Each edit goes through Store, which hands the new
 * shortcut to SetShortcut, keeps any refusal for Caption and calls changed. The shortcut field
 * itself is replaced only by Show. When no key is set, pendingModifiers holds the chosen modifier
 * set, so a later Record uses it.
 */
using System.Linq;
using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Text;

namespace ObdaRix.Presentation;

/// <summary>One capture action's shortcut, for the settings screen.</summary>
public sealed class CaptureShortcutRowItem : Observable
{
    private readonly CaptureAction action;
    private readonly ScreenshotsText text;
    private readonly ScreenshotSettingsActions actions;
    private readonly Action changed;

    // The modifier set, in the order the dialog offers them.
    private static readonly ShortcutModifiers[] Sets = CaptureShortcutRules.OfferedSets.ToArray();

    private CaptureShortcut? shortcut;
    private ShortcutModifiers pendingModifiers = ShortcutModifiers.Alt | ShortcutModifiers.Control | ShortcutModifiers.Win;
    private bool isTaken;
    private bool isEnabled;
    private bool isRecording;
    private CaptureShortcutRefusal? refusal;

    internal CaptureShortcutRowItem(CaptureAction action, ScreenshotsText text,
        ScreenshotSettingsActions actions, Action changed)
    {
        this.action = action;
        this.text = text;
        this.actions = actions;
        this.changed = changed;
        ModifierOptions = [.. Sets.Select(text.Modifiers)];
    }

    public string Title => text.Action(action);

    public IReadOnlyList<string> ModifierOptions { get; }

    public int ModifierIndex
    {
        // Returns -1 when the current modifiers are not one of the offered sets.
        get => Array.IndexOf(Sets, shortcut?.Modifiers ?? pendingModifiers);
        set
        {
            // Out-of-range values and re-selecting the current set are ignored, so no redundant
            // store happens.
            if (value < 0 || value >= Sets.Length || Sets[value] == (shortcut?.Modifiers ?? pendingModifiers))
            {
                return;
            }

            if (shortcut is { } current)
            {
                // With a key already set, the new modifiers are stored at once. Without a key,
                // only the pending set changes, so the notifications are raised here.
                Store(current with { Modifiers = Sets[value] });
            }
            else
            {
                pendingModifiers = Sets[value];
                refusal = null;
                Raise(nameof(ModifierIndex), nameof(Caption));
            }
        }
    }

    public string KeyText =>
        isRecording ? text.TypeShortcut :
        shortcut is { } keys ? text.KeyName(keys.Key) : text.NoShortcut;

    public string KeyBoxHelp => text.KeyBoxHelp;

    public bool IsEnabled => isEnabled;
    public bool IsRecording => isRecording;

    /// <summary>
    /// Caption checks in order: a refusal first, then a taken shortcut, then the Windows Print
    /// Screen note, and otherwise it is empty.
    /// </summary>
    public string Caption =>
        refusal is { } refused ? text.Refusal(refused) :
        (isTaken && shortcut is { } taken) ? text.Taken(taken) :
        (shortcut is { } held && CaptureShortcutRules.IsWindowsPrintScreen(held)) ? text.WindowsPrintScreen :
        "";

    public void StartRecording()
    {
        // This guard keeps SetKeyBoxRecording(true) from being sent twice or while the row is
        // disabled.
        if (!isEnabled || isRecording)
        {
            return;
        }

        isRecording = true;
        actions.SetKeyBoxRecording(true);
        Raise(nameof(KeyText), nameof(IsRecording));
    }

    public void StopRecording()
    {
        if (!isRecording)
        {
            return;
        }

        isRecording = false;
        actions.SetKeyBoxRecording(false);
        Raise(nameof(KeyText), nameof(IsRecording));
    }

    public void Record(string key)
    {
        StopRecording();
        // The recorded key keeps the current modifiers, or the pending ones if no shortcut exists
        // yet.
        Store(new CaptureShortcut(shortcut?.Modifiers ?? pendingModifiers, key));
    }

    public void Clear()
    {
        StopRecording();
        if (shortcut is { } current)
        {
            // The cleared shortcut's modifiers stay selected, so re-recording reuses them.
            pendingModifiers = current.Modifiers;
        }

        Store(null);
    }

    internal void Show(bool enabled, ScreenshotsState state)
    {
        isEnabled = enabled;
        if (!enabled)
        {
            // Disabling the row also ends any recording in progress, so the key box does not stay
            // in recording mode.
            StopRecording();
        }

        shortcut = state.Shortcuts[action];
        isTaken = state.Taken.Contains(action);
        Raise(nameof(ModifierIndex), nameof(KeyText), nameof(IsEnabled), nameof(Caption));
    }

    private void Store(CaptureShortcut? keys)
    {
        refusal = actions.SetShortcut(action, keys);
        changed();
    }
}
