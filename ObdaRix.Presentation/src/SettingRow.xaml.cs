/*
 * Templated settings row whose string dependency properties drive parts of its template. Change
 * callbacks for Caption and Hint set the read-only visibility properties, which are Collapsed when
 * the new value is null or empty. Callbacks for Header and HintLabel push their values into the
 * template's HeaderRun and HintButton. Those parts are only looked up in OnApplyTemplate, so a
 * callback that fires earlier does nothing, and OnApplyTemplate replays both callbacks once the
 * parts exist.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Documents;

namespace ObdaRix.Presentation;

/// <summary>
/// A settings row: a header [?], with an explanation flyout next to it (if a Hint is given).
/// The flyout appears when you click on the [?].
/// Additionally, a caption can be given, too.
/// </summary>
public sealed partial class SettingRow : ContentControl
{
    /// <summary>
    /// The callback runs only when the value changes, so an empty Header, which matches the
    /// default, never reaches the run through this path.
    /// </summary>
    public static readonly DependencyProperty HeaderProperty =
        DependencyProperty.Register(nameof(Header), typeof(string), typeof(SettingRow),
            new PropertyMetadata("", (row, _) => ((SettingRow)row).ShowHeader()));

    public static readonly DependencyProperty CaptionProperty =
        DependencyProperty.Register(nameof(Caption), typeof(string), typeof(SettingRow),
            new PropertyMetadata("", (row, change) => ((SettingRow)row).CaptionVisibility =
                string.IsNullOrEmpty((string)change.NewValue) ? Visibility.Collapsed : Visibility.Visible));

    public static readonly DependencyProperty HintProperty =
        DependencyProperty.Register(nameof(Hint), typeof(string), typeof(SettingRow),
            new PropertyMetadata("", (row, change) =>
                ((SettingRow)row).HintVisibility =
                    string.IsNullOrEmpty((string)change.NewValue) ? Visibility.Collapsed : Visibility.Visible));

    public static readonly DependencyProperty HintLabelProperty =
        DependencyProperty.Register(nameof(HintLabel), typeof(string), typeof(SettingRow),
            new PropertyMetadata("", (row, _) => ((SettingRow)row).ShowHintLabel()));

    /// <summary>
    /// The default Collapsed matches the empty default Hint, because the change callback never runs
    /// for a default value.
    /// </summary>
    public static readonly DependencyProperty HintVisibilityProperty =
        DependencyProperty.Register(nameof(HintVisibility), typeof(Visibility), typeof(SettingRow),
            new PropertyMetadata(Visibility.Collapsed));

    public static readonly DependencyProperty CaptionVisibilityProperty =
        DependencyProperty.Register(nameof(CaptionVisibility), typeof(Visibility), typeof(SettingRow),
            new PropertyMetadata(Visibility.Collapsed));

    /// <summary>
    /// Both stay null until OnApplyTemplate finds them, and also stay null if the template lacks a
    /// part with the expected name or type.
    /// </summary>
    Run? headerRun;
    Button? hintButton;

    public string Header {
        get => (string)GetValue(HeaderProperty);
        set => SetValue(HeaderProperty, value);
    }

    public string Caption {
        get => (string)GetValue(CaptionProperty);
        set => SetValue(CaptionProperty, value);
    }

    public string Hint {
        get => (string)GetValue(HintProperty);
        set => SetValue(HintProperty, value);
    }

    public string HintLabel {
        get => (string)GetValue(HintLabelProperty);
        set => SetValue(HintLabelProperty, value);
    }

    public Visibility HintVisibility {
        get => (Visibility)GetValue(HintVisibilityProperty);
        private set => SetValue(HintVisibilityProperty, value);
    }

    public Visibility CaptionVisibility {
        get => (Visibility)GetValue(CaptionVisibilityProperty);
        private set => SetValue(CaptionVisibilityProperty, value);
    }

    void ShowHeader()
    {
        if (headerRun is not null) headerRun.Text = Header;
    }

    void ShowHintLabel()
    {
        if (hintButton is not null) {
            // The same label serves as the button's accessible name and as its tooltip.
            AutomationProperties.SetName(hintButton, HintLabel);
            ToolTipService.SetToolTip(hintButton, HintLabel);
        }
    }

    protected override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        // Header may have been set before the template was applied, so it is written into the run
        // here.
        headerRun = GetTemplateChild("HeaderRun") as Run;
        ShowHeader();

        hintButton = GetTemplateChild("HintButton") as Button;

        if (hintButton is not null) {
            // Width is capped at 320 so that long hints wrap. The text is bound to Hint rather
            // than copied, so later changes to Hint appear in the flyout.
            var description = new TextBlock { MaxWidth = 320, TextWrapping = TextWrapping.Wrap };
            description.SetBinding(TextBlock.TextProperty, new Binding { Source = this, Path = new PropertyPath(nameof(Hint)) });
            hintButton.Flyout = new Flyout { Content = description };

            // Applies any HintLabel that was set before the button existed.
            ShowHintLabel();
        }
    }
}
