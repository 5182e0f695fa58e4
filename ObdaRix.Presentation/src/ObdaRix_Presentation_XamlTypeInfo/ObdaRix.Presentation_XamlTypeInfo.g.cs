namespace ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo {

	[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2609")]
	[global::System.Diagnostics.DebuggerNonUserCode]
    internal partial class XamlTypeInfoProvider {
        private string[] _typeNameTable;
        private global::System.Type[] _typeTable;
        private global::System.Collections.Generic.List<global::Microsoft.UI.Xaml.Markup.IXamlMetadataProvider> _otherProviders;

        public global::Microsoft.UI.Xaml.Markup.IXamlType GetXamlTypeByType(global::System.Type type)
        {
            global::Microsoft.UI.Xaml.Markup.IXamlType xamlType;
            lock (_xamlTypeCacheByType)
            {
                // Guard against duplicated trip Xaml files in projects causing 
                //duplicated additions of Microsoft.UI.Xaml.Markup.IXamlMetaData providers
                if (_xamlTypeCacheByType.TryGetValue(type, out xamlType))
                {
                    return xamlType;
                }

                int typeIndex = LookupTypeIndexByType(type);
                if (typeIndex != -1)
                {
                    xamlType = CreateXamlType(typeIndex);
                }

                var usrType = xamlType as XamlUserType;
                if (xamlType == null || (usrType != null && usrType.IsReturnTypeStub && !usrType.IsLocalType))
                {
                    global::Microsoft.UI.Xaml.Markup.IXamlType newXamlType = CheckOtherMetadataProvidersForType(type);
                    if (newXamlType != null)
                    {
                        if(newXamlType.IsConstructible || xamlType == null)
                        {
                            xamlType = newXamlType;
                        }
                    }
                }

                if (xamlType != null)
                {
                    _xamlTypeCacheByName.Add(xamlType.FullName, xamlType);
                    _xamlTypeCacheByType.Add(xamlType.UnderlyingType, xamlType);
                }
            }
            return xamlType;
        }

        public global::Microsoft.UI.Xaml.Markup.IXamlType GetXamlTypeByName(string typeName)
        {
            if (string.IsNullOrEmpty(typeName))
                return null;

            global::Microsoft.UI.Xaml.Markup.IXamlType xamlType;
            lock (_xamlTypeCacheByType)
            { 
                // Guard against duplicated trip Xaml files in projects causing 
                // duplicated additions of Microsoft.UI.Xaml.Markup.IXamlMetaData providers
                if (_xamlTypeCacheByName.TryGetValue(typeName, out xamlType))
                {
                    return xamlType;
                }
                int typeIndex = LookupTypeIndexByName(typeName);
                if (typeIndex != -1)
                {
                    xamlType = CreateXamlType(typeIndex);
                }

                XamlUserType usrType = xamlType as XamlUserType;
                if (xamlType == null || (usrType != null && usrType.IsReturnTypeStub && !usrType.IsLocalType))
                {
                    global::Microsoft.UI.Xaml.Markup.IXamlType newXamlType = CheckOtherMetadataProvidersForName(typeName);
                    if (newXamlType != null)
                    {
                        if (newXamlType.IsConstructible || xamlType == null)
                        {
                            xamlType = newXamlType;
                        }
                    }
                }

                if (xamlType != null)
                {
                    _xamlTypeCacheByName.Add(xamlType.FullName, xamlType);
                    _xamlTypeCacheByType.Add(xamlType.UnderlyingType, xamlType);
                }
            }
        return xamlType;
        }

        public global::Microsoft.UI.Xaml.Markup.IXamlMember GetMemberByLongName(string longMemberName)
        {
            if (string.IsNullOrEmpty(longMemberName))
                return null;

            global::Microsoft.UI.Xaml.Markup.IXamlMember xamlMember;
            lock (_xamlMembers)
            {
                if (_xamlMembers.TryGetValue(longMemberName, out xamlMember))
                {
                    return xamlMember;
                }

                xamlMember = CreateXamlMember(longMemberName);
                if (xamlMember != null)
                {
                    _xamlMembers.Add(longMemberName, xamlMember);
                }

            }

            return xamlMember;
        }


        private void InitTypeTables()
        {
            _typeNameTable = new string[122];

            _typeNameTable[0] = "Microsoft.UI.Xaml.Controls.ProgressBar";
            _typeNameTable[1] = "Microsoft.UI.Xaml.Controls.Primitives.RangeBase";
            _typeNameTable[2] = "Boolean";
            _typeNameTable[3] = "Microsoft.UI.Xaml.Controls.ProgressBarTemplateSettings";
            _typeNameTable[4] = "Microsoft.UI.Xaml.DependencyObject";
            _typeNameTable[5] = "Microsoft.UI.Xaml.Controls.InfoBar";
            _typeNameTable[6] = "Microsoft.UI.Xaml.Controls.Control";
            _typeNameTable[7] = "Object";
            _typeNameTable[8] = "String";
            _typeNameTable[9] = "Microsoft.UI.Xaml.Controls.InfoBarSeverity";
            _typeNameTable[10] = "System.Enum";
            _typeNameTable[11] = "System.ValueType";
            _typeNameTable[12] = "Microsoft.UI.Xaml.Controls.Primitives.ButtonBase";
            _typeNameTable[13] = "System.Windows.Input.ICommand";
            _typeNameTable[14] = "Microsoft.UI.Xaml.Style";
            _typeNameTable[15] = "Microsoft.UI.Xaml.DataTemplate";
            _typeNameTable[16] = "Microsoft.UI.Xaml.Controls.IconSource";
            _typeNameTable[17] = "Microsoft.UI.Xaml.Controls.InfoBarTemplateSettings";
            _typeNameTable[18] = "ObdaRix.Presentation.BusyButton";
            _typeNameTable[19] = "Microsoft.UI.Xaml.Controls.Button";
            _typeNameTable[20] = "Microsoft.UI.Xaml.Controls.ContentControl";
            _typeNameTable[21] = "ObdaRix.Presentation.BusyAction";
            _typeNameTable[22] = "ObdaRix.Presentation.Observable";
            _typeNameTable[23] = "ObdaRix.Presentation.RecordingTrimStrip";
            _typeNameTable[24] = "Microsoft.UI.Xaml.Controls.UserControl";
            _typeNameTable[25] = "ObdaRix.Domain.ClipRange";
            _typeNameTable[26] = "TimeSpan";
            _typeNameTable[27] = "Microsoft.UI.Xaml.Controls.ProgressRing";
            _typeNameTable[28] = "Double";
            _typeNameTable[29] = "Microsoft.UI.Xaml.Controls.ProgressRingTemplateSettings";
            _typeNameTable[30] = "ObdaRix.Presentation.RecordingCard";
            _typeNameTable[31] = "Microsoft.UI.Xaml.Window";
            _typeNameTable[32] = "ObdaRix.Text.RecordingText";
            _typeNameTable[33] = "ObdaRix.Presentation.RecordingControls";
            _typeNameTable[34] = "ObdaRix.Text.RecordingControlsText";
            _typeNameTable[35] = "Microsoft.UI.Xaml.Controls.DropDownButton";
            _typeNameTable[36] = "ObdaRix.Presentation.RecordingSetupBar";
            _typeNameTable[37] = "ObdaRix.Domain.RecordingFormat";
            _typeNameTable[38] = "ObdaRix.Presentation.TimelineKnob";
            _typeNameTable[39] = "ObdaRix.Presentation.SettingsSection";
            _typeNameTable[40] = "ObdaRix.Presentation.SettingsViewModel";
            _typeNameTable[41] = "Microsoft.UI.Xaml.Controls.ItemsRepeater";
            _typeNameTable[42] = "Microsoft.UI.Xaml.FrameworkElement";
            _typeNameTable[43] = "Microsoft.UI.Xaml.Controls.Layout";
            _typeNameTable[44] = "Microsoft.UI.Xaml.Media.Brush";
            _typeNameTable[45] = "Microsoft.UI.Xaml.Controls.ItemCollectionTransitionProvider";
            _typeNameTable[46] = "Microsoft.UI.Xaml.Controls.ItemsSourceView";
            _typeNameTable[47] = "Microsoft.UI.Xaml.Controls.StackLayout";
            _typeNameTable[48] = "Microsoft.UI.Xaml.Controls.VirtualizingLayout";
            _typeNameTable[49] = "Microsoft.UI.Xaml.Controls.Orientation";
            _typeNameTable[50] = "Microsoft.UI.Xaml.Controls.IndexBasedLayoutOrientation";
            _typeNameTable[51] = "ObdaRix.Presentation.AboutPage";
            _typeNameTable[52] = "ObdaRix.Presentation.SignInView";
            _typeNameTable[53] = "ObdaRix.Presentation.SignInViewModel";
            _typeNameTable[54] = "ObdaRix.Presentation.PurchaseNotices";
            _typeNameTable[55] = "ObdaRix.Presentation.PurchaseViewModel";
            _typeNameTable[56] = "ObdaRix.Presentation.AccessWindow";
            _typeNameTable[57] = "ObdaRix.Presentation.AccessViewModel";
            _typeNameTable[58] = "ObdaRix.Presentation.SettingRow";
            _typeNameTable[59] = "Microsoft.UI.Xaml.Visibility";
            _typeNameTable[60] = "ObdaRix.Presentation.AccountPage";
            _typeNameTable[61] = "ObdaRix.Presentation.AdvancedDiagnosticsSection";
            _typeNameTable[62] = "ObdaRix.Presentation.ChoiceComboBox";
            _typeNameTable[63] = "Microsoft.UI.Xaml.Controls.ComboBox";
            _typeNameTable[64] = "Microsoft.UI.Xaml.Controls.ItemsControl";
            _typeNameTable[65] = "ObdaRix.Presentation.AdvancedEncodingSection";
            _typeNameTable[66] = "ObdaRix.Presentation.DisplayPicker";
            _typeNameTable[67] = "ObdaRix.Presentation.AdvancedTransportSection";
            _typeNameTable[68] = "ObdaRix.Presentation.AdvancedPage";
            _typeNameTable[69] = "ObdaRix.Presentation.AppIconView";
            _typeNameTable[70] = "ObdaRix.Presentation.AppIcon";
            _typeNameTable[71] = "ObdaRix.Presentation.CameraPage";
            _typeNameTable[72] = "ObdaRix.Presentation.DisplayTemplates";
            _typeNameTable[73] = "Microsoft.UI.Xaml.ResourceDictionary";
            _typeNameTable[74] = "ObdaRix.Presentation.ConnectionPage";
            _typeNameTable[75] = "ObdaRix.Presentation.DisplaysPage";
            _typeNameTable[76] = "ObdaRix.Presentation.GeneralPage";
            _typeNameTable[77] = "ObdaRix.Presentation.LinkDiagram";
            _typeNameTable[78] = "ObdaRix.Presentation.LinkAppearance";
            _typeNameTable[79] = "Microsoft.UI.Xaml.Controls.PipsPager";
            _typeNameTable[80] = "Int32";
            _typeNameTable[81] = "Microsoft.UI.Xaml.Controls.PipsPagerButtonVisibility";
            _typeNameTable[82] = "Microsoft.UI.Xaml.Controls.PipsPagerTemplateSettings";
            _typeNameTable[83] = "Microsoft.UI.Xaml.Controls.PipsPagerWrapMode";
            _typeNameTable[84] = "ObdaRix.Presentation.ProTourView";
            _typeNameTable[85] = "ObdaRix.Presentation.ProTourViewModel";
            _typeNameTable[86] = "ObdaRix.Presentation.OnboardingWindow";
            _typeNameTable[87] = "ObdaRix.Presentation.OnboardingViewModel";
            _typeNameTable[88] = "Microsoft.UI.Xaml.Controls.NavigationView";
            _typeNameTable[89] = "Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible";
            _typeNameTable[90] = "Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode";
            _typeNameTable[91] = "System.Collections.Generic.IList`1<Object>";
            _typeNameTable[92] = "Microsoft.UI.Xaml.Controls.AutoSuggestBox";
            _typeNameTable[93] = "Microsoft.UI.Xaml.UIElement";
            _typeNameTable[94] = "Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode";
            _typeNameTable[95] = "Microsoft.UI.Xaml.Controls.StyleSelector";
            _typeNameTable[96] = "Microsoft.UI.Xaml.Controls.DataTemplateSelector";
            _typeNameTable[97] = "Microsoft.UI.Xaml.Controls.NavigationViewOverflowLabelMode";
            _typeNameTable[98] = "Microsoft.UI.Xaml.Controls.NavigationViewSelectionFollowsFocus";
            _typeNameTable[99] = "Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled";
            _typeNameTable[100] = "Microsoft.UI.Xaml.Controls.NavigationViewTemplateSettings";
            _typeNameTable[101] = "Microsoft.UI.Xaml.Controls.NavigationViewItem";
            _typeNameTable[102] = "Microsoft.UI.Xaml.Controls.NavigationViewItemBase";
            _typeNameTable[103] = "Microsoft.UI.Xaml.Controls.IconElement";
            _typeNameTable[104] = "Microsoft.UI.Xaml.Controls.InfoBadge";
            _typeNameTable[105] = "ObdaRix.Presentation.SoundPage";
            _typeNameTable[106] = "ObdaRix.Presentation.ToolboxPage";
            _typeNameTable[107] = "ObdaRix.Presentation.SettingsWindow";
            _typeNameTable[108] = "ObdaRix.Presentation.SmoothnessPatternWindow";
            _typeNameTable[109] = "ObdaRix.Text.SmoothnessText";
            _typeNameTable[110] = "ObdaRix.Presentation.CaptureKeyBox";
            _typeNameTable[111] = "ObdaRix.Presentation.CaptureShortcutRowItem";
            _typeNameTable[112] = "ObdaRix.Presentation.TransfersWindow";
            _typeNameTable[113] = "ObdaRix.Presentation.TransfersViewModel";
            _typeNameTable[114] = "Microsoft.UI.Xaml.Controls.UniformGridLayout";
            _typeNameTable[115] = "Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsJustification";
            _typeNameTable[116] = "Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsStretch";
            _typeNameTable[117] = "ObdaRix.Presentation.WorkspaceDialog";
            _typeNameTable[118] = "Microsoft.UI.Xaml.Controls.ContentDialog";
            _typeNameTable[119] = "ObdaRix.Presentation.WorkspaceSheetViewModel";
            _typeNameTable[120] = "Microsoft.UI.Xaml.Controls.TreeViewNode";
            _typeNameTable[121] = "System.Collections.Generic.IList`1<Microsoft.UI.Xaml.Controls.TreeViewNode>";

            _typeTable = new global::System.Type[122];

            _typeTable[0] = typeof(global::Microsoft.UI.Xaml.Controls.ProgressBar);
            _typeTable[1] = typeof(global::Microsoft.UI.Xaml.Controls.Primitives.RangeBase);
            _typeTable[2] = typeof(bool);
            _typeTable[3] = typeof(global::Microsoft.UI.Xaml.Controls.ProgressBarTemplateSettings);
            _typeTable[4] = typeof(global::Microsoft.UI.Xaml.DependencyObject);
            _typeTable[5] = typeof(global::Microsoft.UI.Xaml.Controls.InfoBar);
            _typeTable[6] = typeof(global::Microsoft.UI.Xaml.Controls.Control);
            _typeTable[7] = typeof(object);
            _typeTable[8] = typeof(string);
            _typeTable[9] = typeof(global::Microsoft.UI.Xaml.Controls.InfoBarSeverity);
            _typeTable[10] = typeof(global::System.Enum);
            _typeTable[11] = typeof(global::System.ValueType);
            _typeTable[12] = typeof(global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase);
            _typeTable[13] = typeof(global::System.Windows.Input.ICommand);
            _typeTable[14] = typeof(global::Microsoft.UI.Xaml.Style);
            _typeTable[15] = typeof(global::Microsoft.UI.Xaml.DataTemplate);
            _typeTable[16] = typeof(global::Microsoft.UI.Xaml.Controls.IconSource);
            _typeTable[17] = typeof(global::Microsoft.UI.Xaml.Controls.InfoBarTemplateSettings);
            _typeTable[18] = typeof(global::ObdaRix.Presentation.BusyButton);
            _typeTable[19] = typeof(global::Microsoft.UI.Xaml.Controls.Button);
            _typeTable[20] = typeof(global::Microsoft.UI.Xaml.Controls.ContentControl);
            _typeTable[21] = typeof(global::ObdaRix.Presentation.BusyAction);
            _typeTable[22] = typeof(global::ObdaRix.Presentation.Observable);
            _typeTable[23] = typeof(global::ObdaRix.Presentation.RecordingTrimStrip);
            _typeTable[24] = typeof(global::Microsoft.UI.Xaml.Controls.UserControl);
            _typeTable[25] = typeof(global::ObdaRix.Domain.ClipRange);
            _typeTable[26] = typeof(global::System.TimeSpan);
            _typeTable[27] = typeof(global::Microsoft.UI.Xaml.Controls.ProgressRing);
            _typeTable[28] = typeof(double);
            _typeTable[29] = typeof(global::Microsoft.UI.Xaml.Controls.ProgressRingTemplateSettings);
            _typeTable[30] = typeof(global::ObdaRix.Presentation.RecordingCard);
            _typeTable[31] = typeof(global::Microsoft.UI.Xaml.Window);
            _typeTable[32] = typeof(global::ObdaRix.Text.RecordingText);
            _typeTable[33] = typeof(global::ObdaRix.Presentation.RecordingControls);
            _typeTable[34] = typeof(global::ObdaRix.Text.RecordingControlsText);
            _typeTable[35] = typeof(global::Microsoft.UI.Xaml.Controls.DropDownButton);
            _typeTable[36] = typeof(global::ObdaRix.Presentation.RecordingSetupBar);
            _typeTable[37] = typeof(global::ObdaRix.Domain.RecordingFormat);
            _typeTable[38] = typeof(global::ObdaRix.Presentation.TimelineKnob);
            _typeTable[39] = typeof(global::ObdaRix.Presentation.SettingsSection);
            _typeTable[40] = typeof(global::ObdaRix.Presentation.SettingsViewModel);
            _typeTable[41] = typeof(global::Microsoft.UI.Xaml.Controls.ItemsRepeater);
            _typeTable[42] = typeof(global::Microsoft.UI.Xaml.FrameworkElement);
            _typeTable[43] = typeof(global::Microsoft.UI.Xaml.Controls.Layout);
            _typeTable[44] = typeof(global::Microsoft.UI.Xaml.Media.Brush);
            _typeTable[45] = typeof(global::Microsoft.UI.Xaml.Controls.ItemCollectionTransitionProvider);
            _typeTable[46] = typeof(global::Microsoft.UI.Xaml.Controls.ItemsSourceView);
            _typeTable[47] = typeof(global::Microsoft.UI.Xaml.Controls.StackLayout);
            _typeTable[48] = typeof(global::Microsoft.UI.Xaml.Controls.VirtualizingLayout);
            _typeTable[49] = typeof(global::Microsoft.UI.Xaml.Controls.Orientation);
            _typeTable[50] = typeof(global::Microsoft.UI.Xaml.Controls.IndexBasedLayoutOrientation);
            _typeTable[51] = typeof(global::ObdaRix.Presentation.AboutPage);
            _typeTable[52] = typeof(global::ObdaRix.Presentation.SignInView);
            _typeTable[53] = typeof(global::ObdaRix.Presentation.SignInViewModel);
            _typeTable[54] = typeof(global::ObdaRix.Presentation.PurchaseNotices);
            _typeTable[55] = typeof(global::ObdaRix.Presentation.PurchaseViewModel);
            _typeTable[56] = typeof(global::ObdaRix.Presentation.AccessWindow);
            _typeTable[57] = typeof(global::ObdaRix.Presentation.AccessViewModel);
            _typeTable[58] = typeof(global::ObdaRix.Presentation.SettingRow);
            _typeTable[59] = typeof(global::Microsoft.UI.Xaml.Visibility);
            _typeTable[60] = typeof(global::ObdaRix.Presentation.AccountPage);
            _typeTable[61] = typeof(global::ObdaRix.Presentation.AdvancedDiagnosticsSection);
            _typeTable[62] = typeof(global::ObdaRix.Presentation.ChoiceComboBox);
            _typeTable[63] = typeof(global::Microsoft.UI.Xaml.Controls.ComboBox);
            _typeTable[64] = typeof(global::Microsoft.UI.Xaml.Controls.ItemsControl);
            _typeTable[65] = typeof(global::ObdaRix.Presentation.AdvancedEncodingSection);
            _typeTable[66] = typeof(global::ObdaRix.Presentation.DisplayPicker);
            _typeTable[67] = typeof(global::ObdaRix.Presentation.AdvancedTransportSection);
            _typeTable[68] = typeof(global::ObdaRix.Presentation.AdvancedPage);
            _typeTable[69] = typeof(global::ObdaRix.Presentation.AppIconView);
            _typeTable[70] = typeof(global::ObdaRix.Presentation.AppIcon);
            _typeTable[71] = typeof(global::ObdaRix.Presentation.CameraPage);
            _typeTable[72] = typeof(global::ObdaRix.Presentation.DisplayTemplates);
            _typeTable[73] = typeof(global::Microsoft.UI.Xaml.ResourceDictionary);
            _typeTable[74] = typeof(global::ObdaRix.Presentation.ConnectionPage);
            _typeTable[75] = typeof(global::ObdaRix.Presentation.DisplaysPage);
            _typeTable[76] = typeof(global::ObdaRix.Presentation.GeneralPage);
            _typeTable[77] = typeof(global::ObdaRix.Presentation.LinkDiagram);
            _typeTable[78] = typeof(global::ObdaRix.Presentation.LinkAppearance);
            _typeTable[79] = typeof(global::Microsoft.UI.Xaml.Controls.PipsPager);
            _typeTable[80] = typeof(int);
            _typeTable[81] = typeof(global::Microsoft.UI.Xaml.Controls.PipsPagerButtonVisibility);
            _typeTable[82] = typeof(global::Microsoft.UI.Xaml.Controls.PipsPagerTemplateSettings);
            _typeTable[83] = typeof(global::Microsoft.UI.Xaml.Controls.PipsPagerWrapMode);
            _typeTable[84] = typeof(global::ObdaRix.Presentation.ProTourView);
            _typeTable[85] = typeof(global::ObdaRix.Presentation.ProTourViewModel);
            _typeTable[86] = typeof(global::ObdaRix.Presentation.OnboardingWindow);
            _typeTable[87] = typeof(global::ObdaRix.Presentation.OnboardingViewModel);
            _typeTable[88] = typeof(global::Microsoft.UI.Xaml.Controls.NavigationView);
            _typeTable[89] = typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible);
            _typeTable[90] = typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode);
            _typeTable[91] = typeof(global::System.Collections.Generic.IList<object>);
            _typeTable[92] = typeof(global::Microsoft.UI.Xaml.Controls.AutoSuggestBox);
            _typeTable[93] = typeof(global::Microsoft.UI.Xaml.UIElement);
            _typeTable[94] = typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode);
            _typeTable[95] = typeof(global::Microsoft.UI.Xaml.Controls.StyleSelector);
            _typeTable[96] = typeof(global::Microsoft.UI.Xaml.Controls.DataTemplateSelector);
            _typeTable[97] = typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewOverflowLabelMode);
            _typeTable[98] = typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewSelectionFollowsFocus);
            _typeTable[99] = typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewShoulderNavigationEnabled);
            _typeTable[100] = typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewTemplateSettings);
            _typeTable[101] = typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewItem);
            _typeTable[102] = typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewItemBase);
            _typeTable[103] = typeof(global::Microsoft.UI.Xaml.Controls.IconElement);
            _typeTable[104] = typeof(global::Microsoft.UI.Xaml.Controls.InfoBadge);
            _typeTable[105] = typeof(global::ObdaRix.Presentation.SoundPage);
            _typeTable[106] = typeof(global::ObdaRix.Presentation.ToolboxPage);
            _typeTable[107] = typeof(global::ObdaRix.Presentation.SettingsWindow);
            _typeTable[108] = typeof(global::ObdaRix.Presentation.SmoothnessPatternWindow);
            _typeTable[109] = typeof(global::ObdaRix.Text.SmoothnessText);
            _typeTable[110] = typeof(global::ObdaRix.Presentation.CaptureKeyBox);
            _typeTable[111] = typeof(global::ObdaRix.Presentation.CaptureShortcutRowItem);
            _typeTable[112] = typeof(global::ObdaRix.Presentation.TransfersWindow);
            _typeTable[113] = typeof(global::ObdaRix.Presentation.TransfersViewModel);
            _typeTable[114] = typeof(global::Microsoft.UI.Xaml.Controls.UniformGridLayout);
            _typeTable[115] = typeof(global::Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsJustification);
            _typeTable[116] = typeof(global::Microsoft.UI.Xaml.Controls.UniformGridLayoutItemsStretch);
            _typeTable[117] = typeof(global::ObdaRix.Presentation.WorkspaceDialog);
            _typeTable[118] = typeof(global::Microsoft.UI.Xaml.Controls.ContentDialog);
            _typeTable[119] = typeof(global::ObdaRix.Presentation.WorkspaceSheetViewModel);
            _typeTable[120] = typeof(global::Microsoft.UI.Xaml.Controls.TreeViewNode);
            _typeTable[121] = typeof(global::System.Collections.Generic.IList<global::Microsoft.UI.Xaml.Controls.TreeViewNode>);

        }
        private int LookupTypeIndexByName(string typeName)
        {
            if (_typeNameTable == null)
            {
                InitTypeTables();
            }

            for (int i=0; i<_typeNameTable.Length; i++)
            {
                if(0 == string.CompareOrdinal(_typeNameTable[i], typeName))
                {
                    return i;
                }
            }
            return -1;
        }
        private int LookupTypeIndexByType(global::System.Type type)
        {
            if (_typeTable == null)
            {
                InitTypeTables();
            }

            for (int i=0; i<_typeTable.Length; i++)
            {
                if(type == _typeTable[i])
                {
                    return i;
                }
            }
            return -1;
        }
        private object Activate_0_ProgressBar() { return new global::Microsoft.UI.Xaml.Controls.ProgressBar();}
        private object Activate_5_InfoBar() { return new global::Microsoft.UI.Xaml.Controls.InfoBar();}
        private object Activate_17_InfoBarTemplateSettings() { return new global::Microsoft.UI.Xaml.Controls.InfoBarTemplateSettings();}
        private object Activate_18_BusyButton() { return new global::ObdaRix.Presentation.BusyButton();}
        private object Activate_23_RecordingTrimStrip() { return new global::ObdaRix.Presentation.RecordingTrimStrip();}
        private object Activate_27_ProgressRing() { return new global::Microsoft.UI.Xaml.Controls.ProgressRing();}
        private object Activate_35_DropDownButton() { return new global::Microsoft.UI.Xaml.Controls.DropDownButton();}
        private object Activate_38_TimelineKnob() { return new global::ObdaRix.Presentation.TimelineKnob();}
        private object Activate_41_ItemsRepeater() { return new global::Microsoft.UI.Xaml.Controls.ItemsRepeater();}
        private object Activate_45_ItemCollectionTransitionProvider() { return new global::Microsoft.UI.Xaml.Controls.ItemCollectionTransitionProvider();}
        private object Activate_47_StackLayout() { return new global::Microsoft.UI.Xaml.Controls.StackLayout();}
        private object Activate_48_VirtualizingLayout() { return new global::Microsoft.UI.Xaml.Controls.VirtualizingLayout();}
        private object Activate_51_AboutPage() { return new global::ObdaRix.Presentation.AboutPage();}
        private object Activate_52_SignInView() { return new global::ObdaRix.Presentation.SignInView();}
        private object Activate_54_PurchaseNotices() { return new global::ObdaRix.Presentation.PurchaseNotices();}
        private object Activate_58_SettingRow() { return new global::ObdaRix.Presentation.SettingRow();}
        private object Activate_60_AccountPage() { return new global::ObdaRix.Presentation.AccountPage();}
        private object Activate_61_AdvancedDiagnosticsSection() { return new global::ObdaRix.Presentation.AdvancedDiagnosticsSection();}
        private object Activate_62_ChoiceComboBox() { return new global::ObdaRix.Presentation.ChoiceComboBox();}
        private object Activate_65_AdvancedEncodingSection() { return new global::ObdaRix.Presentation.AdvancedEncodingSection();}
        private object Activate_66_DisplayPicker() { return new global::ObdaRix.Presentation.DisplayPicker();}
        private object Activate_67_AdvancedTransportSection() { return new global::ObdaRix.Presentation.AdvancedTransportSection();}
        private object Activate_68_AdvancedPage() { return new global::ObdaRix.Presentation.AdvancedPage();}
        private object Activate_69_AppIconView() { return new global::ObdaRix.Presentation.AppIconView();}
        private object Activate_71_CameraPage() { return new global::ObdaRix.Presentation.CameraPage();}
        private object Activate_72_DisplayTemplates() { return new global::ObdaRix.Presentation.DisplayTemplates();}
        private object Activate_74_ConnectionPage() { return new global::ObdaRix.Presentation.ConnectionPage();}
        private object Activate_75_DisplaysPage() { return new global::ObdaRix.Presentation.DisplaysPage();}
        private object Activate_76_GeneralPage() { return new global::ObdaRix.Presentation.GeneralPage();}
        private object Activate_77_LinkDiagram() { return new global::ObdaRix.Presentation.LinkDiagram();}
        private object Activate_79_PipsPager() { return new global::Microsoft.UI.Xaml.Controls.PipsPager();}
        private object Activate_84_ProTourView() { return new global::ObdaRix.Presentation.ProTourView();}
        private object Activate_88_NavigationView() { return new global::Microsoft.UI.Xaml.Controls.NavigationView();}
        private object Activate_100_NavigationViewTemplateSettings() { return new global::Microsoft.UI.Xaml.Controls.NavigationViewTemplateSettings();}
        private object Activate_101_NavigationViewItem() { return new global::Microsoft.UI.Xaml.Controls.NavigationViewItem();}
        private object Activate_104_InfoBadge() { return new global::Microsoft.UI.Xaml.Controls.InfoBadge();}
        private object Activate_105_SoundPage() { return new global::ObdaRix.Presentation.SoundPage();}
        private object Activate_106_ToolboxPage() { return new global::ObdaRix.Presentation.ToolboxPage();}
        private object Activate_110_CaptureKeyBox() { return new global::ObdaRix.Presentation.CaptureKeyBox();}
        private object Activate_114_UniformGridLayout() { return new global::Microsoft.UI.Xaml.Controls.UniformGridLayout();}
        private object Activate_120_TreeViewNode() { return new global::Microsoft.UI.Xaml.Controls.TreeViewNode();}
        private void StaticInitializer_0_ProgressBar() {global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ProgressBar).TypeHandle);}
        private void StaticInitializer_3_ProgressBarTemplateSettings() {global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ProgressBarTemplateSettings).TypeHandle);}
        private void StaticInitializer_5_InfoBar() {global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.InfoBar).TypeHandle);}
        private void StaticInitializer_9_InfoBarSeverity() {global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.InfoBarSeverity).TypeHandle);}
        private void StaticInitializer_10_Enum() {global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Enum).TypeHandle);}
        private void StaticInitializer_11_ValueType() {global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.ValueType).TypeHandle);}
        private void StaticInitializer_13_ICommand() {global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Windows.Input.ICommand).TypeHandle);}
        private void StaticInitializer_17_InfoBarTemplateSettings() {global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.InfoBarTemplateSettings).TypeHandle);}
        private void StaticInitializer_18_BusyButton() {global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ObdaRix.Presentation.BusyButton).TypeHandle);}
        private void StaticInitializer_21_BusyAction() {global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ObdaRix.Presentation.BusyAction).TypeHandle);}
        private void StaticInitializer_22_Observable() {global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ObdaRix.Presentation.Observable).TypeHandle);}
        private void StaticInitializer_23_RecordingTrimStrip() {global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ObdaRix.Presentation.RecordingTrimStrip).TypeHandle);}
        private void StaticInitializer_25_ClipRange() {global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ObdaRix.Domain.ClipRange).TypeHandle);}
        private void StaticInitializer_26_TimeSpan() {global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.TimeSpan).TypeHandle);}
        private void StaticInitializer_27_ProgressRing() {global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ProgressRing).TypeHandle);}
        private void StaticInitializer_29_ProgressRingTemplateSettings() {global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ProgressRingTemplateSettings).TypeHandle);}
    }
}
