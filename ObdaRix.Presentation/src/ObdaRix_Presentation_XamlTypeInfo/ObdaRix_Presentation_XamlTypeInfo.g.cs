#pragma warning disable 1591

namespace ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo
{
    internal partial class XamlTypeInfoProvider
    {
        private global::Microsoft.UI.Xaml.Markup.IXamlType CreateXamlType(int typeIndex)
        {
            global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlSystemBaseType xamlType = null;
            global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType xamlUserType;
            global::System.String typeName = _typeNameTable[typeIndex];
            global::System.Type userType = _typeTable[typeIndex];

            switch (typeIndex)
            {
            case 0:  // Microsoft.UI.Xaml.Controls.ProgressBar
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Primitives.RangeBase"));
                    xamlUserType.Activator = Activate_0_ProgressBar;
                    xamlUserType.StaticInitializer = StaticInitializer_0_ProgressBar;
                    xamlUserType.AddMemberName("IsIndeterminate");
                    xamlUserType.AddMemberName("ShowError");
                    xamlUserType.AddMemberName("ShowPaused");
                    xamlUserType.AddMemberName("TemplateSettings");
                    xamlType = xamlUserType;
                }
                break;

            case 1:
                {
                    xamlType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;

            case 2:
                {
                    xamlType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;

            case 3:  // Microsoft.UI.Xaml.Controls.ProgressBarTemplateSettings
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    xamlUserType.SetIsReturnTypeStub();
                    xamlUserType.StaticInitializer = StaticInitializer_3_ProgressBarTemplateSettings;
                    xamlType = xamlUserType;
                }
                break;

            case 4:
                {
                    xamlType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;

            case 5:  // Microsoft.UI.Xaml.Controls.InfoBar
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                    xamlUserType.Activator = Activate_5_InfoBar;
                    xamlUserType.StaticInitializer = StaticInitializer_5_InfoBar;
                    xamlUserType.SetContentPropertyName("Microsoft.UI.Xaml.Controls.InfoBar.Content");
                    xamlUserType.AddMemberName("Content");
                    xamlUserType.AddMemberName("IsClosable");
                    xamlUserType.AddMemberName("IsOpen");
                    xamlUserType.AddMemberName("Message");
                    xamlUserType.AddMemberName("Severity");
                    xamlUserType.AddMemberName("ActionButton");
                    xamlUserType.AddMemberName("CloseButtonCommand");
                    xamlUserType.AddMemberName("CloseButtonCommandParameter");
                    xamlUserType.AddMemberName("CloseButtonStyle");
                    xamlUserType.AddMemberName("ContentTemplate");
                    xamlUserType.AddMemberName("IconSource");
                    xamlUserType.AddMemberName("IsIconVisible");
                    xamlUserType.AddMemberName("TemplateSettings");
                    xamlUserType.AddMemberName("Title");
                    xamlType = xamlUserType;
                }
                break;

            case 6:
                {
                    xamlType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;

            case 7:
                {
                    xamlType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;

            case 8:
                {
                    xamlType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;

            case 9:  // Microsoft.UI.Xaml.Controls.InfoBarSeverity
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("System.Enum"));
                    xamlUserType.StaticInitializer = StaticInitializer_9_InfoBarSeverity;
                    xamlUserType.AddEnumValue("Informational", (global::Microsoft.UI.Xaml.Controls.InfoBarSeverity)0);
                    xamlUserType.AddEnumValue("Success", (global::Microsoft.UI.Xaml.Controls.InfoBarSeverity)1);
                    xamlUserType.AddEnumValue("Warning", (global::Microsoft.UI.Xaml.Controls.InfoBarSeverity)2);
                    xamlUserType.AddEnumValue("Error", (global::Microsoft.UI.Xaml.Controls.InfoBarSeverity)3);
                    xamlType = xamlUserType;
                }
                break;

            case 10:  // System.Enum
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("System.ValueType"));
                    xamlUserType.StaticInitializer = StaticInitializer_10_Enum;
                    xamlType = xamlUserType;
                }
                break;

            case 11:  // System.ValueType
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("Object"));
                    xamlUserType.StaticInitializer = StaticInitializer_11_ValueType;
                    xamlType = xamlUserType;
                }
                break;

            case 12:
                {
                    xamlType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;

            case 13:  // System.Windows.Input.ICommand
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        null);
                    xamlUserType.SetIsReturnTypeStub();
                    xamlUserType.StaticInitializer = StaticInitializer_13_ICommand;
                    xamlType = xamlUserType;
                }
                break;

            case 14:
                {
                    xamlType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;

            case 15:
                {
                    xamlType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;

            case 16:
                {
                    xamlType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;

            case 17:  // Microsoft.UI.Xaml.Controls.InfoBarTemplateSettings
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    xamlUserType.SetIsReturnTypeStub();
                    xamlUserType.StaticInitializer = StaticInitializer_17_InfoBarTemplateSettings;
                    xamlType = xamlUserType;
                }
                break;

            case 18:  // ObdaRix.Presentation.Controls.BusyButton
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Button"));
                    xamlUserType.Activator = Activate_18_BusyButton;
                    xamlUserType.StaticInitializer = StaticInitializer_18_BusyButton;
                    xamlUserType.AddMemberName("Action");
                    xamlUserType.AddMemberName("Text");
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;

            case 19:
                {
                    xamlType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;

            case 20:
                {
                    xamlType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;

            case 21:  // ObdaRix.Presentation.Controls.BusyAction
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("ObdaRix.Presentation.Observable"));
                    xamlUserType.SetIsReturnTypeStub();
                    xamlUserType.StaticInitializer = StaticInitializer_21_BusyAction;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;

            case 22:  // ObdaRix.Presentation.Observable
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("Object"));
                    xamlUserType.StaticInitializer = StaticInitializer_22_Observable;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;

            case 23:  // ObdaRix.Presentation.Controls.RecordingTrimStrip
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    xamlUserType.Activator = Activate_23_RecordingTrimStrip;
                    xamlUserType.StaticInitializer = StaticInitializer_23_RecordingTrimStrip;
                    xamlUserType.AddMemberName("Range");
                    xamlUserType.AddMemberName("Playhead");
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;

            case 24:
                {
                    xamlType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;

            case 25:  // ObdaRix.Presentation.Controls.ClipRange
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("System.ValueType"));
                    xamlUserType.SetIsReturnTypeStub();
                    xamlUserType.StaticInitializer = StaticInitializer_25_ClipRange;
                    xamlType = xamlUserType;
                }
                break;

            case 26:  // System.TimeSpan
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("System.ValueType"));
                    xamlUserType.SetIsReturnTypeStub();
                    xamlUserType.StaticInitializer = StaticInitializer_26_TimeSpan;
                    xamlType = xamlUserType;
                }
                break;

            case 27:  // Microsoft.UI.Xaml.Controls.ProgressRing
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                    xamlUserType.Activator = Activate_27_ProgressRing;
                    xamlUserType.StaticInitializer = StaticInitializer_27_ProgressRing;
                    xamlUserType.AddMemberName("IsActive");
                    xamlUserType.AddMemberName("IsIndeterminate");
                    xamlUserType.AddMemberName("Maximum");
                    xamlUserType.AddMemberName("Minimum");
                    xamlUserType.AddMemberName("TemplateSettings");
                    xamlUserType.AddMemberName("Value");
                    xamlType = xamlUserType;
                }
                break;

            case 28:
                {
                    xamlType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;

            case 29:  // Microsoft.UI.Xaml.Controls.ProgressRingTemplateSettings
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    xamlUserType.SetIsReturnTypeStub();
                    xamlUserType.StaticInitializer = StaticInitializer_29_ProgressRingTemplateSettings;
                    xamlType = xamlUserType;
                }
                break;

            case 30:  // ObdaRix.Presentation.RecordingCard
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("Microsoft.UI.Xaml.Window"));
                    xamlUserType.StaticInitializer = StaticInitializer_30_RecordingCard;
                    xamlUserType.AddMemberName("Text");
                    xamlUserType.AddMemberName("SaveAction");
                    xamlUserType.AddMemberName("SaveGifAction");
                    xamlUserType.AddMemberName("CopyAction");
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;

            case 31:
                {
                    xamlType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;

            case 32:  // ObdaRix.Presentation.RecordingText
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("Object"));
                    xamlUserType.SetIsReturnTypeStub();
                    xamlUserType.StaticInitializer = StaticInitializer_32_RecordingText;
                    xamlType = xamlUserType;
                }
                break;

            case 33:  // ObdaRix.Presentation.RecordingControls
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("Microsoft.UI.Xaml.Window"));
                    xamlUserType.StaticInitializer = StaticInitializer_33_RecordingControls;
                    xamlUserType.AddMemberName("Text");
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;

            case 34:  // ObdaRix.Presentation.RecordingControlsText
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("Object"));
                    xamlUserType.SetIsReturnTypeStub();
                    xamlUserType.StaticInitializer = StaticInitializer_34_RecordingControlsText;
                    xamlType = xamlUserType;
                }
                break;

            case 35:  // Microsoft.UI.Xaml.Controls.DropDownButton
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Button"));
                    xamlUserType.Activator = Activate_35_DropDownButton;
                    xamlUserType.StaticInitializer = StaticInitializer_35_DropDownButton;
                    xamlType = xamlUserType;
                }
                break;

            case 36:  // ObdaRix.Presentation.RecordingSetupBar
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("Microsoft.UI.Xaml.Window"));
                    xamlUserType.StaticInitializer = StaticInitializer_36_RecordingSetupBar;
                    xamlUserType.AddMemberName("Text");
                    xamlUserType.AddMemberName("Controls");
                    xamlUserType.AddMemberName("MicrophoneId");
                    xamlUserType.AddMemberName("Microphone");
                    xamlUserType.AddMemberName("ComputerSound");
                    xamlUserType.AddMemberName("Format");
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;

            case 37:  // ObdaRix.Domain.RecordingFormat
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("System.Enum"));
                    xamlUserType.StaticInitializer = StaticInitializer_37_RecordingFormat;
                    xamlUserType.AddEnumValue("Video", (global::ObdaRix.Domain.RecordingFormat)0);
                    xamlUserType.AddEnumValue("Gif", (global::ObdaRix.Domain.RecordingFormat)1);
                    xamlType = xamlUserType;
                }
                break;

            case 38:  // ObdaRix.Presentation.Controls.TimelineKnob
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentControl"));
                    xamlUserType.Activator = Activate_38_TimelineKnob;
                    xamlUserType.StaticInitializer = StaticInitializer_38_TimelineKnob;
                    xamlUserType.AddMemberName("Maximum");
                    xamlUserType.AddMemberName("Value");
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;

            case 39:  // ObdaRix.Presentation.SettingsSection
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    xamlUserType.StaticInitializer = StaticInitializer_39_SettingsSection;
                    xamlUserType.AddMemberName("ViewModel");
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;

            case 40:  // ObdaRix.Presentation.SettingsViewModel
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("ObdaRix.Presentation.Observable"));
                    xamlUserType.SetIsReturnTypeStub();
                    xamlUserType.StaticInitializer = StaticInitializer_40_SettingsViewModel;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;

            case 41:  // Microsoft.UI.Xaml.Controls.ItemsRepeater
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("Microsoft.UI.Xaml.FrameworkElement"));
                    xamlUserType.Activator = Activate_41_ItemsRepeater;
                    xamlUserType.StaticInitializer = StaticInitializer_41_ItemsRepeater;
                    xamlUserType.SetContentPropertyName("Microsoft.UI.Xaml.Controls.ItemsRepeater.ItemTemplate");
                    xamlUserType.AddMemberName("ItemTemplate");
                    xamlUserType.AddMemberName("ItemsSource");
                    xamlUserType.AddMemberName("Layout");
                    xamlUserType.AddMemberName("Background");
                    xamlUserType.AddMemberName("HorizontalCacheLength");
                    xamlUserType.AddMemberName("ItemTransitionProvider");
                    xamlUserType.AddMemberName("ItemsSourceView");
                    xamlUserType.AddMemberName("VerticalCacheLength");
                    xamlType = xamlUserType;
                }
                break;

            case 42:
                {
                    xamlType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;

            case 43:  // Microsoft.UI.Xaml.Controls.Layout
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    xamlUserType.StaticInitializer = StaticInitializer_43_Layout;
                    xamlUserType.AddMemberName("IndexBasedLayoutOrientation");
                    xamlType = xamlUserType;
                }
                break;

            case 44:
                {
                    xamlType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;

            case 45:  // Microsoft.UI.Xaml.Controls.ItemCollectionTransitionProvider
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("Object"));
                    xamlUserType.SetIsReturnTypeStub();
                    xamlUserType.StaticInitializer = StaticInitializer_45_ItemCollectionTransitionProvider;
                    xamlType = xamlUserType;
                }
                break;

            case 46:  // Microsoft.UI.Xaml.Controls.ItemsSourceView
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("Object"));
                    xamlUserType.SetIsReturnTypeStub();
                    xamlUserType.StaticInitializer = StaticInitializer_46_ItemsSourceView;
                    xamlType = xamlUserType;
                }
                break;

            case 47:  // Microsoft.UI.Xaml.Controls.StackLayout
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("Microsoft.UI.Xaml.Controls.VirtualizingLayout"));
                    xamlUserType.Activator = Activate_47_StackLayout;
                    xamlUserType.StaticInitializer = StaticInitializer_47_StackLayout;
                    xamlUserType.AddMemberName("Spacing");
                    xamlUserType.AddMemberName("Orientation");
                    xamlType = xamlUserType;
                }
                break;

            case 48:  // Microsoft.UI.Xaml.Controls.VirtualizingLayout
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Layout"));
                    xamlUserType.Activator = Activate_48_VirtualizingLayout;
                    xamlUserType.StaticInitializer = StaticInitializer_48_VirtualizingLayout;
                    xamlType = xamlUserType;
                }
                break;

            case 49:
                {
                    xamlType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;

            case 50:  // Microsoft.UI.Xaml.Controls.IndexBasedLayoutOrientation
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("System.Enum"));
                    xamlUserType.StaticInitializer = StaticInitializer_50_IndexBasedLayoutOrientation;
                    xamlUserType.AddEnumValue("None", (global::Microsoft.UI.Xaml.Controls.IndexBasedLayoutOrientation)0);
                    xamlUserType.AddEnumValue("TopToBottom", (global::Microsoft.UI.Xaml.Controls.IndexBasedLayoutOrientation)1);
                    xamlUserType.AddEnumValue("LeftToRight", (global::Microsoft.UI.Xaml.Controls.IndexBasedLayoutOrientation)2);
                    xamlType = xamlUserType;
                }
                break;

            case 51:  // ObdaRix.Presentation.Settings.AboutPage
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("ObdaRix.Presentation.SettingsSection"));
                    xamlUserType.Activator = Activate_51_AboutPage;
                    xamlUserType.StaticInitializer = StaticInitializer_51_AboutPage;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;

            case 52:  // ObdaRix.Presentation.Settings.SignInView
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    xamlUserType.Activator = Activate_52_SignInView;
                    xamlUserType.StaticInitializer = StaticInitializer_52_SignInView;
                    xamlUserType.AddMemberName("ViewModel");
                    xamlUserType.AddMemberName("ShowsHeading");
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;

            case 53:  // ObdaRix.Presentation.Settings.SignInViewModel
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("ObdaRix.Presentation.Observable"));
                    xamlUserType.SetIsReturnTypeStub();
                    xamlUserType.StaticInitializer = StaticInitializer_53_SignInViewModel;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;

            case 54:  // ObdaRix.Presentation.Settings.PurchaseNotices
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    xamlUserType.Activator = Activate_54_PurchaseNotices;
                    xamlUserType.StaticInitializer = StaticInitializer_54_PurchaseNotices;
                    xamlUserType.AddMemberName("ViewModel");
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;

            case 55:  // ObdaRix.Presentation.Settings.PurchaseViewModel
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("ObdaRix.Presentation.Observable"));
                    xamlUserType.SetIsReturnTypeStub();
                    xamlUserType.StaticInitializer = StaticInitializer_55_PurchaseViewModel;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;

            case 56:  // ObdaRix.Presentation.Settings.AccessWindow
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("Microsoft.UI.Xaml.Window"));
                    xamlUserType.StaticInitializer = StaticInitializer_56_AccessWindow;
                    xamlUserType.AddMemberName("ViewModel");
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;

            case 57:  // ObdaRix.Presentation.Settings.AccessViewModel
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("ObdaRix.Presentation.Observable"));
                    xamlUserType.SetIsReturnTypeStub();
                    xamlUserType.StaticInitializer = StaticInitializer_57_AccessViewModel;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;

            case 58:  // ObdaRix.Presentation.Settings.SettingRow
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentControl"));
                    xamlUserType.Activator = Activate_58_SettingRow;
                    xamlUserType.StaticInitializer = StaticInitializer_58_SettingRow;
                    xamlUserType.AddMemberName("Caption");
                    xamlUserType.AddMemberName("Header");
                    xamlUserType.AddMemberName("Hint");
                    xamlUserType.AddMemberName("HintLabel");
                    xamlUserType.AddMemberName("HintVisibility");
                    xamlUserType.AddMemberName("CaptionVisibility");
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;

            case 59:
                {
                    xamlType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;

            case 60:  // ObdaRix.Presentation.Settings.AccountPage
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("ObdaRix.Presentation.SettingsSection"));
                    xamlUserType.Activator = Activate_60_AccountPage;
                    xamlUserType.StaticInitializer = StaticInitializer_60_AccountPage;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;

            case 61:  // ObdaRix.Presentation.Settings.AdvancedDiagnosticsSection
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("ObdaRix.Presentation.SettingsSection"));
                    xamlUserType.Activator = Activate_61_AdvancedDiagnosticsSection;
                    xamlUserType.StaticInitializer = StaticInitializer_61_AdvancedDiagnosticsSection;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;

            case 62:  // ObdaRix.Presentation.Settings.ChoiceComboBox
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ComboBox"));
                    xamlUserType.Activator = Activate_62_ChoiceComboBox;
                    xamlUserType.StaticInitializer = StaticInitializer_62_ChoiceComboBox;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;

            case 63:
                {
                    xamlType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;

            case 64:
                {
                    xamlType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;

            case 65:  // ObdaRix.Presentation.Settings.AdvancedEncodingSection
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("ObdaRix.Presentation.SettingsSection"));
                    xamlUserType.Activator = Activate_65_AdvancedEncodingSection;
                    xamlUserType.StaticInitializer = StaticInitializer_65_AdvancedEncodingSection;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;

            case 66:  // ObdaRix.Presentation.Settings.DisplayPicker
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("ObdaRix.Presentation.SettingsSection"));
                    xamlUserType.Activator = Activate_66_DisplayPicker;
                    xamlUserType.StaticInitializer = StaticInitializer_66_DisplayPicker;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;

            case 67:  // ObdaRix.Presentation.Settings.AdvancedTransportSection
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("ObdaRix.Presentation.SettingsSection"));
                    xamlUserType.Activator = Activate_67_AdvancedTransportSection;
                    xamlUserType.StaticInitializer = StaticInitializer_67_AdvancedTransportSection;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;

            case 68:  // ObdaRix.Presentation.Settings.AdvancedPage
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("ObdaRix.Presentation.SettingsSection"));
                    xamlUserType.Activator = Activate_68_AdvancedPage;
                    xamlUserType.StaticInitializer = StaticInitializer_68_AdvancedPage;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;

            case 69:  // ObdaRix.Presentation.Settings.AppIconView
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    xamlUserType.Activator = Activate_69_AppIconView;
                    xamlUserType.StaticInitializer = StaticInitializer_69_AppIconView;
                    xamlUserType.AddMemberName("Icon");
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;

            case 70:  // ObdaRix.Presentation.Settings.AppIcon
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("ObdaRix.Presentation.Observable"));
                    xamlUserType.SetIsReturnTypeStub();
                    xamlUserType.StaticInitializer = StaticInitializer_70_AppIcon;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;

            case 71:  // ObdaRix.Presentation.Settings.CameraPage
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("ObdaRix.Presentation.SettingsSection"));
                    xamlUserType.Activator = Activate_71_CameraPage;
                    xamlUserType.StaticInitializer = StaticInitializer_71_CameraPage;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;

            case 72:
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("Microsoft.UI.Xaml.ResourceDictionary"));
                    xamlUserType.Activator = Activate_72_DisplayTemplates;
                    xamlUserType.StaticInitializer = StaticInitializer_72_DisplayTemplates;
                    xamlUserType.DictionaryAdd = MapAdd_72_DisplayTemplates;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;

            case 73:
                {
                    xamlType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;

            case 74:  // ObdaRix.Presentation.Settings.ConnectionPage
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("ObdaRix.Presentation.SettingsSection"));
                    xamlUserType.Activator = Activate_74_ConnectionPage;
                    xamlUserType.StaticInitializer = StaticInitializer_74_ConnectionPage;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;

            case 75:  // ObdaRix.Presentation.Settings.DisplaysPage
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("ObdaRix.Presentation.SettingsSection"));
                    xamlUserType.Activator = Activate_75_DisplaysPage;
                    xamlUserType.StaticInitializer = StaticInitializer_75_DisplaysPage;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;

            case 76:  // ObdaRix.Presentation.Settings.GeneralPage
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("ObdaRix.Presentation.SettingsSection"));
                    xamlUserType.Activator = Activate_76_GeneralPage;
                    xamlUserType.StaticInitializer = StaticInitializer_76_GeneralPage;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;

            case 77:  // ObdaRix.Presentation.Settings.LinkDiagram
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    xamlUserType.Activator = Activate_77_LinkDiagram;
                    xamlUserType.StaticInitializer = StaticInitializer_77_LinkDiagram;
                    xamlUserType.AddMemberName("Appearance");
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;

            case 78:  // ObdaRix.Presentation.Settings.LinkAppearance
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("Object"));
                    xamlUserType.SetIsReturnTypeStub();
                    xamlUserType.StaticInitializer = StaticInitializer_78_LinkAppearance;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;

            case 79:  // Microsoft.UI.Xaml.Controls.PipsPager
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                    xamlUserType.Activator = Activate_79_PipsPager;
                    xamlUserType.StaticInitializer = StaticInitializer_79_PipsPager;
                    xamlUserType.AddMemberName("MaxVisiblePips");
                    xamlUserType.AddMemberName("NumberOfPages");
                    xamlUserType.AddMemberName("SelectedPageIndex");
                    xamlUserType.AddMemberName("NextButtonStyle");
                    xamlUserType.AddMemberName("NextButtonVisibility");
                    xamlUserType.AddMemberName("NormalPipStyle");
                    xamlUserType.AddMemberName("Orientation");
                    xamlUserType.AddMemberName("PreviousButtonStyle");
                    xamlUserType.AddMemberName("PreviousButtonVisibility");
                    xamlUserType.AddMemberName("SelectedPipStyle");
                    xamlUserType.AddMemberName("TemplateSettings");
                    xamlUserType.AddMemberName("WrapMode");
                    xamlType = xamlUserType;
                }
                break;

            case 80:
                {
                    xamlType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;

            case 81:  // Microsoft.UI.Xaml.Controls.PipsPagerButtonVisibility
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("System.Enum"));
                    xamlUserType.StaticInitializer = StaticInitializer_81_PipsPagerButtonVisibility;
                    xamlUserType.AddEnumValue("Visible", (global::Microsoft.UI.Xaml.Controls.PipsPagerButtonVisibility)0);
                    xamlUserType.AddEnumValue("VisibleOnPointerOver", (global::Microsoft.UI.Xaml.Controls.PipsPagerButtonVisibility)1);
                    xamlUserType.AddEnumValue("Collapsed", (global::Microsoft.UI.Xaml.Controls.PipsPagerButtonVisibility)2);
                    xamlType = xamlUserType;
                }
                break;

            case 82:  // Microsoft.UI.Xaml.Controls.PipsPagerTemplateSettings
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    xamlUserType.SetIsReturnTypeStub();
                    xamlUserType.StaticInitializer = StaticInitializer_82_PipsPagerTemplateSettings;
                    xamlType = xamlUserType;
                }
                break;

            case 83:  // Microsoft.UI.Xaml.Controls.PipsPagerWrapMode
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("System.Enum"));
                    xamlUserType.StaticInitializer = StaticInitializer_83_PipsPagerWrapMode;
                    xamlUserType.AddEnumValue("None", (global::Microsoft.UI.Xaml.Controls.PipsPagerWrapMode)0);
                    xamlUserType.AddEnumValue("Wrap", (global::Microsoft.UI.Xaml.Controls.PipsPagerWrapMode)1);
                    xamlType = xamlUserType;
                }
                break;

            case 84:  // ObdaRix.Presentation.Settings.ProTourView
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("Microsoft.UI.Xaml.Controls.UserControl"));
                    xamlUserType.Activator = Activate_84_ProTourView;
                    xamlUserType.StaticInitializer = StaticInitializer_84_ProTourView;
                    xamlUserType.AddMemberName("Upgrade");
                    xamlUserType.AddMemberName("ViewModel");
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;

            case 85:  // ObdaRix.Presentation.Settings.ProTourViewModel
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("ObdaRix.Presentation.Observable"));
                    xamlUserType.SetIsReturnTypeStub();
                    xamlUserType.StaticInitializer = StaticInitializer_85_ProTourViewModel;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;

            case 86:  // ObdaRix.Presentation.Settings.OnboardingWindow
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("Microsoft.UI.Xaml.Window"));
                    xamlUserType.StaticInitializer = StaticInitializer_86_OnboardingWindow;
                    xamlUserType.AddMemberName("ViewModel");
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;

            case 87:  // ObdaRix.Presentation.Services.OnboardingViewModel
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("ObdaRix.Presentation.Observable"));
                    xamlUserType.SetIsReturnTypeStub();
                    xamlUserType.StaticInitializer = StaticInitializer_87_OnboardingViewModel;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;

            case 88:  // Microsoft.UI.Xaml.Controls.NavigationView
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentControl"));
                    xamlUserType.Activator = Activate_88_NavigationView;
                    xamlUserType.StaticInitializer = StaticInitializer_88_NavigationView;
                    xamlUserType.AddMemberName("IsBackButtonVisible");
                    xamlUserType.AddMemberName("IsPaneToggleButtonVisible");
                    xamlUserType.AddMemberName("IsSettingsVisible");
                    xamlUserType.AddMemberName("OpenPaneLength");
                    xamlUserType.AddMemberName("PaneDisplayMode");
                    xamlUserType.AddMemberName("MenuItems");
                    xamlUserType.AddMemberName("AlwaysShowHeader");
                    xamlUserType.AddMemberName("AutoSuggestBox");
                    xamlUserType.AddMemberName("CompactModeThresholdWidth");
                    xamlUserType.AddMemberName("CompactPaneLength");
                    xamlUserType.AddMemberName("ContentOverlay");
                    xamlUserType.AddMemberName("DisplayMode");
                    xamlUserType.AddMemberName("ExpandedModeThresholdWidth");
                    xamlUserType.AddMemberName("FooterMenuItems");
                    xamlUserType.AddMemberName("FooterMenuItemsSource");
                    xamlUserType.AddMemberName("Header");
                    xamlUserType.AddMemberName("HeaderTemplate");
                    xamlUserType.AddMemberName("IsBackEnabled");
                    xamlUserType.AddMemberName("IsPaneOpen");
                    xamlUserType.AddMemberName("IsPaneVisible");
                    xamlUserType.AddMemberName("IsTitleBarAutoPaddingEnabled");
                    xamlUserType.AddMemberName("MenuItemContainerStyle");
                    xamlUserType.AddMemberName("MenuItemContainerStyleSelector");
                    xamlUserType.AddMemberName("MenuItemTemplate");
                    xamlUserType.AddMemberName("MenuItemTemplateSelector");
                    xamlUserType.AddMemberName("MenuItemsSource");
                    xamlUserType.AddMemberName("OverflowLabelMode");
                    xamlUserType.AddMemberName("PaneCustomContent");
                    xamlUserType.AddMemberName("PaneFooter");
                    xamlUserType.AddMemberName("PaneHeader");
                    xamlUserType.AddMemberName("PaneTitle");
                    xamlUserType.AddMemberName("PaneToggleButtonStyle");
                    xamlUserType.AddMemberName("SelectedItem");
                    xamlUserType.AddMemberName("SelectionFollowsFocus");
                    xamlUserType.AddMemberName("SettingsItem");
                    xamlUserType.AddMemberName("ShoulderNavigationEnabled");
                    xamlUserType.AddMemberName("TemplateSettings");
                    xamlType = xamlUserType;
                }
                break;

            case 89:  // Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("System.Enum"));
                    xamlUserType.StaticInitializer = StaticInitializer_89_NavigationViewBackButtonVisible;
                    xamlUserType.AddEnumValue("Collapsed", (global::Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible)0);
                    xamlUserType.AddEnumValue("Visible", (global::Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible)1);
                    xamlUserType.AddEnumValue("Auto", (global::Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible)2);
                    xamlType = xamlUserType;
                }
                break;

            case 90:  // Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("System.Enum"));
                    xamlUserType.StaticInitializer = StaticInitializer_90_NavigationViewPaneDisplayMode;
                    xamlUserType.AddEnumValue("Auto", (global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode)0);
                    xamlUserType.AddEnumValue("Left", (global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode)1);
                    xamlUserType.AddEnumValue("Top", (global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode)2);
                    xamlUserType.AddEnumValue("LeftCompact", (global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode)3);
                    xamlUserType.AddEnumValue("LeftMinimal", (global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode)4);
                    xamlType = xamlUserType;
                }
                break;

            case 91:
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        null);
                    xamlUserType.SetIsReturnTypeStub();
                    xamlUserType.StaticInitializer = StaticInitializer_91_IList;
                    xamlUserType.CollectionAdd = VectorAdd_91_IList;
                    xamlType = xamlUserType;
                }
                break;

            case 92:
                {
                    xamlType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;

            case 93:
                {
                    xamlType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;

            case 94:  // Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("System.Enum"));
                    xamlUserType.StaticInitializer = StaticInitializer_94_NavigationViewDisplayMode;
                    xamlUserType.AddEnumValue("Minimal", (global::Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode)0);
                    xamlUserType.AddEnumValue("Compact", (global::Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode)1);
                    xamlUserType.AddEnumValue("Expanded", (global::Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode)2);
                    xamlType = xamlUserType;
                }
                break;

            case 95:
                {
                    xamlType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;

            case 96:
                {
                    xamlType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;

            case 97:  // Microsoft.UI.Xaml.Controls.NavigationViewOverflowLabelMode
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("System.Enum"));
                    xamlUserType.StaticInitializer = StaticInitializer_97_NavigationViewOverflowLabelMode;
                    xamlUserType.AddEnumValue("MoreLabel", (global::Microsoft.UI.Xaml.Controls.NavigationViewOverflowLabelMode)0);
                    xamlUserType.AddEnumValue("NoLabel", (global::Microsoft.UI.Xaml.Controls.NavigationViewOverflowLabelMode)1);
                    xamlType = xamlUserType;
                }
                break;

            case 98:  // Microsoft.UI.Xaml.Controls.NavigationViewSelectionFollowsFocus
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("System.Enum"));
                    xamlUserType.StaticInitializer = StaticInitializer_98_NavigationViewSelectionFollowsFocus;
                    xamlUserType.AddEnumValue("Disabled", (global::Microsoft.UI.Xaml.Controls.NavigationViewSelectionFollowsFocus)0);
                    xamlUserType.AddEnumValue("Enabled", (global::Microsoft.UI.Xaml.Controls.NavigationViewSelectionFollowsFocus)1);
                    xamlType = xamlUserType;
                }
                break;

            case 99:  // Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("System.Enum"));
                    xamlUserType.StaticInitializer = StaticInitializer_99_NavigationViewShoulderNavigationEnabled;
                    xamlUserType.AddEnumValue("WhenSelectionFollowsFocus", (global::Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled)0);
                    xamlUserType.AddEnumValue("Always", (global::Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled)1);
                    xamlUserType.AddEnumValue("Never", (global::Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled)2);
                    xamlType = xamlUserType;
                }
                break;

            case 100:  // Microsoft.UI.Xaml.Controls.NavigationViewTemplateSettings
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    xamlUserType.SetIsReturnTypeStub();
                    xamlUserType.StaticInitializer = StaticInitializer_100_NavigationViewTemplateSettings;
                    xamlType = xamlUserType;
                }
                break;

            case 101:  // Microsoft.UI.Xaml.Controls.NavigationViewItem
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("Microsoft.UI.Xaml.Controls.NavigationViewItemBase"));
                    xamlUserType.Activator = Activate_101_NavigationViewItem;
                    xamlUserType.StaticInitializer = StaticInitializer_101_NavigationViewItem;
                    xamlUserType.AddMemberName("Icon");
                    xamlUserType.AddMemberName("CompactPaneLength");
                    xamlUserType.AddMemberName("HasUnrealizedChildren");
                    xamlUserType.AddMemberName("InfoBadge");
                    xamlUserType.AddMemberName("IsChildSelected");
                    xamlUserType.AddMemberName("IsExpanded");
                    xamlUserType.AddMemberName("MenuItems");
                    xamlUserType.AddMemberName("MenuItemsSource");
                    xamlUserType.AddMemberName("SelectsOnInvoked");
                    xamlType = xamlUserType;
                }
                break;

            case 102:  // Microsoft.UI.Xaml.Controls.NavigationViewItemBase
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentControl"));
                    xamlUserType.StaticInitializer = StaticInitializer_102_NavigationViewItemBase;
                    xamlUserType.AddMemberName("IsSelected");
                    xamlType = xamlUserType;
                }
                break;

            case 103:
                {
                    xamlType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;

            case 104:  // Microsoft.UI.Xaml.Controls.InfoBadge
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Control"));
                    xamlUserType.StaticInitializer = StaticInitializer_104_InfoBadge;
                    xamlUserType.SetIsReturnTypeStub();
                    xamlType = xamlUserType;
                }
                break;

            case 105:  // ObdaRix.Presentation.Settings.SoundPage
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("ObdaRix.Presentation.SettingsSection"));
                    xamlUserType.Activator = Activate_105_SoundPage;
                    xamlUserType.StaticInitializer = StaticInitializer_105_SoundPage;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;

            case 106:  // ObdaRix.Presentation.Settings.ToolboxPage
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("ObdaRix.Presentation.SettingsSection"));
                    xamlUserType.Activator = Activate_106_ToolboxPage;
                    xamlUserType.StaticInitializer = StaticInitializer_106_ToolboxPage;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;

            case 107:  // ObdaRix.Presentation.Settings.SettingsWindow
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("Microsoft.UI.Xaml.Window"));
                    xamlUserType.StaticInitializer = StaticInitializer_107_SettingsWindow;
                    xamlUserType.AddMemberName("ViewModel");
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;

            case 108:  // ObdaRix.Presentation.Settings.SmoothnessPatternWindow
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("Microsoft.UI.Xaml.Window"));
                    xamlUserType.StaticInitializer = StaticInitializer_108_SmoothnessPatternWindow;
                    xamlUserType.AddMemberName("Text");
                    xamlUserType.AddMemberName("StopTitle");
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;

            case 109:  // ObdaRix.Presentation.Settings.SmoothnessText
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("Object"));
                    xamlUserType.SetIsReturnTypeStub();
                    xamlUserType.StaticInitializer = StaticInitializer_109_SmoothnessText;
                    xamlType = xamlUserType;
                }
                break;

            case 110:  // ObdaRix.Presentation.Settings.CaptureKeyBox
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("Microsoft.UI.Xaml.Controls.Button"));
                    xamlUserType.Activator = Activate_110_CaptureKeyBox;
                    xamlUserType.StaticInitializer = StaticInitializer_110_CaptureKeyBox;
                    xamlUserType.AddMemberName("Row");
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;

            case 111:  // ObdaRix.Presentation.Settings.CaptureShortcutRowItem
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("ObdaRix.Presentation.Observable"));
                    xamlUserType.SetIsReturnTypeStub();
                    xamlUserType.StaticInitializer = StaticInitializer_111_CaptureShortcutRowItem;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;

            case 112:  // ObdaRix.Presentation.Settings.TransfersWindow
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("Microsoft.UI.Xaml.Window"));
                    xamlUserType.StaticInitializer = StaticInitializer_112_TransfersWindow;
                    xamlUserType.AddMemberName("ViewModel");
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;

            case 113:  // ObdaRix.Presentation.Settings.TransfersViewModel
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("Object"));
                    xamlUserType.SetIsReturnTypeStub();
                    xamlUserType.StaticInitializer = StaticInitializer_113_TransfersViewModel;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;

            case 114:  // Microsoft.UI.Xaml.Controls.UniformGridLayout
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("Microsoft.UI.Xaml.Controls.VirtualizingLayout"));
                    xamlUserType.Activator = Activate_114_UniformGridLayout;
                    xamlUserType.StaticInitializer = StaticInitializer_114_UniformGridLayout;
                    xamlUserType.AddMemberName("MinColumnSpacing");
                    xamlUserType.AddMemberName("MinRowSpacing");
                    xamlUserType.AddMemberName("ItemsJustification");
                    xamlUserType.AddMemberName("ItemsStretch");
                    xamlUserType.AddMemberName("MaximumRowsOrColumns");
                    xamlUserType.AddMemberName("MinItemHeight");
                    xamlUserType.AddMemberName("MinItemWidth");
                    xamlUserType.AddMemberName("Orientation");
                    xamlType = xamlUserType;
                }
                break;

            case 115:  // Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsJustification
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("System.Enum"));
                    xamlUserType.StaticInitializer = StaticInitializer_115_UniformGridLayoutItemsJustification;
                    xamlUserType.AddEnumValue("Start", (global::Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsJustification)0);
                    xamlUserType.AddEnumValue("Center", (global::Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsJustification)1);
                    xamlUserType.AddEnumValue("End", (global::Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsJustification)2);
                    xamlUserType.AddEnumValue("SpaceAround", (global::Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsJustification)3);
                    xamlUserType.AddEnumValue("SpaceBetween", (global::Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsJustification)4);
                    xamlUserType.AddEnumValue("SpaceEvenly", (global::Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsJustification)5);
                    xamlType = xamlUserType;
                }
                break;

            case 116:  // Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsStretch
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("System.Enum"));
                    xamlUserType.StaticInitializer = StaticInitializer_116_UniformGridLayoutItemsStretch;
                    xamlUserType.AddEnumValue("None", (global::Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsStretch)0);
                    xamlUserType.AddEnumValue("Fill", (global::Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsStretch)1);
                    xamlUserType.AddEnumValue("Uniform", (global::Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsStretch)2);
                    xamlType = xamlUserType;
                }
                break;

            case 117:  // ObdaRix.Presentation.Settings.WorkspaceDialog
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("Microsoft.UI.Xaml.Controls.ContentDialog"));
                    xamlUserType.StaticInitializer = StaticInitializer_117_WorkspaceDialog;
                    xamlUserType.AddMemberName("ViewModel");
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;

            case 118:
                {
                    xamlType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlSystemBaseType(typeName, userType);
                }
                break;

            case 119:  // ObdaRix.Presentation.Settings.WorkspaceSheetViewModel
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("ObdaRix.Presentation.Observable"));
                    xamlUserType.SetIsReturnTypeStub();
                    xamlUserType.StaticInitializer = StaticInitializer_119_WorkspaceSheetViewModel;
                    xamlUserType.SetIsLocalType();
                    xamlType = xamlUserType;
                }
                break;

            case 120:  // Microsoft.UI.Xaml.Controls.TreeViewNode
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        GetXamlTypeByName("Microsoft.UI.Xaml.DependencyObject"));
                    xamlUserType.Activator = Activate_120_TreeViewNode;
                    xamlUserType.StaticInitializer = StaticInitializer_120_TreeViewNode;
                    xamlUserType.AddMemberName("Children");
                    xamlUserType.AddMemberName("Content");
                    xamlUserType.AddMemberName("Depth");
                    xamlUserType.AddMemberName("HasChildren");
                    xamlUserType.AddMemberName("HasUnrealizedChildren");
                    xamlUserType.AddMemberName("IsExpanded");
                    xamlUserType.AddMemberName("Parent");
                    xamlUserType.SetIsBindable();
                    xamlType = xamlUserType;
                }
                break;

            case 121:  // System.Collections.Generic.IList<Microsoft.UI.Xaml.Controls.TreeViewNode>
                {
                    xamlUserType = new global::ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo.XamlUserType(this, typeName, userType,
                        null);
                    xamlUserType.SetIsReturnTypeStub();
                    xamlUserType.StaticInitializer = StaticInitializer_121_IList;
                    xamlUserType.CollectionAdd = VectorAdd_121_IList;
                    xamlType = xamlUserType;
                }
                break;

            }
            return xamlType;
        }
    }
}
#pragma warning restore 1591
