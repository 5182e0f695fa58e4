/*
 * Lets the user save the windows on the current desktop as numbered workspaces and open them again
 * from a shortcut key or the menu. Key presses, Pro changes, reconciles and opening run as steps
 * on one SerialMailbox, and the async methods return TaskCompletionSource tasks that those steps
 * complete. Start must run before keys are claimed; DisposeAsync releases them and cancels any
 * opening. Windows are saved as a screen identity plus a share of that screen's work area.
 */
namespace ObdaRix.Application {
  using ObdaRix.Domain;
  using System.Linq;
  using System;
  using System.Collections.Generic;
  using System.Collections.Immutable;
  using System.Threading.Tasks;
  
  /// <summary>
  /// Opens named sets of windows, by key or from the menu; names and order are the user's.
  /// </summary>
  public sealed class WorkspaceFeatures: IAsyncDisposable {
    internal const string LogCategory = "workspaces";
    private readonly WorkspacePorts ports;
    private readonly SerialMailbox mailbox;
    private readonly ProFeaturesGate pro;
    private readonly ShortcutRows rows;
    private readonly ShortcutRow row;
    private readonly WorkspaceStore store;
    private readonly WorkspaceOpening opening;
    /// <summary>
    /// Set only inside mailbox steps, and Reconcile hands it to both Release and Claim of the row.
    /// </summary>
    private bool isStarted;

    public WorkspaceFeatures(WorkspacePorts ports, ComputerStatusBoard board) {
      this.ports = ports;
      mailbox = new SerialMailbox(ports.Log, ports.Clock);
      pro = new ProFeaturesGate(board, mailbox, Reconcile);
      // The row's change callback posts Reconcile instead of calling it, so it runs on the mailbox
      // thread in turn with other queued work.
      rows = new ShortcutRows([WindowShortcutRow.Workspaces], ports.Keys, ports.Settings,
        ports.Analytics, ports.Log, () => mailbox.Post(Reconcile));
      row = rows.All[WindowShortcutRow.Workspaces];
      store = new WorkspaceStore(ports.Settings);
      opening = new WorkspaceOpening(ports, mailbox, WorkAreas);
    }

    /// <summary>The page, the menu, and the row need a new picture.</summary>
    public event Action? Changed;
    /// <summary>A key named an empty seat, so "Workspaces" asks what to save into it.</summary>
    public event Action<WorkspaceNumber, IReadOnlyList<SavedWindow>>? SaveAsked;
    public WorkspacesState State => new(row.State, store.All);

    public void Start() {
      ports.Keys.Pressed += OnPressed;
      pro.Follow();
      // Setting isStarted, reading Pro and reconciling happen in one mailbox step, so no queued
      // press or reconcile sees a half-started state.
      mailbox.Post(() => {
        isStarted = true;
        pro.Read();
        Reconcile();
      });
    }

    public ValueTask DisposeAsync() {
      pro.Dispose();
      ports.Keys.Pressed -= OnPressed;
      // Awaiting disposal waits for this step, so keys are released and any opening is cancelled
      // before it completes.
      return new ValueTask(mailbox.Run(() => {
        isStarted = false;
        opening.Cancel();
        Reconcile();
      }));
    }

    public void SetOn(bool isOn) => rows.SetOn(WindowShortcutRow.Workspaces, isOn);

    public bool SetModifiers(ShortcutModifiers modifiers) => rows.SetModifiers(WindowShortcutRow.Workspaces, modifiers);

    public void RestoreDefault() => rows.RestoreDefaults([WindowShortcutRow.Workspaces]);

    /// <summary>Settings › Reset put them back; the claimed keys are gone.</summary>
    public void SettingsWereReset() {
      mailbox.Post(Reconcile);
      // Changed is raised at once, before the posted Reconcile has run.
      Changed?.Invoke();
    }

    /// <summary>Reads every open window's place, on our thread.</summary>
    public Task<IReadOnlyList<SavedWindow>> CaptureAsync(WorkspaceSource source) {
      // RunContinuationsAsynchronously keeps the awaiting caller's code from running inside the
      // mailbox step.
      var read = new TaskCompletionSource<IReadOnlyList<SavedWindow>>(TaskCreationOptions.RunContinuationsAsynchronously);
      mailbox.Post(() => {
        try {
          RecordMenuUse(source);
          read.SetResult(Capture());
        } catch (Exception failure) {
          // The failure reaches the caller through the task and is rethrown so the mailbox step
          // itself still fails.
          read.TrySetException(failure);
          throw;
        }
      });
      return read.Task;
    }

    public bool Save(WorkspaceNumber number, string name, IReadOnlyList<SavedWindow> windows) {
      var clean = Workspace.Named(name);
      // Workspace.Named yields null for a name it rejects; a null name or an empty window list
      // saves nothing and returns false.
      if (clean == null || windows.Count == 0) return false;
      var isNew = store.Save(new Workspace(number, clean, windows));
      ports.Analytics.Record(new AnalyticsEvent.WorkspaceSaved(AnalyticsBuckets.Windows(windows.Count), isNew));
      Changed?.Invoke();
      return true;
    }

    public bool Edit(WorkspaceNumber number, string name, WorkspaceNumber newNumber, IReadOnlyList<SavedWindow> windows) {
      var clean = Workspace.Named(name);
      // Edit also fails when the store refuses the change, and Changed is then not raised.
      if (clean == null || windows.Count == 0 || !store.Edit(number, clean, newNumber, windows)) return false;
      Changed?.Invoke();
      return true;
    }

    public void Delete(WorkspaceNumber number) {
      if (store.Delete(number)) Changed?.Invoke();
    }

    /// <summary>Opens one workspace: its window's desktop first, apps started once.</summary>
    public Task OpenAsync(WorkspaceNumber number, WorkspaceSource source) {
      var ended = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
      mailbox.Post(() => {
        try {
          var workspace = ToOpen(number, source);
          // The run completes ended when it finishes or is cancelled; the null case completes it
          // here so the caller's task still ends.
          if (workspace != null) opening.Open(workspace, ended);
          else ended.SetResult();
        } catch (Exception failure) {
          ended.TrySetException(failure);
          throw;
        }
      });
      return ended.Task;
    }

    /// <summary>Hands our window to the current desktop — it must not switch away with the rest.</summary>
    public Task MoveToCurrentDesktopAsync(nint ownWindow) => mailbox.Run(() => ports.Windows.MoveToCurrentDesktop(ownWindow));

    /// <summary>Brings our window in front; Windows may keep another app's window there.</summary>
    public void BringToFront(nint ownWindow) {
      if (!ports.Windows.Focus(ownWindow)) Log("Windows kept another app's window in front of ours");
    }

    private Workspace? ToOpen(WorkspaceNumber number, WorkspaceSource source) {
      // An unregistered key is ignored before the Pro check, so it never triggers the locked-Pro
      // prompt; menu opens skip this check.
      if (source == WorkspaceSource.Key && !row.IsRegistered) {
        Log($"key {number.Value}: ignored, the shortcut is not registered");
        return null;
      }
      if (!pro.IsAllowed) {
        Log($"workspace {number.Value}: Pro is locked, Settings › Pro opens");
        pro.PressedWhileLocked();
        return null;
      }
      RecordMenuUse(source);
      var workspace = store.Find(number);
      if (workspace != null) return workspace;
      // An empty seat named by a key asks to save the windows seen now; from the menu nothing
      // happens.
      if (source == WorkspaceSource.Key) SaveAsked?.Invoke(number, Capture());
      return null;
    }

    private void Reconcile() {
      // The single | evaluates both Release and Claim, where || would skip Claim after Release
      // reports a change.
      if (row.Release(isStarted) | row.Claim(isStarted)) Changed?.Invoke();
    }

    private void OnPressed(WindowShortcutRow pressed, ShortcutKey key) {
      // The pressed row is ignored; any key that maps to a number opens that workspace, and the
      // returned task is dropped.
      if (ShortcutKeys.NumberOf(key) is {} number) _ = OpenAsync(number, WorkspaceSource.Key);
    }

    private void RecordMenuUse(WorkspaceSource source) {
      if (source == WorkspaceSource.Menu)
        ports.Analytics.Record(new AnalyticsEvent.ProMenuUsed(ProMenuItem.Workspace, ProMenuSource.Menu));
    }

    /// <summary>
    /// Up to 30 windows on the current desktop that are not minimised — what a key saves.
    /// </summary>
    private List<SavedWindow> Capture() {
      var screens = Screens();
      List<MonitorArea> areas = screens.Select(screen => screen.Item2).ToList();
      var saved = new List<SavedWindow>();
      foreach (var window in ports.Windows.Read().Where(window =>
          window is { Desktop: not null, IsOnCurrentDesktop: true, IsMinimised: false })) {
        // Checked before each add, so at most 30 windows are kept, in the order Read returns them.
        if (saved.Count == 30) break;
        // A window whose normal frame lies on no known monitor area is skipped.
        if (WindowGeometry.MonitorOf(window.NormalFrame, areas) is not {} area) continue;
        // Finds the screen whose area equals the one MonitorOf picked; with equal areas, the first
        // entry wins.
        var screen = screens.First(screen => screen.Item2 == area).Item1;
        var state = window.IsMaximised ? SavedWindowState.Maximised : SavedWindowState.Normal;
        // The normal frame is stored even for maximised windows, with the maximised state kept
        // separately.
        saved.Add(new SavedWindow(window.App, window.Title, screen, WorkspaceGeometry.Fraction(window.NormalFrame, area.WorkArea), state));
      }
      return saved;
    }

    /// <summary>Every screen's real work area, keyed by screen id, for placing windows by their share.</summary>
    private IReadOnlyDictionary<string, DesktopRect> WorkAreas() =>
      Screens().DistinctBy(screen => screen.Item1.Id).ToDictionary(
        screen => screen.Item1.Id, screen => screen.Item2.WorkArea);

    /// <summary>The connected screens, named so a saved place finds them again.</summary>
    private List<(SavedScreen, MonitorArea)> Screens() {
      var screens = new List<(SavedScreen, MonitorArea)>();
      foreach (var screen in ports.Windows.Screens()) {
        // A screen without a monitor id is named by device path and name; one with an id is named
        // through the display ports.DisplayOn reports.
        if (screen.Monitor is not {} id) {
          screens.Add((SavedScreen.OfMonitor(screen.DevicePath, screen.Name), screen.Area));
          continue;
        }
        if (ports.DisplayOn(id) is var (installation, displayName))
          screens.Add((SavedScreen.OfDisplay(installation, displayName), screen.Area));
      }
      return screens;
    }

    /// <summary>
    /// WorkspaceOpening writes under the same category.
    /// </summary>
    private void Log(string message) => ports.Log.Write(LogLevel.Info, LogCategory, message);
  }
}
