/*
 * A button that records one key into the shortcut row bound to Row. Clicking it starts recording
 * and losing focus stops it. While the row is recording, Escape ends recording, Back or Delete
 * clears the shortcut, and a letter, digit, F1–F24 or Print Screen is recorded as a key name. Any
 * other key is left unhandled. Print Screen is read on KeyUp as well, because Take checks for
 * itself whether recording is on.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using VirtualKey = global::Windows.System.VirtualKey;

namespace ObdaRix.Presentation;

/// <summary>A bordered capture that records a key into a shortcut row.</summary>
public sealed class CaptureKeyBox : Button
{
    public static readonly DependencyProperty RowProperty =
        DependencyProperty.Register(nameof(Row), typeof(CaptureShortcutRowItem), typeof(CaptureKeyBox), new(null));

    public CaptureKeyBox()
    {
        Click += (_, _) => Row?.StartRecording();
        LostFocus += (_, _) => Row?.StopRecording();

        // Print Screen is taken on KeyUp.
        KeyUp += (_, args) => args.Handled = args.Key is VirtualKey.Snapshot && Take(args.Key);
    }

    public CaptureShortcutRowItem Row
    {
        get => (CaptureShortcutRowItem)GetValue(RowProperty);
        set => SetValue(RowProperty, value);
    }

    protected override void OnPreviewKeyDown(KeyRoutedEventArgs e)
    {
        if (Row is { IsRecording: true } row)
        {
            // Handled is set only while recording. Take returns false for a key that KeyName
            // cannot name, so that key keeps routing.
            e.Handled = e.Key switch
            {
                VirtualKey.Escape => Stop(row),
                VirtualKey.Back or VirtualKey.Delete => Clear(row),
                _ => Take(e.Key),
            };
        }

        base.OnPreviewKeyDown(e);
    }

    /// <summary>
    /// Letters and digits turn their enum value straight into a character, so A (65) gives "A". F
    /// keys are counted from F1, so F5 gives 5 - 1 + 1 = "F5".
    /// </summary>
    internal static string? KeyName(VirtualKey key) => key switch
    {
        >= VirtualKey.A and <= VirtualKey.Z
            or >= VirtualKey.Number0 and <= VirtualKey.Number9 => ((char)(int)key).ToString(),
        >= VirtualKey.F1 and <= VirtualKey.F24 => $"F{(int)key - (int)VirtualKey.F1 + 1}",
        VirtualKey.Snapshot => "PrintScreen",
        _ => null,
    };

    private static bool Stop(CaptureShortcutRowItem row)
    {
        row.StopRecording();
        return true;
    }

    private static bool Clear(CaptureShortcutRowItem row)
    {
        row.Clear();
        return true;
    }

    private bool Take(VirtualKey key)
    {
        // The KeyUp path reaches here without a recording check, so this test is what stops Print
        // Screen from recording while idle.
        if (Row is not { IsRecording: true } row || KeyName(key) is not { } name)
        {
            return false;
        }

        row.Record(name);
        return true;
    }
}
