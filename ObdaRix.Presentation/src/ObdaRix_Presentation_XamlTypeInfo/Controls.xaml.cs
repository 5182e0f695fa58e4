using System.CodeDom.Compiler;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Windows.UI.Text;
using System.Collections.Immutable;
using Microsoft.UI.Xaml.Data;
using System.Text.Json;
using ObdaRix.Presentation.Common.Design;
using ObdaRix.Presentation.System.Views.Controls;
using ObdaRix.Presentation.Material.Controls;
using ObdaRix.Presentation.Services.Recording;
using ObdaRix.Presentation.Landing;
using Microsoft.UI.Dispatching;
using System.ComponentModel.Design;
using ObdaRix.Presentation.Core;

namespace ObdaRix.Presentation.ObdaRix_Presentation_XamlTypeInfo
{
	[GeneratedCode("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2609")]
	[global::System.Diagnostics.DebuggerNonUserCode]
	internal partial class XamlTypeInfoProvider
	{
		List<IXamlMetadataProvider> _otherProviders;
		List<IXamlMetadataProvider> OtherProviders
		{
			get
			{
				if(_otherProviders == null)
				{
					List<IXamlMetadataProvider> prov_otherProviders = new List<IXamlMetadataProvider>();
					IXamlMetadataProvider prov0 = new global::Microsoft.UI.Xaml.XamlTypeInfo.XamlControlsXamlMetaDataProvider();
					prov_otherProviders.Add(prov0);
					_otherProviders = prov_otherProviders;
				}

				return _otherProviders;
			}
		}

		IXamlType CheckOtherMetadataProvidersForName(string typeName)
		{
			IXamlType returnValue = null;
			IXamlType firstButNotConstructableReturn = null;
			foreach (var prov in OtherProviders)
			{
				returnValue = prov.GetXamlType(typeName);
				if (returnValue != null)
				{
					// Only return a type that is constructable
					if (returnValue.IsConstructible) return returnValue;

					// This type is not constructable; keep it as a fallback in case no constructable one is found.
					firstButNotConstructableReturn = returnValue;
				}
			}

			return firstButNotConstructableReturn;
		}

		IXamlType CheckOtherMetadataProvidersForType(Type type)
		{
			IXamlType returnValue = null;
			IXamlType firstButNotConstructableReturn = null;
			foreach (var prov in OtherProviders)
			{
				returnValue = prov.GetXamlType(type);
				if (returnValue != null)
				{
					// Only return a type that is constructable
					if (returnValue.IsConstructible) return returnValue;

					// This type is not constructable; keep it as a fallback in case no constructable one is found.
					firstButNotConstructableReturn = returnValue;
				}
			}

			return firstButNotConstructableReturn;
		}

		private object get_0_ProgressBar_IsIndeterminate(object instance)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.ProgressBar)instance;
			return that.IsIndeterminate;
		}
		private void set_0_ProgressBar_IsIndeterminate(object instance, object Value)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.ProgressBar)instance;
			that.IsIndeterminate = (global::System.Boolean)Value;
		}
		private object get_1_ProgressBar_ShowError(object instance)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.ProgressBar)instance;
			return that.ShowError;
		}
		private void set_1_ProgressBar_ShowError(object instance, object Value)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.ProgressBar)instance;
			that.ShowError = (global::System.Boolean)Value;
		}
		private object get_2_ProgressBar_ShowPaused(object instance)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.ProgressBar)instance;
			return that.ShowPaused;
		}
		private void set_2_ProgressBar_ShowPaused(object instance, object Value)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.ProgressBar)instance;
			that.ShowPaused = (global::System.Boolean)Value;
		}
		private object get_3_ProgressBar_TemplateSettings(object instance)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.ProgressBar)instance;
			return that.TemplateSettings;
		}

        private object get_4_InfoBar_Content(object instance)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
			return that.Content;
		}
		private void set_4_InfoBar_Content(object instance, object Value)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
			that.Content = (global::System.Object)Value;
		}
		private object get_5_InfoBar_IsClosable(object instance)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
			return that.IsClosable;
		}
		private void set_5_InfoBar_IsClosable(object instance, object Value)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
			that.IsClosable = (global::System.Boolean)Value;
		}
		private object get_6_InfoBar_IsOpen(object instance)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
			return that.IsOpen;
		}
		private void set_6_InfoBar_IsOpen(object instance, object Value)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
			that.IsOpen = (global::System.Boolean)Value;
		}
		private object get_7_InfoBar_Message(object instance)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
			return that.Message;
		}
		private void set_7_InfoBar_Message(object instance, object Value)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
			that.Message = (global::System.String)Value;
		}
		private object get_8_InfoBar_Severity(object instance)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
			return that.Severity;
		}
		private void set_8_InfoBar_Severity(object instance, object Value)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
			that.Severity = (global::Microsoft.UI.Xaml.Controls.InfoBarSeverity)Value;
		}
		private object get_9_InfoBar_ActionButton(object instance)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
			return that.ActionButton;
		}
		private void set_9_InfoBar_ActionButton(object instance, object Value)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
			that.ActionButton = (global::Microsoft.UI.Xaml.Controls.Primitives.ButtonBase)Value;
		}
		private object get_10_InfoBar_CloseButtonCommand(object instance)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
			return that.CloseButtonCommand;
		}
		private void set_10_InfoBar_CloseButtonCommand(object instance, object Value)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
			that.CloseButtonCommand = (global::System.Windows.Input.ICommand)Value;
		}
		private object get_11_InfoBar_CloseButtonCommandParameter(object instance)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
			return that.CloseButtonCommandParameter;
		}
		private void set_11_InfoBar_CloseButtonCommandParameter(object instance, object Value)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
			that.CloseButtonCommandParameter = (global::System.Object)Value;
		}
		private object get_12_InfoBar_CloseButtonStyle(object instance)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
			return that.CloseButtonStyle;
		}
		private void set_12_InfoBar_CloseButtonStyle(object instance, object Value)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
			that.CloseButtonStyle = (global::Microsoft.UI.Xaml.Style)Value;
		}
		private object get_13_InfoBar_ContentTemplate(object instance)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
			return that.ContentTemplate;
		}
		private void set_13_InfoBar_ContentTemplate(object instance, object Value)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
			that.ContentTemplate = (global::Microsoft.UI.Xaml.DataTemplate)Value;
		}
		private object get_14_InfoBar_IconSource(object instance)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
			return that.IconSource;
		}
		private void set_14_InfoBar_IconSource(object instance, object Value)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
			that.IconSource = (global::Microsoft.UI.Xaml.Controls.IconSource)Value;
		}
		private object get_15_InfoBar_IsIconVisible(object instance)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
			return that.IsIconVisible;
		}
		private void set_15_InfoBar_IsIconVisible(object instance, object Value)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
			that.IsIconVisible = (global::System.Boolean)Value;
		}
		private object get_16_InfoBar_TemplateSettings(object instance)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
			return that.TemplateSettings;
		}
		private object get_17_InfoBar_Title(object instance)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
			return that.Title;
		}
		private void set_17_InfoBar_Title(object instance, object Value)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.InfoBar)instance;
			that.Title = (global::System.String)Value;
		}

		private object get_18_BusyButton_Action(object instance)
		{
			var that = (BusyButton)instance;
			return that.Action;
		}
		private void set_18_BusyButton_Action(object instance, object Value)
		{
			var that = (BusyButton)instance;
			that.Action = (BusyAction)Value;
		}
		private object get_19_BusyButton_Text(object instance)
		{
			var that = (BusyButton)instance;
			return that.Text;
		}
		private void set_19_BusyButton_Text(object instance, object Value)
		{
			var that = (BusyButton)instance;
			that.Text = (global::System.String)Value;
		}

		private object get_20_RecordingTrimStrip_Range(object instance)
		{
			var that = (RecordingTrimStrip)instance;
			return that.Range;
		}
		private object get_21_RecordingTrimStrip_Playhead(object instance)
		{
			var that = (RecordingTrimStrip)instance;
			return that.Playhead;
		}
		private void set_21_RecordingTrimStrip_Playhead(object instance, object Value)
		{
			var that = (RecordingTrimStrip)instance;
			that.Playhead = (global::System.TimeSpan)Value;
		}
		private object get_22_ProgressRing_IsActive(object instance)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.ProgressRing)instance;
			return that.IsActive;
		}
		private void set_22_ProgressRing_IsActive(object instance, object Value)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.ProgressRing)instance;
			that.IsActive = (global::System.Boolean)Value;
		}
		private object get_23_ProgressRing_IsIndeterminate(object instance)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.ProgressRing)instance;
			return that.IsIndeterminate;
		}
		private void set_23_ProgressRing_IsIndeterminate(object instance, object Value)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.ProgressRing)instance;
			that.IsIndeterminate = (global::System.Boolean)Value;
		}
		private object get_24_ProgressRing_Maximum(object instance)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.ProgressRing)instance;
			return that.Maximum;
		}
		private void set_24_ProgressRing_Maximum(object instance, object Value)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.ProgressRing)instance;
			that.Maximum = (global::System.Double)Value;
		}
		private object get_25_ProgressRing_Minimum(object instance)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.ProgressRing)instance;
			return that.Minimum;
		}
		private void set_25_ProgressRing_Minimum(object instance, object Value)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.ProgressRing)instance;
			that.Minimum = (global::System.Double)Value;
		}
		private object get_26_ProgressRing_TemplateSettings(object instance)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.ProgressRing)instance;
			return that.TemplateSettings;
		}
		private object get_27_ProgressRing_Value(object instance)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.ProgressRing)instance;
			return that.Value;
		}
		private void set_27_ProgressRing_Value(object instance, object Value)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.ProgressRing)instance;
			that.Value = (global::System.Double)Value;
		}
		private object get_28_RecordingCard_Text(object instance)
		{
			var that = (RecordingCard)instance;
			return that.Text;
		}
		private object get_29_RecordingCard_SaveAction(object instance)
		{
			var that = (RecordingCard)instance;
			return that.SaveAction;
		}
		private object get_30_RecordingCard_SaveGifAction(object instance)
		{
			var that = (RecordingCard)instance;
			return that.SaveGifAction;
		}
		private object get_31_RecordingCard_CopyAction(object instance)
		{
			var that = (RecordingCard)instance;
			return that.CopyAction;
		}
		private object get_32_RecordingControls_Text(object instance)
		{
			var that = (RecordingControls)instance;
			return that.Text;
		}
		private object get_33_RecordingSetupBar_Text(object instance)
		{
			var that = (RecordingSetupBar)instance;
			return that.Text;
		}
		private object get_34_RecordingSetupBar_Controls(object instance)
		{
			var that = (RecordingSetupBar)instance;
			return that.Controls;
		}
		private object get_35_RecordingSetupBar_MicrophoneId(object instance)
		{
			var that = (RecordingSetupBar)instance;
			return that.MicrophoneId;
		}
		private object get_36_RecordingSetupBar_Microphone(object instance)
		{
			var that = (RecordingSetupBar)instance;
			return that.Microphone;
		}
		private object get_37_RecordingSetupBar_ComputerSound(object instance)
		{
			var that = (RecordingSetupBar)instance;
			return that.ComputerSound;
		}
		private object get_38_RecordingSetupBar_Format(object instance)
		{
			var that = (RecordingSetupBar)instance;
			return that.Format;
		}
		private object get_39_TimelineKnob_Maximum(object instance)
		{
			var that = (TimelineKnob)instance;
			return that.Maximum;
		}
		private void set_39_TimelineKnob_Maximum(object instance, object Value)
		{
			var that = (TimelineKnob)instance;
			that.Maximum = (global::System.TimeSpan)Value;
		}
		private object get_40_TimelineKnob_Value(object instance)
		{
			var that = (TimelineKnob)instance;
			return that.Value;
		}
		private void set_40_TimelineKnob_Value(object instance, object Value)
		{
			var that = (TimelineKnob)instance;
			that.Value = (global::System.TimeSpan)Value;
		}
		private object get_41_SettingsSection_ViewModel(object instance)
		{
			var that = (SettingsSection)instance;
			return that.ViewModel;
		}
		private void set_41_SettingsSection_ViewModel(object instance, object Value)
		{
			var that = (SettingsSection)instance;
			that.ViewModel = (SettingsViewModel)Value;
		}
		private object get_42_ItemsRepeater_ItemTemplate(object instance)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance;
			return that.ItemTemplate;
		}
		private void set_42_ItemsRepeater_ItemTemplate(object instance, object Value)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance;
			that.ItemTemplate = (global::System.Object)Value;
		}
		private object get_43_ItemsRepeater_ItemsSource(object instance)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance;
			return that.ItemsSource;
		}
		private void set_43_ItemsRepeater_ItemsSource(object instance, object Value)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance;
			that.ItemsSource = (global::System.Object)Value;
		}
		private object get_44_ItemsRepeater_Layout(object instance)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance;
			return that.Layout;
		}
		private void set_44_ItemsRepeater_Layout(object instance, object Value)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance;
			that.Layout = (global::Microsoft.UI.Xaml.Controls.Layout)Value;
		}
		private object get_45_ItemsRepeater_Background(object instance)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance;
			return that.Background;
		}
		private void set_45_ItemsRepeater_Background(object instance, object Value)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance;
			that.Background = (global::Microsoft.UI.Xaml.Media.Brush)Value;
		}
		private object get_46_ItemsRepeater_HorizontalCacheLength(object instance)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance;
			return that.HorizontalCacheLength;
		}
		private void set_46_ItemsRepeater_HorizontalCacheLength(object instance, object Value)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance;
			that.HorizontalCacheLength = (global::System.Double)Value;
		}
		private object get_47_ItemsRepeater_ItemTransitionProvider(object instance)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance;
			return that.ItemTransitionProvider;
		}
		private void set_47_ItemsRepeater_ItemTransitionProvider(object instance, object Value)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance;
			that.ItemTransitionProvider = (global::Microsoft.UI.Xaml.Controls.ItemCollectionTransitionProvider)Value;
		}
		private object get_48_ItemsRepeater_ItemsSourceView(object instance)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance;
			return that.ItemsSourceView;
		}
		private object get_49_ItemsRepeater_VerticalCacheLength(object instance)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance;
			return that.VerticalCacheLength;
		}
		private void set_49_ItemsRepeater_VerticalCacheLength(object instance, object Value)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.ItemsRepeater)instance;
			that.VerticalCacheLength = (global::System.Double)Value;
		}
		private object get_50_StackLayout_Spacing(object instance)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.StackLayout)instance;
			return that.Spacing;
		}
		private void set_50_StackLayout_Spacing(object instance, object Value)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.StackLayout)instance;
			that.Spacing = (global::System.Double)Value;
		}
		private object get_51_StackLayout_Orientation(object instance)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.StackLayout)instance;
			return that.Orientation;
		}
		private void set_51_StackLayout_Orientation(object instance, object Value)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.StackLayout)instance;
			that.Orientation = (global::Microsoft.UI.Xaml.Controls.Orientation)Value;
		}
		private object get_52_Layout_IndexBasedLayoutOrientation(object instance)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.Layout)instance;
			return that.IndexBasedLayoutOrientation;
		}
		private object get_53_SignInView_ViewModel(object instance)
		{
			var that = (SignInView)instance;
			return that.ViewModel;
		}
		private void set_53_SignInView_ViewModel(object instance, object Value)
		{
			var that = (SignInView)instance;
			that.ViewModel = (SignInViewModel)Value;
		}
		private object get_54_SignInView_ShowsHeading(object instance)
		{
			var that = (SignInView)instance;
			return that.ShowsHeading;
		}
		private void set_54_SignInView_ShowsHeading(object instance, object Value)
		{
			var that = (SignInView)instance;
			that.ShowsHeading = (global::System.Boolean)Value;
		}
		private object get_55_PurchaseNotices_ViewModel(object instance)
		{
			var that = (PurchaseNotices)instance;
			return that.ViewModel;
		}
		private void set_55_PurchaseNotices_ViewModel(object instance, object Value)
		{
			var that = (PurchaseNotices)instance;
			that.ViewModel = (PurchaseViewModel)Value;
		}
		private object get_56_AccessWindow_ViewModel(object instance)
		{
			var that = (AccessWindow)instance;
			return that.ViewModel;
		}
		private object get_57_SettingRow_Caption(object instance)
		{
			var that = (SettingRow)instance;
			return that.Caption;
		}
		private void set_57_SettingRow_Caption(object instance, object Value)
		{
			var that = (SettingRow)instance;
			that.Caption = (global::System.String)Value;
		}
		private object get_58_SettingRow_Header(object instance)
		{
			var that = (SettingRow)instance;
			return that.Header;
		}
		private void set_58_SettingRow_Header(object instance, object Value)
		{
			var that = (SettingRow)instance;
			that.Header = (global::System.String)Value;
		}
		private object get_59_SettingRow_Hint(object instance)
		{
			var that = (SettingRow)instance;
			return that.Hint;
		}
		private void set_59_SettingRow_Hint(object instance, object Value)
		{
			var that = (SettingRow)instance;
			that.Hint = (global::System.String)Value;
		}
		private object get_60_SettingRow_HintLabel(object instance)
		{
			var that = (SettingRow)instance;
			return that.HintLabel;
		}
		private void set_60_SettingRow_HintLabel(object instance, object Value)
		{
			var that = (SettingRow)instance;
			that.HintLabel = (global::System.String)Value;
		}
		private object get_61_SettingRow_HintVisibility(object instance)
		{
			var that = (SettingRow)instance;
			return that.HintVisibility;
		}
		private object get_62_SettingRow_CaptionVisibility(object instance)
		{
			var that = (SettingRow)instance;
			return that.CaptionVisibility;
		}
		private object get_63_AppIconView_Icon(object instance)
		{
			var that = (AppIconView)instance;
			return that.Icon;
		}
		private void set_63_AppIconView_Icon(object instance, object Value)
		{
			var that = (AppIconView)instance;
			that.Icon = (AppIcon)Value;
		}
		private object get_64_LinkDiagram_Appearance(object instance)
		{
			var that = (LinkDiagram)instance;
			return that.Appearance;
		}
		private void set_64_LinkDiagram_Appearance(object instance, object Value)
		{
			var that = (LinkDiagram)instance;
			that.Appearance = (LinkAppearance)Value;
		}

		private object get_65_PipsPager_MaxVisiblePips(object instance)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.PipsPager)instance;
			return that.MaxVisiblePips;
		}
		private void set_65_PipsPager_MaxVisiblePips(object instance, object Value)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.PipsPager)instance;
			that.MaxVisiblePips = (global::System.Int32)Value;
		}
		private object get_66_PipsPager_NumberOfPages(object instance)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.PipsPager)instance;
			return that.NumberOfPages;
		}
		private void set_66_PipsPager_NumberOfPages(object instance, object Value)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.PipsPager)instance;
			that.NumberOfPages = (global::System.Int32)Value;
		}
		private object get_67_PipsPager_SelectedPageIndex(object instance)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.PipsPager)instance;
			return that.SelectedPageIndex;
		}
		private void set_67_PipsPager_SelectedPageIndex(object instance, object Value)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.PipsPager)instance;
			that.SelectedPageIndex = (global::System.Int32)Value;
		}
		private object get_68_PipsPager_NextButtonStyle(object instance)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.PipsPager)instance;
			return that.NextButtonStyle;
		}
		private void set_68_PipsPager_NextButtonStyle(object instance, object Value)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.PipsPager)instance;
			that.NextButtonStyle = (global::Microsoft.UI.Xaml.Style)Value;
		}
		private object get_69_PipsPager_NextButtonVisibility(object instance)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.PipsPager)instance;
			return that.NextButtonVisibility;
		}
		private void set_69_PipsPager_NextButtonVisibility(object instance, object Value)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.PipsPager)instance;
			that.NextButtonVisibility = (global::Microsoft.UI.Xaml.Controls.PipsPagerButtonVisibility)Value;
		}
		private object get_70_PipsPager_NormalPipStyle(object instance)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.PipsPager)instance;
			return that.NormalPipStyle;
		}
		private void set_70_PipsPager_NormalPipStyle(object instance, object Value)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.PipsPager)instance;
			that.NormalPipStyle = (global::Microsoft.UI.Xaml.Style)Value;
		}
		private object get_71_PipsPager_Orientation(object instance)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.PipsPager)instance;
			return that.Orientation;
		}
		private void set_71_PipsPager_Orientation(object instance, object Value)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.PipsPager)instance;
			that.Orientation = (global::Microsoft.UI.Xaml.Controls.Orientation)Value;
		}
		private object get_72_PipsPager_PreviousButtonStyle(object instance)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.PipsPager)instance;
			return that.PreviousButtonStyle;
		}
		private void set_72_PipsPager_PreviousButtonStyle(object instance, object Value)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.PipsPager)instance;
			that.PreviousButtonStyle = (global::Microsoft.UI.Xaml.Style)Value;
		}
		private object get_73_PipsPager_PreviousButtonVisibility(object instance)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.PipsPager)instance;
			return that.PreviousButtonVisibility;
		}
		private void set_73_PipsPager_PreviousButtonVisibility(object instance, object Value)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.PipsPager)instance;
			that.PreviousButtonVisibility = (global::Microsoft.UI.Xaml.Controls.PipsPagerButtonVisibility)Value;
		}
		private object get_74_PipsPager_SelectedPipStyle(object instance)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.PipsPager)instance;
			return that.SelectedPipStyle;
		}
		private void set_74_PipsPager_SelectedPipStyle(object instance, object Value)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.PipsPager)instance;
			that.SelectedPipStyle = (global::Microsoft.UI.Xaml.Style)Value;
		}
		private object get_75_PipsPager_TemplateSettings(object instance)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.PipsPager)instance;
			return that.TemplateSettings;
		}
		private object get_76_PipsPager_WrapMode(object instance)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.PipsPager)instance;
			return that.WrapMode;
		}
		private void set_76_PipsPager_WrapMode(object instance, object Value)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.PipsPager)instance;
			that.WrapMode = (global::Microsoft.UI.Xaml.Controls.PipsPagerWrapMode)Value;
		}
		private object get_77_ProTourView_Upgrade(object instance)
		{
			var that = (ProTourView)instance;
			return that.Upgrade;
		}
		private void set_77_ProTourView_Upgrade(object instance, object Value)
		{
			var that = (ProTourView)instance;
			that.Upgrade = (BusyAction)Value;
		}
		private object get_78_ProTourView_ViewModel(object instance)
		{
			var that = (ProTourView)instance;
			return that.ViewModel;
		}
		private void set_78_ProTourView_ViewModel(object instance, object Value)
		{
			var that = (ProTourView)instance;
			that.ViewModel = (ProTourViewModel)Value;
		}
		private object get_79_OnboardingWindow_ViewModel(object instance)
		{
			var that = (OnboardingWindow)instance;
			return that.ViewModel;
		}
		private object get_80_NavigationView_IsBackButtonVisible(object instance)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.NavigationView)instance;
			return that.IsBackButtonVisible;
		}
		private void set_80_NavigationView_IsBackButtonVisible(object instance, object Value)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.NavigationView)instance;
			that.IsBackButtonVisible = (global::Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible)Value;
		}
		private object get_81_NavigationView_IsPaneToggleButtonVisible(object instance)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.NavigationView)instance;
			return that.IsPaneToggleButtonVisible;
		}
		private void set_81_NavigationView_IsPaneToggleButtonVisible(object instance, object Value)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.NavigationView)instance;
			that.IsPaneToggleButtonVisible = (global::System.Boolean)Value;
		}
		private object get_82_NavigationView_IsSettingsVisible(object instance)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.NavigationView)instance;
			return that.IsSettingsVisible;
		}
		private void set_82_NavigationView_IsSettingsVisible(object instance, object Value)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.NavigationView)instance;
			that.IsSettingsVisible = (global::System.Boolean)Value;
		}
		private object get_83_NavigationView_OpenPaneLength(object instance)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.NavigationView)instance;
			return that.OpenPaneLength;
		}
		private void set_83_NavigationView_OpenPaneLength(object instance, object Value)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.NavigationView)instance;
			that.OpenPaneLength = (global::System.Double)Value;
		}
		private object get_84_NavigationView_PaneDisplayMode(object instance)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.NavigationView)instance;
			return that.PaneDisplayMode;
		}
		private void set_84_NavigationView_PaneDisplayMode(object instance, object Value)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.NavigationView)instance;
			that.PaneDisplayMode = (global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode)Value;
		}
		private object get_85_NavigationView_MenuItems(object instance)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.NavigationView)instance;
			return (IList<object>)that.MenuItems;
		}
		private object get_86_NavigationView_AlwaysShowHeader(object instance)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.NavigationView)instance;
			return that.AlwaysShowHeader;
		}
		private void set_86_NavigationView_AlwaysShowHeader(object instance, object Value)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.NavigationView)instance;
			that.AlwaysShowHeader = (global::System.Boolean)Value;
		}
		private object get_87_NavigationView_AutoSuggestBox(object instance)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.NavigationView)instance;
			return that.AutoSuggestBox;
		}
		private void set_87_NavigationView_AutoSuggestBox(object instance, object Value)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.NavigationView)instance;
			that.AutoSuggestBox = (global::Microsoft.UI.Xaml.Controls.AutoSuggestBox)Value;
		}
		private object get_88_NavigationView_CompactModeThresholdWidth(object instance)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.NavigationView)instance;
			return that.CompactModeThresholdWidth;
		}
		private void set_88_NavigationView_CompactModeThresholdWidth(object instance, object Value)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.NavigationView)instance;
			that.CompactModeThresholdWidth = (global::System.Double)Value;
		}
		private object get_89_NavigationView_CompactPaneLength(object instance)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.NavigationView)instance;
			return that.CompactPaneLength;
		}
		private void set_89_NavigationView_CompactPaneLength(object instance, object Value)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.NavigationView)instance;
			that.CompactPaneLength = (global::System.Double)Value;
		}
		private object get_90_NavigationView_ContentOverlay(object instance)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.NavigationView)instance;
			return that.ContentOverlay;
		}
		private void set_90_NavigationView_ContentOverlay(object instance, object Value)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.NavigationView)instance;
			that.ContentOverlay = (global::Microsoft.UI.Xaml.UIElement)Value;
		}
		private object get_91_NavigationView_DisplayMode(object instance)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.NavigationView)instance;
			return that.DisplayMode;
		}
		private object get_92_NavigationView_ExpandedModeThresholdWidth(object instance)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.NavigationView)instance;
			return that.ExpandedModeThresholdWidth;
		}
		private void set_92_NavigationView_ExpandedModeThresholdWidth(object instance, object Value)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.NavigationView)instance;
			that.ExpandedModeThresholdWidth = (global::System.Double)Value;
		}
		private object get_93_NavigationView_FooterMenuItems(object instance)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.NavigationView)instance;
			return (IList<object>)that.FooterMenuItems;
		}
		private object get_94_NavigationView_FooterMenuItemsSource(object instance)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.NavigationView)instance;
			return that.FooterMenuItemsSource;
		}
		private void set_94_NavigationView_FooterMenuItemsSource(object instance, object Value)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.NavigationView)instance;
			that.FooterMenuItemsSource = (global::System.Object)Value;
		}
		private object get_95_NavigationView_Header(object instance)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.NavigationView)instance;
			return that.Header;
		}
		private void set_95_NavigationView_Header(object instance, object Value)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.NavigationView)instance;
			that.Header = (global::System.Object)Value;
		}
		private object get_96_NavigationView_HeaderTemplate(object instance)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.NavigationView)instance;
			return that.HeaderTemplate;
		}
		private void set_96_NavigationView_HeaderTemplate(object instance, object Value)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.NavigationView)instance;
			that.HeaderTemplate = (global::Microsoft.UI.Xaml.DataTemplate)Value;
		}
		private object get_97_NavigationView_IsBackEnabled(object instance)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.NavigationView)instance;
			return that.IsBackEnabled;
		}
		private void set_97_NavigationView_IsBackEnabled(object instance, object Value)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.NavigationView)instance;
			that.IsBackEnabled = (global::System.Boolean)Value;
		}
		private object get_98_NavigationView_IsPaneOpen(object instance)
		{
			var that = (global::Microsoft.UI.Xaml.Controls.NavigationView)instance;
			return that.IsPaneOpen;
		}
	}
}
