/*
 * Keeps a notification area icon and its popup menu in step with the latest computer status, its
 * displays, any recording in progress and the taskbar theme. Show stores the status, hands it to
 * the display list, then updates the tooltip, the icon image and the menu, and creates the tray
 * icon on first use. The menu is rebuilt only when the string from Shape changes; otherwise the
 * refresh closures registered through Live rewrite text and enabled state in place. Icon images
 * are drawn once per appearance and cached, and a dispatcher timer steps the spinner. While a
 * recording is followed, a stop glyph replaces the icon, a left click stops the recording and the
 * menu opens on double click.
 */
namespace ObdaRix.Presentation
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Linq;
    using System.Threading.Tasks;
    using H.NotifyIcon;
    using H.NotifyIcon.Core;
    using Microsoft.UI.Dispatching;
    using Microsoft.UI.Windowing;
    using Microsoft.UI.Xaml.Controls;
    using Microsoft.UI.Xaml.Controls.Primitives;
    using Microsoft.UI.Xaml.Input;
    using ObdaRix.Application;
    using ObdaRix.Domain;
    using ObdaRix.Text;
    using Microsoft.Win32;
    using Windows.UI.ViewManagement;

    public sealed partial class NotificationAreaMenu : IDisposable
    {
        /// <summary>
        /// Edge length in pixels passed to both TrayGlyph drawers before each bitmap is turned into
        /// an Icon.
        /// </summary>
        private const int IconSize = 128;
        /// <summary>
        /// Read under the current user by IsTaskbarLight, which looks only at its
        /// SystemUsesLightTheme value.
        /// </summary>
        private const string PersonalizeKey = @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize";
        /// <summary>
        /// With twelve spinner phases at this step, one full turn of the spinner takes 1.2 seconds.
        /// </summary>
        private static readonly TimeSpan SpinnerStep = TimeSpan.FromMilliseconds(100);
        private readonly Words words;
        private readonly StatusLines lines;
        private readonly DisplayList displays;
        private readonly SystemActions system;
        private readonly bool checksForUpdates;
        private readonly Action addDisplay;
        private readonly PurchaseViewModel purchase;
        private readonly BusyAction buy;
        private readonly Action buyFailed;
        private readonly Action openSettings;
        private readonly Action showTransfers;
        private readonly Action<AccessBlock> openAccess;
        /// <summary>
        /// Bound to both left and right click; executing it refreshes menu state through Opened and
        /// reports the status menu screen.
        /// </summary>
        private readonly XamlUICommand opened = new();
        private readonly ScreenshotsMenu screenshots;
        private readonly WindowManagementMenu windowManagement;
        private readonly WorkspacesMenu workspaces;
        private readonly DisplayToolsMenu displayTools;
        private readonly UISettings theme = new();
        /// <summary>
        /// Taken from the constructing thread, so the constructor must run on a thread that has a
        /// dispatcher queue; the spinner timer, theme changes and monitor callbacks all run through
        /// it.
        /// </summary>
        private readonly DispatcherQueue ui = DispatcherQueue.GetForCurrentThread();
        /// <summary>
        /// One closure per live menu item, added by Live during Rebuild and cleared at the next
        /// Rebuild; ShowMenu runs every one of them after any rebuild.
        /// </summary>
        private readonly List<Action> refreshers = [];
        /// <summary>
        /// Disabled rows paired with their display; only their text changes between rebuilds, set
        /// from StatisticsLine.
        /// </summary>
        private readonly List<(MenuFlyoutItem Item, DisplayItem Display)> statisticsRows = [];
        private readonly TaskbarIcon icon;
        private readonly DispatcherQueueTimer spinner;
        /// <summary>
        /// Ids of displays whose connection test was started from this menu; only these can show a
        /// verdict line.
        /// </summary>
        private readonly HashSet<InstallationId> testedFromMenu = [];
        private readonly ReviewPromptMenu reviewPrompt;
        /// <summary>
        /// Snapshot of displays showing a verdict when the menu last opened; the next opening
        /// removes them from testedFromMenu, so a verdict stays through the first opening after the
        /// result exists and is gone on the one after.
        /// </summary>
        private HashSet<InstallationId> verdictsShown = [];
        /// <summary>
        /// Appearance last put on the icon; null forces the next ShowIcon to set an image even if
        /// the appearance matches.
        /// </summary>
        private (bool Light, bool Filled, bool Attention, int? Phase)? iconShown;
        private int spinnerPhase;
        private bool hasTransfers;
        private ComputerStatus status = ComputerStatus.Empty;
        /// <summary>
        /// At most 104 entries: two theme values, two fill states, two badge states and thirteen
        /// phase values (none or 0 to 11). Disposed in Dispose.
        /// </summary>
        private readonly Dictionary<(bool Light, bool Filled, bool Attention, int? Phase), Icon> icons = [];
        /// <summary>
        /// Starts empty, and Shape always contains separators, so the first ShowMenu always
        /// rebuilds.
        /// </summary>
        private string menuShape = "";
        /// <summary>
        /// Non-null while waiting for a display to appear after icon creation failed; CreateIcon
        /// does nothing while it is set.
        /// </summary>
        private DisplayAreaWatcher monitorWatch;
        /// <summary>
        /// Read once here and again on each theme change; selects light or dark glyphs.
        /// </summary>
        private bool isTaskbarLight = IsTaskbarLight();
        private bool isDisposed;
        private IRunningRecording recorder;
        private RecordingControlsText recordingText;
        private XamlUICommand stopCommand;
        private RecordingState recording;
        /// <summary>
        /// Cached stop glyphs, at most four, disposed when recording is no longer followed.
        /// </summary>
        private readonly Dictionary<(bool Light, bool Paused), Icon> stopIcons = [];
        private (bool Light, bool Paused)? stopShown;

        /// <summary>
        /// Builds the sub-menus and wires events only; the tray icon is created later from Show
        /// through CreateIcon.
        /// </summary>
        public NotificationAreaMenu(DisplayServices services, SystemActions system, bool checksForUpdates, PurchaseViewModel purchase,
            Action buyFailed, Action addDisplay,
            Action openSettings, Action<AccessBlock> openAccess, Action<AnalyticsScreen> appeared,
            ScreenshotMenuActions screenshotActions, ProMenuActions proActions, Action showTransfers, ReviewPromptMenu reviewPrompt)
        {
            this.reviewPrompt = reviewPrompt;
            this.screenshots = new ScreenshotsMenu(services.Words.Screenshots, screenshotActions);
            this.windowManagement = new WindowManagementMenu(services.Words.Toolbox, services.Words.ProMenu, proActions);
            this.workspaces = new WorkspacesMenu(services.Words.Toolbox, services.Words.ProMenu, proActions);
            this.displayTools = new DisplayToolsMenu(services.Words.Toolbox, services.Words.ProMenu, proActions);
            this.addDisplay = addDisplay;
            this.words = services.Words;
            this.lines = services.Lines;
            this.system = system;
            this.checksForUpdates = checksForUpdates;
            this.purchase = purchase;
            this.buy = purchase.Buy;
            this.buyFailed = buyFailed;
            // Any change on the buy action, such as IsBusy, reruns ShowMenu so the buy row's
            // enabled state follows it.
            this.buy.PropertyChanged += (_, _) => this.ShowMenu();
            this.openSettings = openSettings;
            this.showTransfers = showTransfers;
            this.openAccess = openAccess;
            this.displays = new DisplayList(services, false);
            this.icon = new TaskbarIcon
            {
                MenuActivation = PopupActivationMode.LeftOrRightClick,
                ContextMenuMode = ContextMenuMode.PopupMenu,
                ContextFlyout = new MenuFlyout(),
            };
            this.opened.ExecuteRequested += (_, _) =>
            {
                this.Opened();
                appeared.Invoke(AnalyticsScreen.StatusMenu);
            };
            // Both clicks run opened before the popup, so verdict bookkeeping and live rows are
            // current when the menu appears.
            this.icon.LeftClickCommand = this.opened;
            this.icon.RightClickCommand = this.opened;
            this.spinner = this.ui.CreateTimer();
            this.spinner.Interval = SpinnerStep;
            // Steps the phase 0 to 11 and wraps; ShowIcon starts and stops this timer, and each
            // tick redraws with the new phase.
            this.spinner.Tick += (_, _) =>
            {
                this.spinnerPhase = (this.spinnerPhase + 1) % 12;
                this.ShowIcon();
            };
            // Removed again in Dispose.
            this.theme.ColorValuesChanged += this.OnThemeChanged;
        }

        public MenuFlyout Menu
            => ((MenuFlyout)(this.icon.ContextFlyout));

        public TaskbarIcon Icon
            => this.icon;

        /// <summary>
        /// The status is stored first because every later step reads it, and the display list is
        /// updated before the menu because Shape and the rows read display items; CreateIcon
        /// returns at once once the icon exists.
        /// </summary>
        public void Show(ComputerStatus current)
        {
            this.status = current;
            this.displays.Show(current, DateTimeOffset.Now);
            this.ShowToolTip();
            this.ShowIcon();
            this.ShowMenu();
            this.CreateIcon();
        }

        public void ShowTransfersItem(bool isOffered)
        {
            // An unchanged flag skips the menu work entirely.
            if (this.hasTransfers == isOffered)
            {
                return;
            }
            this.hasTransfers = isOffered;
            this.ShowMenu();
        }

        public void ShowProItems()
            => this.ShowMenu();

        /// <summary>
        /// Refreshes each display's statistics, then rebuilds only if that changed the menu's
        /// shape, for example a display gaining statistics and so needing a new row; otherwise just
        /// the row texts are rewritten.
        /// </summary>
        public void ShowStatistics()
        {
            foreach (DisplayItem display in this.displays.Items)
            {
                display.ShowStatistics();
            }
            if (Shape() != this.menuShape)
            {
                this.ShowMenu();
            }
            else
            {
                this.ShowStatisticsRows();
            }
        }

        public void Dispose()
        {
            // Set first so a queued monitor callback that reaches CreateIcon after disposal
            // returns without creating an icon.
            this.isDisposed = true;
            this.StopFollowingRecording();
            this.StopWaitingForMonitor();
            this.theme.ColorValuesChanged -= this.OnThemeChanged;
            this.spinner.Stop();
            this.icon.Dispose();
            // The tray icon only ever received clones, so these cached originals are owned here
            // and released here.
            foreach (Icon drawn in this.icons.Values)
            {
                drawn.Dispose();
            }
            this.icons.Clear();
        }

        private void Opened()
        {
            this.screenshots.Opened();
            this.windowManagement.Opened();
            // Drops verdicts already shown at the previous opening, then records which displays
            // show a verdict now; ShowMenu then applies the result.
            this.testedFromMenu.ExceptWith(this.verdictsShown);
            this.verdictsShown = this.displays.Items.Where(this.ShowsVerdict).Select(display => display.Id).ToHashSet();
            this.ShowMenu();
        }

        private bool ShowsVerdict(DisplayItem display)
            => display.HasTestResult && !display.IsTesting && this.testedFromMenu.Contains(display.Id);

        /// <summary>
        /// Started from the trial row; after the purchase completes, buyFailed runs only when the
        /// buy action reports failure.
        /// </summary>
        private async Task BuyAsync()
        {
            await this.purchase.BuyFrom(PurchaseEntryPoint.StatusMenuTrialLine);
            if (this.buy.HasFailed)
            {
                this.buyFailed.Invoke();
            }
        }

        /// <summary>
        /// Rebuilds only on a shape change, then always runs the refreshers and statistics rows, so
        /// a freshly built menu gets its first texts from the same pass.
        /// </summary>
        private void ShowMenu()
        {
            string current = Shape();
            if (current != this.menuShape)
            {
                this.menuShape = current;
                this.Rebuild();
            }
            foreach (Action refresh in this.refreshers)
            {
                refresh();
            }
            this.ShowStatisticsRows();
        }

        /// <summary>
        /// Encodes every fact that decides which items exist, but not their texts: a display's name
        /// or compact line can change without a rebuild, while a new quality option, a changed
        /// unavailable or limited flag, or a verdict appearing changes the string. Displays are
        /// joined with ";" and the sections with "|".
        /// </summary>
        private string Shape()
        {
            string displayShape = string.Join(";", this.displays.Items.Select(display => $"{display.Id}{display.OffersContinueOverNetwork}{display.NeedsTrust}{display.HasQuality}{string.Concat(display.Qualities.Select(option => $"{option.IsUnavailable}{option.IsLimited}"))}{display.IsTesting}{this.ShowsVerdict(display)}{display.HasStatistics}{Slowed(display)}{display.OffersCable}{display.WifiStutters}{string.Concat(display.TurnedOffLines)}"));
            // The account part covers a block, a trial ending soon, licence check days and a
            // needed update, which are exactly the facts Rebuild and AddNotices branch on.
            return $"{displayShape}|{this.hasTransfers}|{this.status.Block}{Trial()?.IsEndingSoon}{this.LicenceCheckDays()}{this.NeedsUpdate()}|{this.screenshots.Shape(this.status.ProFeatures)}|{this.recording is not null}|{string.Join("|", this.ProEntries().Select(entry => entry.Shape))}|{string.Join("|", this.ReviewEntries().Select(entry => entry.Shape))}";
        }

        /// <summary>
        /// Null entries from the sub-menus are dropped by OfType, so only offered Pro entries
        /// appear in Shape and in the Pro group.
        /// </summary>
        private IEnumerable<MenuEntry> ProEntries()
            => new MenuEntry?[]
            {
                this.windowManagement.Entry(this.status.ProFeatures),
                this.workspaces.Entry(this.status.ProFeatures),
                this.displayTools.Entry(this.status.ProFeatures, this.status),
            }.OfType<MenuEntry>();

        private void ShowStatisticsRows()
        {
            foreach ((MenuFlyoutItem item, DisplayItem display) in this.statisticsRows)
            {
                item.Text = display.StatisticsLine;
            }
        }

        /// <summary>
        /// Clears the item list and both tracking lists, then adds in a fixed order: recording
        /// controls, displays with their statistics rows, transfers, a separator, notices, the
        /// account line, review prompt, display and app settings, the Pro group, and Quit last.
        /// </summary>
        private void Rebuild()
        {
            this.refreshers.Clear();
            this.statisticsRows.Clear();
            IList<MenuFlyoutItemBase> items = this.Menu.Items;
            items.Clear();
            this.AddRecordingItems(items);
            if (this.displays.Items.Count == 0)
            {
                // Shown only while no display is known, as a disabled placeholder.
                items.Add(new MenuFlyoutItem { Text = this.words.Shell.Looking, IsEnabled = false });
            }
            foreach (DisplayItem display in this.displays.Items)
            {
                items.Add(this.DisplayMenu(display));
                if (display.HasStatistics)
                {
                    MenuFlyoutItem row = new() { IsEnabled = false };
                    this.statisticsRows.Add((row, display));
                    items.Add(row);
                }
            }
            if (this.hasTransfers)
            {
                items.Add(NativeMenu.Item(this.words.Transfers.Show, this.showTransfers));
            }
            items.Add(new MenuFlyoutSeparator());
            this.AddNotices(items);
            // A block replaces any trial or licence line; without one, a trial ending soon takes
            // precedence over a coming licence check.
            switch (this.status.Block)
            {
                case AccessBlock block:
                    items.Add(NativeMenu.Item(this.lines.Blocked(block), () => this.openAccess(block)));
                    break;
                default:
                    if (this.Trial() is { } trial && trial.IsEndingSoon)
                    {
                        // Trial is evaluated again at each refresh, so the days-left text follows
                        // the clock, and 0 is shown if the trial is gone; the row is disabled
                        // while a purchase is busy.
                        items.Add(this.Live(NativeMenu.Item(string.Empty, () => this.BuyAsync()), item => { item.Text = this.words.Catalog.Pair(this.words.Account.TrialDaysLeft(this.Trial()?.DaysLeft ?? 0), this.words.Account.Buy); item.IsEnabled = !this.buy.IsBusy; }));
                    }
                    else if (this.LicenceCheckDays() is int dueSoon)
                    {
                        items.Add(new MenuFlyoutItem { Text = this.words.Account.LicenceCheckSoon(dueSoon), IsEnabled = false });
                    }
                    break;
            }
            this.AddReviewPrompt(items);
            items.Add(NativeMenu.Item(this.words.Settings.AddDisplay, this.addDisplay));
            items.Add(NativeMenu.Item(this.words.Settings.ArrangeDisplays, () => this.system.OpenDisplaySettings()));
            items.Add(NativeMenu.Item(this.words.Shell.Settings, this.openSettings));
            this.AddProGroup(items);
            items.Add(NativeMenu.Item(this.words.Shell.Quit, this.system.Quit));
        }

        private TrialStatus? Trial()
            => StatusLines.Trial(this.status.Entitlement, DateTimeOffset.Now);

        private int? LicenceCheckDays()
            => AccessPolicy.LicenceCheckDaysLeft(this.status.Entitlement, DateTimeOffset.Now);

        /// <summary>
        /// True when any display's row is an idle session whose reason is incompatibility that
        /// requires updating this computer.
        /// </summary>
        private bool NeedsUpdate()
            => this.status.Displays.Any(display => display.Row is DisplayRowStatus.Session { Phase: ComputerSessionPhase.Idle { Reason: IdleReason.Incompatible { Requirement: UpdateRequirement.ThisComputer } } });

        /// <summary>
        /// Builds one display's submenu; its header text and several rows are live, so status
        /// changes that leave the shape unchanged update it without a rebuild.
        /// </summary>
        private MenuFlyoutSubItem DisplayMenu(DisplayItem display)
        {
            MenuFlyoutSubItem menu = this.Live(new MenuFlyoutSubItem(), item => item.Text = this.words.Catalog.Pair(display.Name, display.CompactLine));
            // The action is chosen at click time, so the same row acts as Disconnect while trying
            // and as Connect or Retry otherwise; for example after a failed start it reads Retry
            // and is enabled only if CanConnect.
            menu.Items.Add(this.Live(NativeMenu.Item(string.Empty, () => (display.IsTrying ? (Action)display.Disconnect : display.Connect)()), item => { item.Text = display.IsTrying ? this.words.Shell.Disconnect : display.IsStartFailed ? this.words.Shell.Retry : this.words.Shell.Connect; item.IsEnabled = display.IsTrying || display.CanConnect; }));
            if (display.OffersContinueOverNetwork)
            {
                menu.Items.Add(NativeMenu.Item(this.words.Shell.ContinueOverWifi, display.Connect));
            }
            if (display.NeedsTrust)
            {
                menu.Items.Add(new MenuFlyoutItem { Text = this.words.Status.CannotVerifyHint, IsEnabled = false });
                menu.Items.Add(NativeMenu.Item(this.words.Status.TrustAgain, display.TrustAgain));
            }
            foreach (string turnedOff in display.TurnedOffLines)
            {
                menu.Items.Add(new MenuFlyoutItem { Text = turnedOff, IsEnabled = false });
            }
            // Without quality options the submenu has no quality rows and no connection test
            // section.
            if (!display.HasQuality)
            {
                return menu;
            }
            menu.Items.Add(new MenuFlyoutSeparator());
            foreach (QualityOption option in display.Qualities)
            {
                this.AddQualityRow(menu, option);
            }
            menu.Items.Add(new MenuFlyoutSeparator());
            // A running test shows a disabled progress line and Stop instead of the verdict and
            // test rows.
            if (display.IsTesting)
            {
                menu.Items.Add(new MenuFlyoutItem { Text = this.words.Shell.SpeedTestRunning, IsEnabled = false });
                menu.Items.Add(NativeMenu.Item(this.words.Shell.Stop, display.StopTest));
            }
            else
            {
                if (this.ShowsVerdict(display))
                {
                    menu.Items.Add(this.Live(new MenuFlyoutItem { IsEnabled = false }, item => item.Text = display.SpeedTest.Title));
                }
                // Starting a test here records the display and removes it from verdictsShown, so
                // the next opening's ExceptWith cannot drop it before its verdict has been seen.
                menu.Items.Add(this.Live(NativeMenu.Item(this.words.Shell.TestConnection, () => { this.testedFromMenu.Add(display.Id); this.verdictsShown.Remove(display.Id); display.TestConnection(); }), item => item.IsEnabled = display.CanTest));
            }
            return menu;
        }

        /// <summary>
        /// The toggle is reset to the option's IsSelected after Choose, since clicking a toggle
        /// item flips its check mark regardless of whether the choice took effect.
        /// </summary>
        private void AddQualityRow(MenuFlyoutSubItem menu, QualityOption option)
        {
            ToggleMenuFlyoutItem row = this.Live(new ToggleMenuFlyoutItem(), toggle =>
            {
                toggle.Text = option.IsRecommended ? this.words.Catalog.Pair(option.Name, this.words.Shell.RecommendedTag) : option.Name;
                toggle.IsChecked = option.IsSelected;
                toggle.IsEnabled = option.IsEnabled;
            });
            row.Command = NativeMenu.Command(() => { option.Choose(); row.IsChecked = option.IsSelected; });
            menu.Items.Add(row);
            // The explanation row exists only for unavailable or limited options; both flags are
            // part of Shape, so it appears or disappears through a rebuild.
            if (option.IsUnavailable || option.IsLimited)
            {
                menu.Items.Add(this.Live(new MenuFlyoutItem { IsEnabled = false }, reason => reason.Text = option.Description));
            }
        }

        /// <summary>
        /// Registers the refresh without running it; items created with empty text get their first
        /// text from ShowMenu's refresher pass after Rebuild.
        /// </summary>
        private T Live<T>(T item, Action<T> refresh)
        {
            this.refreshers.Add(() => refresh(item));
            return item;
        }

        /// <summary>
        /// Skipped after disposal, once created, or while already waiting for a display; an
        /// InvalidOperationException from creation switches to waiting for a display to be added.
        /// </summary>
        private void CreateIcon()
        {
            if ((this.isDisposed || this.icon.IsCreated || (this.monitorWatch is not null)))
            {
                return;
            }
            try
            {
                this.icon.ForceCreate(false);
            }
            catch (InvalidOperationException)
            {
                this.WaitForMonitor();
            }
        }

        /// <summary>
        /// The Added handler is queued onto the UI thread and acts only if this watcher is still
        /// the current one, so a watcher stopped by StopWaitingForMonitor or Dispose cannot trigger
        /// a second creation.
        /// </summary>
        private void WaitForMonitor()
        {
            DisplayAreaWatcher watch = DisplayArea.CreateWatcher();
            watch.Added += (_, _) => this.ui.TryEnqueue(() =>
            {
                if (watch == this.monitorWatch)
                {
                    this.StopWaitingForMonitor();
                    this.CreateIcon();
                }
            });
            this.monitorWatch = watch;
            watch.Start();
        }

        private void StopWaitingForMonitor()
        {
            this.monitorWatch?.Stop();
            this.monitorWatch = null;
        }

        /// <summary>
        /// Left alone while recording, because OnRecordingChanged sets the recording tooltip;
        /// otherwise the attention badge wins over connected, and connected over connecting.
        /// </summary>
        private void ShowToolTip()
        {
            if (this.recording is not null)
            {
                return;
            }
            this.icon.ToolTipText = this.status.Icon switch
            {
                NotificationAreaIcon icon when icon.Accessory == NotificationAreaAccessory.AttentionBadge => this.words.Shell.IconAttention,
                NotificationAreaIcon icon when icon.IsFilled => this.words.Shell.IconConnected,
                NotificationAreaIcon icon when icon.Accessory == NotificationAreaAccessory.Spinner => this.words.Shell.IconConnecting,
                _ => this.words.Shell.AppName,
            };
        }

        /// <summary>
        /// Work is queued onto the UI thread so the registry read, icon update and menu theme
        /// refresh all run there.
        /// </summary>
        private void OnThemeChanged(UISettings _, object __)
            => this.ui.TryEnqueue(() =>
            {
                this.isTaskbarLight = IsTaskbarLight();
                this.ShowIcon();
                this.system.RefreshMenuTheme();
            });

        /// <summary>
        /// A missing key or value, or any value other than 1, counts as a dark taskbar.
        /// </summary>
        private static bool IsTaskbarLight()
            => (Registry.CurrentUser.OpenSubKey(PersonalizeKey)?.GetValue("SystemUsesLightTheme") is int value) && (value == 1);

        /// <summary>
        /// While recording, the spinner stops and the stop glyph stays; otherwise the timer follows
        /// the spinner accessory and an image is set only when the appearance tuple changes, for
        /// example a light taskbar, connected and spinning at phase 3 gives (true, true, false, 3).
        /// </summary>
        private void ShowIcon()
        {
            if (this.ShowsRecording())
            {
                this.spinner.Stop();
                return;
            }
            bool spinning = this.status.Icon.Accessory == NotificationAreaAccessory.Spinner;
            if (spinning && !this.spinner.IsRunning)
            {
                this.spinner.Start();
            }
            else if (!spinning && this.spinner.IsRunning)
            {
                this.spinner.Stop();
            }
            (bool Light, bool Filled, bool Attention, int? Phase) shown = (this.isTaskbarLight, this.status.Icon.IsFilled, this.status.Icon.Accessory == NotificationAreaAccessory.AttentionBadge, spinning ? this.spinnerPhase : null);
            if (this.iconShown == shown)
            {
                return;
            }
            this.iconShown = shown;
            if (!this.icons.TryGetValue(shown, out Icon cached))
            {
                using Bitmap drawn = TrayGlyph.Draw(IconSize, shown.Light, shown.Filled, shown.Attention, shown.Phase);
                cached = TrayGlyph.ToIcon(drawn);
                this.icons.Add(shown, cached);
            }
            // The tray icon gets a clone so the cached icon stays owned by the cache.
            this.icon.Icon = (Icon)cached.Clone();
        }

        /// <summary>The connection got slower and a lower level is suggested.</summary>
        private static bool Slowed(DisplayItem display) => display.SlowdownLevel is not null;

        /// <summary>
        /// Adds one row per slowed display and per display offering a cable, a single Wi-Fi row
        /// however many displays stutter, and the update row only when update checks are enabled.
        /// </summary>
        private void AddNotices(IList<MenuFlyoutItemBase> items)
        {
            foreach (DisplayItem display in this.displays.Items.Where(Slowed))
            {
                // Falls back to empty text if the suggestion disappears before the next rebuild.
                items.Add(this.Live(NativeMenu.Item(string.Empty, display.AcceptSuggestion), item => item.Text = display.SlowdownLevel is { } level ? this.words.Catalog.Pair(this.words.Quality.ConnectionGotSlower, this.words.Quality.SwitchTo(level)) : string.Empty));
            }
            foreach (DisplayItem display in this.displays.Items.Where(display => display.OffersCable))
            {
                items.Add(this.Live(NativeMenu.Item(string.Empty, display.UseCable), item => item.Text = this.words.Catalog.Pair(display.CableMessage, this.words.Status.UseCable)));
            }
            if (this.displays.Items.Any(display => display.WifiStutters))
            {
                items.Add(new MenuFlyoutItem { Text = this.words.Quality.WifiStutters, IsEnabled = false });
            }
            if (this.checksForUpdates && this.NeedsUpdate())
            {
                items.Add(NativeMenu.Item(this.words.Catalog.Pair(this.words.Status.ThisPcNeedsUpdate, this.words.Settings.CheckForUpdates), this.system.CheckForUpdates));
            }
        }

        private IReadOnlyList<MenuEntry> ReviewEntries()
            => this.reviewPrompt.Entries(this.status, DateTimeOffset.Now);

        /// <summary>
        /// Adds nothing when there are no review entries; otherwise the group is preceded by a
        /// separator unless the list already ends with one, and always followed by one.
        /// </summary>
        private void AddReviewPrompt(IList<MenuFlyoutItemBase> items)
        {
            IReadOnlyList<MenuEntry> entries = this.ReviewEntries();
            if (entries.Count == 0)
            {
                return;
            }
            if (items[^1] is not MenuFlyoutSeparator)
            {
                items.Add(new MenuFlyoutSeparator());
            }
            foreach (MenuEntry entry in entries)
            {
                items.Add(NativeMenu.Build(entry));
            }
            items.Add(new MenuFlyoutSeparator());
        }

        /// <summary>
        /// The Pro header and its separators appear only when at least one screenshot or Pro entry
        /// is offered.
        /// </summary>
        private void AddProGroup(IList<MenuFlyoutItemBase> items)
        {
            List<MenuFlyoutItemBase> entries = [];
            if (this.screenshots.Item(this.status.ProFeatures) is { } captures)
            {
                entries.Add(captures);
            }
            entries.AddRange(this.ProEntries().Select(NativeMenu.Build));
            if (entries.Count == 0)
            {
                return;
            }
            items.Add(new MenuFlyoutSeparator());
            items.Add(new MenuFlyoutItem { Text = this.words.Account.EditionPro, IsEnabled = false });
            foreach (MenuFlyoutItemBase entry in entries)
            {
                items.Add(entry);
            }
            items.Add(new MenuFlyoutSeparator());
        }

        /// <summary>
        /// Keeps the recording, builds its texts and stop command, then reacts to each state
        /// change; the recording UI applies from the first change onward.
        /// </summary>
        public void FollowRecording(IRunningRecording flow)
        {
            this.recorder = flow;
            this.recordingText = new RecordingControlsText(this.words.Catalog);
            this.stopCommand = NativeMenu.Command(flow.Stop);
            flow.StateChanged += this.OnRecordingChanged;
        }

        /// <summary>
        /// Detaches from the recording and releases the cached stop glyphs.
        /// </summary>
        private void StopFollowingRecording()
        {
            if (this.recorder is not null)
            {
                this.recorder.StateChanged -= this.OnRecordingChanged;
            }
            foreach (Icon cached in this.stopIcons.Values)
            {
                cached.Dispose();
            }
            this.stopIcons.Clear();
        }

        /// <summary>
        /// The tooltip follows the recording's shown text on each change; on a start, left click
        /// becomes stop and the menu opens on double click, and on a stop, both are restored and
        /// ShowToolTip brings back the status tooltip.
        /// </summary>
        private void OnRecordingChanged()
        {
            RecordingState previous = this.recording;
            this.recording = this.recorder?.State;
            if ((this.recording is not null) && (this.recordingText is not null))
            {
                this.icon.ToolTipText = this.recordingText.TrayTip(this.recording.Shown);
            }
            bool startedOrStopped = (previous is null) != (this.recording is null);
            if (startedOrStopped)
            {
                this.icon.LeftClickCommand = this.recording is null ? this.opened : this.stopCommand;
                this.icon.MenuActivation = this.recording is null ? PopupActivationMode.LeftOrRightClick : PopupActivationMode.DoubleClick;
                this.ShowToolTip();
            }
            // The icon and menu are redone only on a start, stop or pause change, since recording
            // presence is part of Shape and the pause row's text comes from its refresher.
            if (startedOrStopped || previous?.IsPaused != this.recording?.IsPaused)
            {
                this.ShowIcon();
                this.ShowMenu();
            }
        }

        /// <summary>
        /// Tells ShowIcon whether the stop glyph owns the icon; it clears iconShown whenever it
        /// puts up a stop glyph or gives up a shown one, so the normal icon is set again after
        /// recording ends.
        /// </summary>
        private bool ShowsRecording()
        {
            if (this.recording is null)
            {
                if (this.stopShown.HasValue)
                {
                    this.stopShown = null;
                    this.iconShown = null;
                }
                return false;
            }
            (bool Light, bool Paused) shown = (this.isTaskbarLight, this.recording.IsPaused);
            if (this.stopShown == shown)
            {
                return true;
            }
            this.stopShown = shown;
            this.iconShown = null;
            if (!this.stopIcons.TryGetValue(shown, out Icon cached))
            {
                using Bitmap drawn = TrayGlyph.DrawStop(IconSize, shown.Light, shown.Paused);
                cached = TrayGlyph.ToIcon(drawn);
                this.stopIcons.Add(shown, cached);
            }
            this.icon.Icon = (Icon)cached.Clone();
            return true;
        }

        /// <summary>
        /// Adds Stop, a pause row whose text switches between pause and resume, and a separator,
        /// only when a recording state, its texts and the recorder are all present.
        /// </summary>
        private void AddRecordingItems(IList<MenuFlyoutItemBase> items)
        {
            if (this.recording is null || this.recordingText is not { } text || this.recorder is not { } flow)
            {
                return;
            }
            items.Add(NativeMenu.Item(text.StopRecording, flow.Stop));
            items.Add(this.Live(NativeMenu.Item(string.Empty, flow.TogglePause), item => item.Text = this.recording?.IsPaused == true ? text.ResumeRecording : text.PauseRecording));
            items.Add(new MenuFlyoutSeparator());
        }
    }
}
