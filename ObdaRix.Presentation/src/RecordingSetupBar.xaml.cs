/*
 * Shows a floating acrylic window where the user picks video or GIF, whether to record microphone
 * and computer sound, and which microphone to use, starting from the given RecordingOptions. The
 * caller reads the choices back through the public properties and MicrophoneId, and gets the
 * record and cancel callbacks; closing the window also runs cancel. When shown content may change
 * the window's size, changedSize tells the owner, though some paths hold it back until Root has
 * loaded. ShowMicrophones can replace the microphone list later and keeps the current MicrophoneId
 * selected where it still matches.
 */
#pragma warning disable CA1416

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Text;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObdaRix.Presentation;

public sealed partial class RecordingSetupBar : Window
{
    /// <summary>
    /// ShowFormat runs before the toggles are set from options, so ShowSource runs again afterwards
    /// to match the final microphone state.
    /// </summary>
    public RecordingSetupBar(RecordingText text, RecordingControlsText controls, RecordingOptions options, IReadOnlyList<MicrophoneSource> microphones, Func<bool> microphoneAllowed, Action cancel, Action record, Action changedSize)
    {
        Text = text;
        Controls = controls;
        MicrophoneId = options.MicrophoneId;
        this.microphoneAllowed = microphoneAllowed;
        this.cancel = cancel;
        this.record = record;
        this.changedSize = changedSize;
        InitializeComponent();
        WindowSetup.ReleaseBindingsOnClose(this, Bindings);
        WindowSetup.Floating(this, false);
        Title = text.Record;
        SystemBackdrop = new DesktopAcrylicBackdrop();
        ShowFormat(options.Format);
        MicrophoneToggle.IsChecked = options.Microphone;
        SoundToggle.IsChecked = options.ComputerSound;
        ShowMicrophones(microphones);
        ShowSource();
        // Focus goes to the record button only once Root has loaded.
        Root.Loaded += (_, _) => RecordButton.Focus(FocusState.Programmatic);
        WindowSetup.WhenClosed(this, cancel);
    }

    public RecordingText Text { get; }
    public RecordingControlsText Controls { get; }
    public string MicrophoneId { get; private set; }
    public bool Microphone => MicrophoneToggle.IsChecked == true;
    public bool ComputerSound => SoundToggle.IsChecked == true;
    public RecordingFormat Format => GifChoice.IsChecked == true ? RecordingFormat.Gif : RecordingFormat.Video;
    readonly Func<bool> microphoneAllowed;
    readonly Action cancel;
    readonly Action record;
    readonly Action changedSize;

    public void ShowProblem(string line)
    {
        Problem.Message = line;
        Problem.IsOpen = true;
        Problem.Visibility = Visibility.Visible;
        changedSize();
    }

    public void ShowMicrophones(IReadOnlyList<MicrophoneSource> microphones)
    {
        // When no listed source has MicrophoneId, as when it is null or the device is gone, chosen
        // stays null and the system entry is checked instead.
        var chosen = microphones.FirstOrDefault(source => source.Id == MicrophoneId);
        MicrophoneMenu.Items.Clear();
        // The system entry carries a null id, so picking it sets MicrophoneId back to null.
        MicrophoneMenu.Items.Add(Choice(Controls.SameAsSystem, null!, chosen is null));
        MicrophoneMenu.Items.Add(new MenuFlyoutSeparator());
        foreach (var source in microphones)
            MicrophoneMenu.Items.Add(Choice(source.Name, source.Id, source == chosen));
        ShowSourceName(chosen?.Name ?? Controls.SameAsSystem);
    }

    RadioMenuFlyoutItem Choice(string name, string id, bool isChosen)
    {
        var item = new RadioMenuFlyoutItem { Text = name, GroupName = "MicrophoneMenu", IsChecked = isChosen };
        item.Click += (_, _) =>
        {
            MicrophoneId = id;
            ShowSourceName(name);
        };
        return item;
    }

    void ShowSourceName(string name)
    {
        // An unchanged name returns early and causes no resize; the resize waits for Root to load
        // because the constructor also reaches this method.
        if (MicrophoneName.Text == name) return;
        MicrophoneName.Text = name;
        if (Root.IsLoaded) changedSize();
    }

    void OnMicrophone(object sender, RoutedEventArgs args)
    {
        // Turning the microphone on while microphoneAllowed returns false unticks it again and
        // shows the denial message.
        if (Microphone && !microphoneAllowed())
        {
            MicrophoneToggle.IsChecked = false;
            ShowProblem(Text.MicrophoneDenied);
        }
        ShowSource();
        changedSize();
    }

    /// <summary>
    /// The source button is visible only for video with the microphone on; choosing GIF hides it
    /// whatever the toggle says.
    /// </summary>
    void ShowSource()
        => MicrophoneSourceButton.Visibility = Microphone && Format == RecordingFormat.Video ? Visibility.Visible : Visibility.Collapsed;

    void OnFormat(object sender, RoutedEventArgs args)
    {
        ShowFormat(sender == GifChoice ? RecordingFormat.Gif : RecordingFormat.Video);
        if (Root.IsLoaded) changedSize();
    }

    void ShowFormat(RecordingFormat format)
    {
        var gif = format == RecordingFormat.Gif;
        VideoChoice.IsChecked = !gif;
        GifChoice.IsChecked = gif;
        // GIF hides both audio toggles but leaves their checked state unchanged.
        MicrophoneToggle.Visibility = SoundToggle.Visibility = gif ? Visibility.Collapsed : Visibility.Visible;
        ShowSource();
    }

    void OnCancel(object sender, RoutedEventArgs args) => cancel();
    void OnEscape(Microsoft.UI.Xaml.Input.KeyboardAccelerator sender, Microsoft.UI.Xaml.Input.KeyboardAcceleratorInvokedEventArgs args)
    {
        // Marking the key as handled stops Escape from reaching other handlers once cancel has
        // run.
        args.Handled = true;
        cancel();
    }
    void OnRecord(object sender, RoutedEventArgs args) => record();
}
