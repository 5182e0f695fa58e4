using ObdaRix.Domain;
namespace ObdaRix.Application;
#if false // declared in ScreenshotsState.cs
/// <summary>The screenshot tool turned on or off in the panel.</summary>
/// <param name="Enabled">Whether keyboard capture is on.</param>
/// <param name="Shortcuts">The shortcut bound to each action, none where nothing is bound.</param>
/// <param name="Taken">
/// The actions whose key is held by someone else, the switch on without them. Stays empty while
/// the key box is open so a key that would pick one is shown rather than refused.
/// </param>
/// <param name="SaveFolder">Where finished captures are saved.</param>
/// <param name="AfterCapture">What finishing a capture does.</param>
/// <param name="ShowsPointer">Whether captures can include the pointer.</param>
/// <param name="ShowsLoupe">Whether a screen capture box moving over a screen brings up the magnifying glass on the other.</param>
/// <param name="Folders">The folders the save dialog offers.</param>
/// <param name="AreShortcutsDefault">True when every action is on its default key.</param>
public sealed record ScreenshotsState(bool Enabled, IReadOnlyDictionary<CaptureAction, CaptureShortcut?> Shortcuts, IReadOnlySet<CaptureAction> Taken, string SaveFolder, AfterCapture AfterCapture, bool ShowsPointer, bool ShowsLoupe, PickerFolders Folders, bool AreShortcutsDefault);
#endif
/// <summary>
/// The screenshot tool.
/// It listens for the capture shortcuts and, when one fires, freezes the screens and hands the frozen screens to the capture window.
/// The settings window delegates its screenshot card here.
/// </summary>
/// <remarks>
/// Every shortcut press and every control callback that touches the registrations is queued on <see cref="_mailbox"/>,
/// so they run one at a time.
/// </remarks>
public sealed class ScreenshotFeature : IAsyncDisposable
{
    /// <summary>Where the timer's slider may take the delay, in seconds.</summary>
    public const int TimerMinimum = 1;
    public const int TimerMaximum = 15;
    private const string GifToken = "gif";
    // The category the reconciled registrations are logged under, so the log says which shortcuts are active at a given moment.
    internal const string LogCategory = "screenshots";
    private readonly ScreenshotPorts _ports;
    private readonly SerialMailbox _mailbox;
    private readonly ProFeaturesGate _pro;
    // What the platform reported as taken by someone else, read by State.
    private volatile IReadOnlySet<CaptureAction> _taken = NoneTaken;
    /// <summary>
    /// One shared empty set stands for nothing taken.
    /// </summary>
    private static readonly IReadOnlySet<CaptureAction> NoneTaken = new HashSet<CaptureAction>();
    // The shortcuts registered right now, null when none are.
    private Dictionary<CaptureAction, CaptureShortcut>? _registered;
    private bool _isStarted;
    private bool _isKeyBoxRecording;
    private bool _isCaptureOpen;
    private bool _isRecording;
    public ScreenshotFeature(ScreenshotPorts ports, ComputerStatusBoard board)
    {
        _ports = ports;
        _mailbox = new SerialMailbox(ports.Log, ports.Clock);
        _pro = new ProFeaturesGate(board, _mailbox, Reconcile);
    }
    /// <summary>Raised when the shortcut registrations change, which moves what <see cref="State"/> reads.</summary>
    public event Action? Changed;
    /// <summary>Raised once per capture the shortcut asks for, holding the frozen screens, or none when the capture box is already open.</summary>
    public event Action<CaptureRequest>? Requested;
    /// <summary>Raised when a capture shortcut asks to stop the running recording.</summary>
    public event Action? StopRecordingRequested;
    /// <summary>Where finished captures are saved, the set folder when there is one and the default folder when there is not.</summary>
    public string SaveFolder
    {
        get
        {
            var set = _ports.Settings.Read(ScreenshotSettings.SaveFolder);
            // Null or empty settings both fall back to the default folder.
            return string.IsNullOrEmpty(set) ? _ports.Writer.Folders.Default : set;
        }
    }
    /// <summary>The custom pointer images, kept by the host.</summary>
    public IPointerCursors Cursors => _ports.Cursors;
    /// <summary>What finishing a capture does.</summary>
    public AfterCapture AfterCapture =>
        ScreenshotSettings.ParseAfterCapture(_ports.Settings.Read(ScreenshotSettings.AfterCaptureKey));
    /// <summary>The screenshot tool as the screen shows it, the key for each action and the shortcuts the platform confirmed as taken.</summary>
    public ScreenshotsState State =>
        new(_ports.Settings.Read(ScreenshotSettings.Enabled),
            Enum.GetValues<CaptureAction>().ToDictionary(action => action, Shortcut),
            _taken,
            SaveFolder,
            AfterCapture,
            _ports.Settings.Read(ScreenshotSettings.ShowsPointer),
            ShowsLoupe,
            _ports.Writer.Folders,
            Enum.GetValues<CaptureAction>().All(action => Shortcut(action) == Default(action)));
    /// <summary>Follows the Pro gate and registers the capture shortcuts on the mailbox.</summary>
    public void Start()
    {
        // Subscribed before the first registration so a press that lands at once is not missed.
        _ports.Keys.Pressed += OnPressed;
        // The gate is followed before the first read is queued, so a change in Pro state between
        // the two is not lost.
        _pro.Follow();
        _mailbox.Post(() =>
        {
            // Set on the mailbox, so no queued reconcile sees the feature started before the Pro
            // state has been read.
            _isStarted = true;
            _pro.Read();
            Reconcile();
        });
    }
    public ValueTask DisposeAsync()
    {
        // The Pro gate stops following and presses are unsubscribed before the final reconcile is
        // queued.
        _pro.Dispose();
        _ports.Keys.Pressed -= OnPressed;
        // The last reconcile runs with started set false, so Wanted returns null and every
        // shortcut is unregistered. The returned task finishes only after that step.
        return new ValueTask(_mailbox.Run(() =>
        {
            _isStarted = false;
            Reconcile();
        }));
    }
    /// <summary>Turns keyboard capture on or off.</summary>
    public void SetOn(bool isOn)
    {
        // Nothing is written and no analytics are recorded when the switch is already in that
        // state.
        if (_ports.Settings.Read(ScreenshotSettings.Enabled) == isOn)
        {
            return;
        }
        _ports.Settings.Write(ScreenshotSettings.Enabled, isOn);
        _ports.Analytics.Record(new AnalyticsEvent.ScreenshotSwitched(ScreenshotSwitch.Enabled, isOn));
        _mailbox.Post(Reconcile);
    }
    /// <summary>
    /// Binds the shortcut to the action, to nothing when given no shortcut, and reports the refusal instead when the shortcut is not
    /// good on its own or another action already has it (<see cref="CaptureShortcutRules.Refusal"/>). The shortcut is live only while
    /// keyboard capture is on.
    /// </summary>
    public CaptureShortcutRefusal? SetShortcut(CaptureAction action, CaptureShortcut? shortcut)
    {
        // An unchanged binding, including none to none, stores nothing and records no analytics.
        if (shortcut == Shortcut(action))
        {
            return null;
        }
        // A null shortcut skips the refusal check, so unbinding is never refused.
        if (shortcut is { } wanted &&
            CaptureShortcutRules.Refusal(wanted, OtherShortcuts(action)) is { } refusal)
        {
            return refusal;
        }
        Store(action, shortcut);
        _mailbox.Post(Reconcile);
        return null;
    }
    /// <summary>Binds every action to its default key. The screen confirms before sending it.</summary>
    public void RestoreDefaults()
    {
        // Only actions that are off their default are written, so each change records a single
        // analytics event.
        foreach (var action in Enum.GetValues<CaptureAction>().Where(action => Shortcut(action) != Default(action)))
        {
            Store(action, Default(action));
        }
        _mailbox.Post(Reconcile);
    }
    /// <summary>Reregisters the capture shortcuts after the settings were reset.</summary>
    public void SettingsWereReset() => _mailbox.Post(Reconcile);
    /// <summary>
    /// Stands the capture shortcut down while a key is being typed (killing it during recording never loops the typing back into a capture),
    /// reconciled on the mailbox the way the rest of the mailbox keeps everything.
    /// </summary>
    public void SetKeyBoxRecording(bool isOn) => _mailbox.Post(() =>
    {
        _isKeyBoxRecording = isOn;
        Reconcile();
    });
    /// <summary>Remembers where captures are saved. The default folder is used when the path is not kept.</summary>
    public void SetSaveFolder(string folder) => _ports.Settings.Write(
        ScreenshotSettings.SaveFolder, folder == _ports.Writer.Folders.Default ? "" : folder);
    /// <summary>Remembers what finishing a capture does.</summary>
    public void SetAfterCapture(AfterCapture choice)
    {
        // An unchanged choice is neither written nor counted.
        if (AfterCapture == choice)
        {
            return;
        }
        _ports.Settings.Write(ScreenshotSettings.AfterCaptureKey, ScreenshotSettings.Token(choice));
        _ports.Analytics.Record(new AnalyticsEvent.AfterCaptureChanged(choice));
    }
    /// <summary>Whether a screen capture box moving over a screen shows the loupe.</summary>
    public bool ShowsLoupe => _ports.Settings.Read(ScreenshotSettings.ShowsLoupe);
    /// <summary>Remembers whether a screen capture box moving over a screen shows the loupe.</summary>
    public void SetShowsLoupe(bool shows) => _ports.Settings.Write(ScreenshotSettings.ShowsLoupe, shows);
    /// <summary>Remembers whether captures can include the pointer.</summary>
    public void SetShowsPointer(bool shows)
    {
        // An unchanged choice is neither written nor counted.
        if (_ports.Settings.Read(ScreenshotSettings.ShowsPointer) == shows)
        {
            return;
        }
        _ports.Settings.Write(ScreenshotSettings.ShowsPointer, shows);
        _ports.Analytics.Record(new AnalyticsEvent.ScreenshotSwitched(ScreenshotSwitch.ShowsPointer, shows));
    }
    // What the defaults say for the action.
    private static CaptureShortcut? Default(CaptureAction action) =>
        CaptureShortcut.Parse(ScreenshotSettings.Shortcut(action).Default);
    private CaptureShortcut? Shortcut(CaptureAction action) =>
        CaptureShortcut.Parse(_ports.Settings.Read(ScreenshotSettings.Shortcut(action)));
    /// <summary>
    /// Every other action's stored shortcut plus the window rows' shortcuts, so a shortcut already taken by another of the app's own
    /// keys is refused before the system is asked.
    /// </summary>
    private IEnumerable<CaptureShortcut> OtherShortcuts(CaptureAction action) =>
        Enum.GetValues<CaptureAction>().Where(other => other != action).Select(Shortcut).OfType<CaptureShortcut>()
            .Concat(WindowRowShortcuts());
    // What the window rows would be registered as right now.
    private IEnumerable<CaptureShortcut> WindowRowShortcuts() =>
        CaptureShortcutRules.WindowRowShortcuts(
            row => (ShortcutModifiers)_ports.Settings.Read(WindowFeatures.ModifiersKey(row)));
    /// <summary>Stores the shortcut, an empty string when there is none.</summary>
    private void Store(CaptureAction action, CaptureShortcut? shortcut)
    {
        // An empty string stores the action as unbound.
        _ports.Settings.Write(ScreenshotSettings.Shortcut(action), shortcut?.Stored ?? "");
        _ports.Analytics.Record(new AnalyticsEvent.CaptureShortcutChanged(shortcut.HasValue));
    }
    /// <summary>The shortcuts currently wanted: none unless switched on, started and the key box closed, and then only the bindings that are good.</summary>
    private Dictionary<CaptureAction, CaptureShortcut>? Wanted()
    {
        // No shortcut is wanted before Start has run on the mailbox, while the key box is typing a
        // key, or while the switch is off. Returning null here leads Reconcile to unregister
        // everything.
        if (!_isStarted || _isKeyBoxRecording || !_ports.Settings.Read(ScreenshotSettings.Enabled))
        {
            return null;
        }
        var decided = new Dictionary<CaptureAction, CaptureShortcut>();
        foreach (var action in Enum.GetValues<CaptureAction>())
        {
            // Actions are checked in enum order against the keys already picked and the window
            // rows' keys. When two actions hold the same key, the earlier action keeps it and the
            // later one is left unbound.
            if (Shortcut(action) is { } shortcut &&
                CaptureShortcutRules.Refusal(shortcut,
                    decided.Values.Concat(WindowRowShortcuts())) == null)
            {
                decided[action] = shortcut;
            }
        }
        return decided;
    }
    /// <summary>Reregisters the shortcuts when what is wanted moves.</summary>
    private void Reconcile()
    {
        var wanted = Wanted();
        // Nothing is reregistered when the wanted set matches what is registered: both null, or
        // the same count with every action and key pair already present. Except compares the key
        // and value pairs, so moving one action to another key still counts as a change.
        if (wanted == _registered ||
            (wanted != null && _registered != null && wanted.Count == _registered.Count &&
             !wanted.Except(_registered).Any()))
        {
            return;
        }
        // The old registration is dropped before the new one is made, and the taken set is cleared
        // with it. Taken then only ever describes the registration that is live now.
        if (_registered != null)
        {
            _ports.Keys.Unregister();
            _registered = null;
            _taken = NoneTaken;
        }
        if (wanted != null)
        {
            _registered = wanted;
            // The platform reports which keys it refused. Those refused keys are what State
            // exposes as taken.
            var report = HotKeyReport<CaptureAction>.Of(_ports.Keys.Register(wanted));
            _taken = report.Taken;
            _ports.Log.Write(LogLevel.Info, LogCategory, $"capture shortcuts registered: {wanted.Count}{report.Detail}");
        }
        else
        {
            _ports.Log.Write(LogLevel.Info, LogCategory, "capture shortcuts unregistered");
        }
        Changed?.Invoke();
    }
    /// <summary>The screens the freezer sees, named after the displays they line up with.</summary>
    public IReadOnlyList<ScreenEntry> Screens()
    {
        var displays = _ports.DisplayScreens();
        // Each screen the freezer sees takes the name of a display with the same bounds.
        return [.. _ports.Freezer.Screens().Select(screen => Named(screen, displays))];
    }
    /// <summary>Starts a capture from the panel, when keyboard capture is on and Pro allows it.</summary>
    public void Capture(CaptureAction action, nint? screen = null) => _mailbox.Post(() =>
    {
        // Captures from the panel need both the switch on and Pro allowed. There is no exception
        // for an open box here.
        if (_ports.Settings.Read(ScreenshotSettings.Enabled) && _pro.IsAllowed)
        {
            Act(action, screen);
        }
    });
    /// <summary>Called when the capture box closes.</summary>
    public void CaptureClosed() => _mailbox.Post(() =>
    {
        _isCaptureOpen = false;
        Reconcile();
    });
    /// <summary>Called when the capture box opens again without a new freeze.</summary>
    public void CaptureReopened() => _mailbox.Post(() => _isCaptureOpen = true);
    public void KeepOutOfStills(nint window) => _ports.Freezer.KeepOutOfStills(window);
    public void ExcludeFromCaptures(nint window, bool excluded) => _ports.Chrome.ExcludeFromCaptures(window, excluded);
    public void MakeFrameless(nint window, bool rounded) => _ports.Chrome.MakeFrameless(window, rounded);
    public void KeepInactive(nint window) => _ports.Chrome.KeepInactive(window);
    public void PassClicksThrough(nint window) => _ports.Chrome.PassClicksThrough(window);
    /// <summary>Calls back whenever escape is pressed, until disposed.</summary>
    public IDisposable WatchEscape(Action pressed) => _ports.Escape.Watch(pressed);
    /// <summary>Freezes the screens again for the timer's fresh still.</summary>
    public Task<FrozenDesktop?> FreezeAgainAsync() => Task.Run(() => FrozenAsync("Timer"));
    /// <summary>Brings the window to the front, logging when the system kept the keyboard elsewhere.</summary>
    public void BringToFront(nint window)
    {
        if (!_ports.Chrome.BringToFront(window))
        {
            _ports.Log.Write(LogLevel.Warning, LogCategory, "Windows kept the keyboard with another window; the capture shows without it");
        }
    }
    /// <summary>
    /// Starting a recording changes no registration, so nothing is reconciled.
    /// </summary>
    public void RecordingStarted() => _mailbox.Post(() => _isRecording = true);
    public void RecordingEnded() => _mailbox.Post(() =>
    {
        _isRecording = false;
        // Reconciled when the recording ends, so registrations follow once the recording flag is
        // cleared.
        Reconcile();
    });
    public void Taken(CaptureMode mode, FrozenScreen screen) =>
        _ports.Analytics.Record(new AnalyticsEvent.CaptureTaken(mode, screen.Screen.IsDisplay));
    public void TimedCaptureTaken(int seconds) =>
        _ports.Analytics.Record(new AnalyticsEvent.TimedCaptureTaken(seconds));
    public void Used(CaptureActionKind action) =>
        _ports.Analytics.Record(new AnalyticsEvent.CaptureActionUsed(action));
    public void Annotated(AnnotationTool tool) =>
        _ports.Analytics.Record(new AnalyticsEvent.AnnotationUsed(tool));
    public void RecordingFinished(RecordingSummary summary) =>
        _ports.Analytics.Record(new AnalyticsEvent.RecordingFinished(summary.Format, AnalyticsBuckets.Length(summary.Duration), summary.Audio, summary.Source, summary.Paused));
    /// <summary>The text read off the picture, empty when there is none or reading failed.</summary>
    public async Task<string> RecognizeAsync(StillPicture picture)
    {
        var started = _ports.Clock.Now;
        string text;
        try
        {
            text = await _ports.Text.RecognizeAsync(picture);
        }
        catch (Exception failure)
        {
            // The elapsed time is logged with the failure, so a slow failing read can be told from
            // a quick one.
            _ports.Log.Write(LogLevel.Error, LogCategory, $"Copy Text failed in {(_ports.Clock.Now - started).TotalMilliseconds:0} ms: {failure.Message}");
            text = "";
        }
        // A failed read leaves the text empty, so it logs both the error and this no-text line.
        if (text.Length == 0)
        {
            _ports.Log.Write(LogLevel.Info, LogCategory, $"Copy Text: no text in {picture.Width}x{picture.Height} px, {(_ports.Clock.Now - started).TotalMilliseconds:0} ms");
        }
        _ports.Analytics.Record(new AnalyticsEvent.TextRecognized(text.Length > 0));
        return text;
    }
    /// <summary>Saves the picture under a new name in the save folder, or in the default folder when that one is missing.</summary>
    public async Task<SavedPicture> SaveAsync(StillPicture picture, double scale, string baseName)
    {
        // When the set folder no longer exists, the picture goes to the default folder and
        // isMissing is reported with it.
        var (folder, isMissing) = SaveLocation.Resolve(SaveFolder, _ports.Writer.Folders.Default, _ports.Writer.FolderExists);
        var path = await _ports.Writer.WriteNewAsync(picture, scale, folder, baseName);
        Used(CaptureActionKind.Save);
        return new SavedPicture(path, folder, isMissing);
    }
    /// <summary>Saves the picture to the chosen path.</summary>
    public async Task SaveAsAsync(StillPicture picture, double scale, string path)
    {
        await _ports.Writer.WriteAsync(picture, scale, path);
        Used(CaptureActionKind.Save);
    }
    /// <summary>Writes the picture under a new name in the export folder.</summary>
    public Task<string> ExportAsync(StillPicture picture, double scale, string baseName) =>
        _ports.Writer.WriteNewAsync(picture, scale, _ports.Writer.Folders.Export, baseName);
    // Queued on the mailbox so presses are handled one at a time.
    private void OnPressed(CaptureAction action) => _mailbox.Post(() =>
    {
        // A press can be queued before an unregister it ran behind. Actions that are not
        // registered now are ignored.
        if (_registered is null || !_registered.ContainsKey(action))
        {
            return;
        }
        // Presses still act while the capture box or a recording is open, even when Pro is not
        // allowed. That lets a press reach the open box, and lets the stop shortcut end the
        // recording.
        if (_pro.IsAllowed || _isCaptureOpen || _isRecording)
        {
            Act(action, null);
            return;
        }
        _pro.PressedWhileLocked();
    });
    // The stop shortcut stops a running recording; otherwise it starts a capture like the others.
    private void Act(CaptureAction action, nint? screen)
    {
        if (action == CaptureAction.RecordScreen && _isRecording)
        {
            // The stop shortcut ends a recording only while one runs. At other times it starts a
            // capture.
            StopRecordingRequested?.Invoke();
            return;
        }
        Begin(action, screen);
    }
    // A freeze is asynchronous, so a capture that starts while the capture box or a recording is open reuses that box and freezes nothing rather than going through the mailbox again (queued behind the opening one it would freeze the still open box).
    private void Begin(CaptureAction action, nint? screen)
    {
        if (_isCaptureOpen)
        {
            // No still is sent, so the open box keeps its current frozen screens.
            Requested?.Invoke(new CaptureRequest(action, null, screen));
            return;
        }
        // The box is marked open before the freeze starts, so the next queued press reuses the box
        // instead of freezing again.
        _isCaptureOpen = true;
        // This is not awaited, so the mailbox moves on while the freeze runs.
        FreezeAsync(action, screen);
    }
    // Opens the capture box with what froze, and closes the capture again when nothing froze.
    private async Task FreezeAsync(CaptureAction action, nint? screen)
    {
        // The action's name becomes the purpose written in the freeze log line.
        var frozen = await FrozenAsync(action.ToString());
        if (frozen is not null)
        {
            Requested?.Invoke(new CaptureRequest(action, frozen, screen));
            return;
        }
        // When nothing froze, the box was never shown. The open flag is cleared through the
        // mailbox, like a real close.
        CaptureClosed();
    }
    // What freezing the screens takes, logged so the duration can be watched in practice.
    private async Task<FrozenDesktop?> FrozenAsync(string purpose)
    {
        var started = _ports.Clock.Now;
        try
        {
            // Display names are read after the freeze, so they match the screens that were frozen.
            var frozen = await _ports.Freezer.FreezeAsync();
            var displays = _ports.DisplayScreens();
            // Each still's screen takes the matching display's name. Screens with no exactly
            // matching display keep their own name.
            frozen = frozen with { Screens = [.. frozen.Screens.Select(still => still with { Screen = Named(still.Screen, displays) })] };
            var elapsed = (_ports.Clock.Now - started).TotalMilliseconds;
            _ports.Log.Write(LogLevel.Info, LogCategory, $"{purpose}: {frozen.Screens.Count} screens frozen in {elapsed:0} ms");
            return frozen;
        }
        catch (Exception failure)
        {
            _ports.Log.Write(LogLevel.Error, LogCategory, $"{purpose}: the screens could not be frozen: {failure.Message}");
            return null;
        }
    }
    /// <summary>The screen with the name of the display whose bounds match it exactly, unchanged when none does.</summary>
    private static ScreenEntry Named(ScreenEntry screen, IReadOnlyList<DisplayScreen> displays)
    {
        // All four edges must be equal. A screen that is offset or scaled by even one pixel keeps
        // its own name.
        var display = displays.FirstOrDefault(display => Same(display.Bounds, screen.Bounds));
        return display is null ? screen : screen with { Name = display.Name, IsDisplay = true };
    }
    private static bool Same(MonitorBounds display, DesktopRect screen) =>
        display.Left == screen.X && display.Top == screen.Y && display.Width == screen.Width && display.Height == screen.Height;
    /// <summary>The marker style the markup toolbar first shows.</summary>
    public MarkupStyle MarkupStyle =>
        new(MarkColour.Parse(_ports.Settings.Read(ScreenshotSettings.MarkColour)),
            MarkSize.Parse(_ports.Settings.Read(ScreenshotSettings.MarkSize)),
            MarkupStyle.ParseLook(_ports.Settings.Read(ScreenshotSettings.TextLook)));
    /// <summary>The shape the toolbar starts on.</summary>
    public MarkupTool ShapeTool => MarkupTools.ParseShape(_ports.Settings.Read(ScreenshotSettings.ShapeTool));
    /// <summary>What the capture toolbar's recording switches start each recording with.</summary>
    public RecordingOptions RecordingOptions =>
        new(_ports.Settings.Read(ScreenshotSettings.RecordsMicrophone),
            _ports.Settings.Read(ScreenshotSettings.RecordsComputerSound),
            _ports.Settings.Read(ScreenshotSettings.RecordingFormat) == GifToken ? RecordingFormat.Gif : RecordingFormat.Video,
            _ports.Settings.Read(ScreenshotSettings.ShowsPointer),
            SaveFolder,
            AfterCapture,
            _ports.Settings.Read(ScreenshotSettings.RecordingMicrophone) is { Length: > 0 } chosen ? chosen : null);
    /// <summary>How long the timer counts before a fresh still is taken, in seconds.</summary>
    public int TimerSeconds { get => Math.Clamp(_ports.Settings.Read(ScreenshotSettings.TimerSeconds), TimerMinimum, TimerMaximum); set => _ports.Settings.Write(ScreenshotSettings.TimerSeconds, Math.Clamp(value, TimerMinimum, TimerMaximum)); }
    /// <summary>Stores what the markup toolbar's controls now hold, the shape included.</summary>
    public void RememberMarkup(MarkupStyle style, MarkupTool shapeTool)
    {
        _ports.Settings.Write(ScreenshotSettings.MarkColour, style.Colour.Stored);
        _ports.Settings.Write(ScreenshotSettings.MarkSize, style.Size.Stored);
        _ports.Settings.Write(ScreenshotSettings.TextLook, MarkupStyle.StoredLook(style.TextLook));
        _ports.Settings.Write(ScreenshotSettings.ShapeTool, MarkupTools.Name(shapeTool));
    }
    /// <summary>Stores what the capture toolbar's switches now hold.</summary>
    public void RememberRecording(RecordingOptions options)
    {
        _ports.Settings.Write(ScreenshotSettings.RecordsMicrophone, options.Microphone);
        _ports.Settings.Write(ScreenshotSettings.RecordsComputerSound, options.ComputerSound);
        // Only the gif token reads back as Gif. Any other stored value reads as Video.
        _ports.Settings.Write(ScreenshotSettings.RecordingFormat, options.Format == RecordingFormat.Gif ? GifToken : "video");
        // An empty string stands for no chosen microphone, and RecordingOptions reads it back as
        // null.
        _ports.Settings.Write(ScreenshotSettings.RecordingMicrophone, options.MicrophoneId ?? "");
    }
}
