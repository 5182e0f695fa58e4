/*
 * Builds the settings window on top of a SettingsViewModel. The constructor pairs each navigation
 * item with its section panel and analytics screen. It then gives the view model callbacks for
 * file pickers and confirmation dialogs, and sets them back to null when the window closes.
 * Choosing a navigation item shows only that item's section and reports the screen through
 * ViewModel.Appeared.
 */
using System.Runtime.CompilerServices;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.Windows.Storage.Pickers;
using ObdaRix.Application;
using Path = System.IO.Path;

namespace ObdaRix.Presentation;

public sealed partial class SettingsWindow : Window
{
  public SettingsWindow(SettingsViewModel viewModel)
  {
    ViewModel = viewModel;
    InitializeComponent();
    // This is built after InitializeComponent because the named XAML elements it refers to are
    // created there.
    sections =
    [
      (GeneralItem, General, AnalyticsScreen.SettingsGeneral),
      (DisplaysItem, Displays, AnalyticsScreen.SettingsDisplay),
      (SoundItem, Sound, AnalyticsScreen.SettingsSound),
      (CameraItem, Camera, AnalyticsScreen.SettingsCamera),
      (ConnectionItem, Connection, AnalyticsScreen.SettingsConnection),
      (AccountItem, Account, AnalyticsScreen.SettingsAccount),
      (ToolboxItem, Toolbox, AnalyticsScreen.SettingsToolbox),
      (AdvancedItem, Advanced, AnalyticsScreen.SettingsAdvanced),
      (AboutItem, About, AnalyticsScreen.SettingsAbout)
    ];

    WindowSetup.Prepare(this, Bindings, viewModel.Text.Title, 880, 640);
    viewModel.Advanced.ChooseSavePath = ChooseSavePath;
    viewModel.Toolbox.Screenshots.ChooseFolder = ChooseFolder;
    var account = viewModel.Account.Text;
    viewModel.Advanced.ConfirmForgetTrusted = Confirm(
      viewModel.Text.ForgetTrustedDisplaysTitle,
      viewModel.Text.ForgetTrustedDisplaysMessage,
      viewModel.Text.Forget);
    viewModel.ConfirmResetAll = Confirm(
      viewModel.Text.ResetAllTitle,
      viewModel.Text.ResetAllMessage,
      viewModel.Text.Reset);
    viewModel.Account.ConfirmSignOut = Confirm(
      account.SignOutTitle,
      account.SignOutMessage,
      account.SignOut);
    // These locals let the lambdas below, including the close handler, reach the same objects the
    // constructor saw.
    var workspaces = viewModel.Toolbox.Workspaces;
    var toolbox = viewModel.Toolbox.Text;
    workspaces.ShowSheet = sheet => WorkspaceDialog.Show((FrameworkElement)Content, sheet);
    // The title is built from the workspace name on each call, so each delete prompt names its
    // workspace.
    workspaces.ConfirmDelete = name => Dialogs.ConfirmAsync(
      Content.XamlRoot,
      toolbox.DeleteTitle(name),
      toolbox.DeleteMessage,
      toolbox.DeleteButton,
      toolbox.Cancel,
      ContentDialogButton.Close);
    // Every callback set above is cleared here, so none of them reaches this window after it has
    // closed.
    WindowSetup.WhenClosed(this, () =>
    {
      viewModel.Advanced.ChooseSavePath = null;
      viewModel.Toolbox.Screenshots.ChooseFolder = null;
      viewModel.Advanced.ConfirmForgetTrusted = null;
      viewModel.ConfirmResetAll = null;
      viewModel.Account.ConfirmSignOut = null;
      workspaces.ShowSheet = null;
      workspaces.ConfirmDelete = null;
    });
    WindowSetup.RefreshOnActivation(this, viewModel.Startup);
    // The window opens on the General section.
    Navigation.SelectedItem = GeneralItem;
  }

  public SettingsViewModel ViewModel { get; }

  /// <summary>
  /// First throws InvalidOperationException when the screen has no entry in sections.
  /// </summary>
  public void ShowSection(AnalyticsScreen screen) =>
    Navigation.SelectedItem = sections.First(section => section.Screen == screen).Item;

  void OnSelectionChanged(NavigationView sender, NavigationViewSelectionChangedEventArgs args)
  {
    foreach (var section in sections)
    {
      // Every section is visited, so the one that matches is shown and all the others are
      // collapsed.
      var selected = args.SelectedItem == section.Item;
      section.Section.Visibility = selected ? Visibility.Visible : Visibility.Collapsed;
      if (selected)
      {
        ViewModel.Appeared(section.Screen);
      }
    }
  }

  /// <summary>
  /// This returns a delegate, and each call to it opens a new dialog with these texts.
  /// </summary>
  Func<Task<bool>> Confirm(string title, string message, string confirm) =>
    () => Dialogs.ConfirmAsync(Content.XamlRoot, title, message, confirm, ViewModel.Text.Cancel, ContentDialogButton.Close);

  async Task<string?> ChooseSavePath(string suggestedName)
  {
    var picker = new FileSavePicker(AppWindow.Id)
    {
      SuggestedFileName = suggestedName,
      FileTypeChoices = { { suggestedName, [Path.GetExtension(suggestedName)] } }
    };
    var file = await picker.PickSaveFileAsync();
    // If the picker returns no file, the result is null.
    return file?.Path;
  }

  async Task<string?> ChooseFolder()
  {
    var picker = new FolderPicker(AppWindow.Id);
    var folder = await picker.PickSingleFolderAsync();
    return folder?.Path;
  }

  /// <summary>
  /// Each entry is a navigation item, its panel and the analytics screen for it.
  /// </summary>
  readonly (NavigationViewItem Item, SettingsSection Section, AnalyticsScreen Screen)[] sections;
}
