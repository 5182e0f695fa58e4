namespace ObdaRix.Application {
  using ObdaRix.Domain;
  using System.Linq;
  using System;
  using System.Collections.Generic;
  using System.Globalization;
  using System.Threading.Tasks;
  
  /// <summary>
  /// Opens one workspace, a tick at a time: switches to its desktop, places the windows already
  /// open, starts the missing apps and places their windows as they appear. Only the mailbox's
  /// thread runs this class.
  /// </summary>
  internal sealed class WorkspaceOpening {
    private WorkspacePorts ports;
    private SerialMailbox mailbox;
    private Func<IReadOnlyDictionary<string, DesktopRect>> workAreas;
    private Run? current;
    private TaskCompletionSource? ended;

    public WorkspaceOpening(WorkspacePorts ports, SerialMailbox mailbox,
        Func<IReadOnlyDictionary<string, DesktopRect>> workAreas) {
      this.ports = ports;
      this.mailbox = mailbox;
      this.workAreas = workAreas;
    }

    /// <summary>Opening another workspace while one is still running stops that one here.</summary>
    public void Open(Workspace workspace, TaskCompletionSource ended) {
      // Ending the previous run first completes its task before this one's task replaces it.
      Cancel();
      this.ended = ended;
      current = new Run(ports, mailbox, workspace, workAreas(), End);
      current.Begin();
    }

    /// <summary>Stops what is running; the windows it has already placed stay put.</summary>
    public void Cancel() {
      current?.Cancel();
      End();
    }

    private void End() {
      current = null;
      // TrySetResult because Cancel and Finish can both reach End for the same run.
      ended?.TrySetResult();
      ended = null;
    }

    /// <summary>One pass through a workspace, on the mailbox's thread.</summary>
    private sealed class Run {
      private WorkspacePorts ports;
      private SerialMailbox mailbox;
      private Workspace workspace;
      private IReadOnlyDictionary<string, DesktopRect> areas;
      private Action ended;
      private readonly IReadOnlyList<SavedWindow> saved;
      private readonly OpenWindow?[] spots;
      private readonly HashSet<int> filledByStartedApps = [];
      private readonly List<StartedApp> started = [];
      private readonly MonotonicInstant began;
      private IDisposable? timer;
      private bool isCancelled;
      private SavedApp? frontApp;
      private int placed;
      private int skipped;

      public Run(WorkspacePorts ports, SerialMailbox mailbox, Workspace workspace,
          IReadOnlyDictionary<string, DesktopRect> areas, Action ended) {
        this.ports = ports;
        this.mailbox = mailbox;
        this.workspace = workspace;
        this.areas = areas;
        this.ended = ended;
        saved = this.workspace.Windows;
        spots = new OpenWindow?[this.workspace.Windows.Count];
        began = ports.Clock.Now;
      }

      private IWorkspaceWindows Windows => ports.Windows;
      private MonotonicInstant Now => ports.Clock.Now;

      /// <summary>Switches to the saved windows' desktop first, else arranges the windows seen now.</summary>
      public void Begin() {
        IReadOnlyList<OpenWindow> open = Windows.Read();
        OpenWindow? through = WorkspaceMatch.WindowToSwitchThrough(saved, open);
        // If focus fails, the desktop switch is skipped and only the windows that can be seen now
        // are arranged.
        if (through != null && Windows.Focus(through.Handle)) {
          Next(() => WaitForDesktop(through.Handle));
          return;
        }
        Arrange(open);
      }

      /// <summary>The user opened another workspace: this one stops, its windows stay put.</summary>
      public void Cancel() {
        isCancelled = true;
        timer?.Dispose();
        Log("cancelled");
      }

      private void Next(Action tick) {
        timer = ports.Clock.Schedule(WorkspaceMatch.ReadInterval, () =>
          mailbox.Post(() => { if (!isCancelled) tick(); }));
      }

      private void WaitForDesktop(nint through) {
        IReadOnlyList<OpenWindow> open = Windows.Read();
        if (open.Any(window => window.Handle == through && window.IsOnCurrentDesktop) ||
            Now - began >= WorkspaceMatch.DesktopSwitchWait) Arrange(open);
        else Next(() => WaitForDesktop(through));
      }

      private void Arrange(IReadOnlyList<OpenWindow> open) {
        OpenWindow?[] matched = WorkspaceMatch.Match(saved, open);
        for (var index = 0; index < matched.Length; index++) {
          if (matched[index] is {} window) Fill(index, window);
        }
        // Raising in reverse order leaves the first saved window on top.
        for (var index = spots.Length - 1; index >= 0; index--) {
          if (spots[index] is {} spot) Windows.Raise(spot.Handle);
        }
        // Windows puts the last one it raised first, on top and on the taskbar.
        OpenWindow? first = spots.FirstOrDefault(window => window != null);
        // If no window was placed or focus fails, the window in front now is remembered instead,
        // so Finish can tell whether a started app took the front.
        frontApp = first != null && Windows.Focus(first.Handle) ? first.App : FrontApp(open);
        StartApps(open);
      }

      private void StartApps(IReadOnlyList<OpenWindow> open) {
        foreach (SavedApp app in WorkspaceMatch.AppsToStart(saved, open)) {
          if (ports.Apps.Launch(app)) started.Add(new StartedApp(app, Now));
          else skipped++;
        }
        // With nothing launched the run ends now; apps that fail to launch only count as skipped.
        if (started.Count == 0) Finish(open);
        else Next(WaitForApps);
      }

      /// <summary>
      /// Waits for each started app until none of its saved windows is still missing or it has
      /// gone quiet, placing each of its new windows in a free spot.
      /// </summary>
      private void WaitForApps() {
        IReadOnlyList<OpenWindow> open = Windows.Read();
        foreach (StartedApp app in started.Where(app => !app.IsDone)) {
          List<OpenWindow> appWindows = open.Where(window =>
            window is { Desktop: not null, IsOnCurrentDesktop: true } && app.App.IsSameApp(window.App)).ToList();
          if (appWindows.Count != app.WindowCount) {
            app.WindowCount = appWindows.Count;
            app.CountChanged = Now;
          }
          // Windows that already fill a spot are passed over, so one window never takes two spots.
          foreach (OpenWindow window in appWindows.Where(window => spots.All(spot => spot?.Handle != window.Handle))) {
            if (WorkspaceMatch.FreeSpot(saved, spots, window) is {} index) {
              Fill(index, window);
              filledByStartedApps.Add(index);
            }
          }
          var needed = Enumerable.Range(0, saved.Count).Count(Needs);
          // The wait for an app ends when it has no missing windows or its window count has stayed
          // the same long enough.
          app.IsDone = WorkspaceMatch.IsDone(needed, Now - app.Started, app.CountChanged is {} countChanged ? Now - countChanged : null);

          bool Needs(int index) => spots[index] == null && saved[index].App.IsSameApp(app.App);
        }
        if (started.All(app => app.IsDone)) Finish(open);
        else Next(WaitForApps);
      }

      private void Finish(IReadOnlyList<OpenWindow> open) {
        // Focus goes back only when spot 0 was filled by a started app and the window in front
        // belongs to an app that was in front before or was started here.
        if (filledByStartedApps.Contains(0) && spots[0] is {} first && FrontApp(open) is {} front) {
          // A started app's window may have taken the front from the first window. Give it back.
          if (frontApp?.IsSameApp(front) == true || started.Any(app => app.App.IsSameApp(front)))
            Windows.Focus(first.Handle);
        }
        // An empty workspace counts as complete, since placed and the number of saved windows are
        // both 0.
        var outcome = placed == saved.Count ? WorkspaceOutcome.Complete :
          placed == 0 ? WorkspaceOutcome.Empty : WorkspaceOutcome.Partial;
        if (outcome == WorkspaceOutcome.Empty) ports.Sound.Play();
        ports.Analytics.Record(new AnalyticsEvent.WorkspaceOpened(outcome, AnalyticsBuckets.Windows(placed)));
        Log($"placed {placed} of {saved.Count} windows, started {started.Count} apps, {skipped} not installed");
        ended();
      }

      private void Fill(int index, OpenWindow window) {
        spots[index] = window;
        SavedWindow place = saved[index];
        if (areas.TryGetValue(place.Screen.Id, out DesktopRect area) && Windows.Place(window.Handle,
            WorkspaceGeometry.Frame(place.Frame, area), place.State == SavedWindowState.Maximised)) placed++;
      }

      private void Log(string what) => ports.Log.Write(LogLevel.Info, WorkspaceFeatures.LogCategory,
        $"workspace {workspace.Number.Value} in {(Now - began).TotalSeconds.ToString("0.000", CultureInfo.InvariantCulture)} s: {what}");

      private static SavedApp? FrontApp(IReadOnlyList<OpenWindow> open) =>
        open.FirstOrDefault(window => window is { IsOnCurrentDesktop: true, IsMinimised: false })?.App;
    }

    /// <summary>What one kind of saved app has produced while it opens, for the quiet-or-complete wait.</summary>
    private sealed class StartedApp(SavedApp app, MonotonicInstant started) {
      public SavedApp App { get; } = app;
      public MonotonicInstant Started { get; } = started;
      public int WindowCount { get; set; }
      public MonotonicInstant? CountChanged { get; set; }
      public bool IsDone { get; set; }
    }
  }
}
