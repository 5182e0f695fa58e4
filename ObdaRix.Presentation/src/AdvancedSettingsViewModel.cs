using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Text;
using static ObdaRix.Application.ComputerSettings;
using static ObdaRix.Domain.CompressedStreamLimits;

namespace ObdaRix.Presentation;

/// <summary>
/// The advanced settings page: encoding, connection, diagnostics and logging.
/// </summary>
public sealed class AdvancedSettingsViewModel : Observable
{
    private static readonly EncoderPreference[] Encoders =
    [
        EncoderPreference.Automatic, EncoderPreference.Lossless, EncoderPreference.Hevc, EncoderPreference.H264, EncoderPreference.Bc7,
    ];
    private static readonly PreferredLinkClass[] Connections =
    [
        PreferredLinkClass.Automatic, PreferredLinkClass.Thunderbolt, PreferredLinkClass.Ethernet,
        PreferredLinkClass.Wifi, PreferredLinkClass.Network,
    ];

    private readonly ISettingsStore settings;
    private readonly DisplayActions displays;
    private readonly SystemActions system;
    private readonly SettingsDisplaySelection selection;
    private readonly StatusLines lines;

    private bool requestedEncryption;
    private string? forgetTrustedResult = "";
    private IReadOnlyList<DisplayVersionLine> displayVersions = Array.Empty<DisplayVersionLine>();
    private string? exportPath;
    private IReadOnlyList<Gpu> graphicsCards = Array.Empty<Gpu>();

    /// <summary>The adapters the user can pick from, with "let the app decide" first.</summary>
    public IReadOnlyList<string> GraphicsCardNames { get; private set; } = Array.Empty<string>();

    /// <summary>Fires when the "show statistics in the tray menu" choice changes.</summary>
    public event Action? MenuStatisticsSwitched;

    /// <summary>Builds the settings page with its services and current selection.</summary>
    public AdvancedSettingsViewModel(
        DisplayServices services,
        SystemActions system,
        SettingsDisplaySelection selection)
    {
        Words words = services.Words;
        Text = words.Settings;
        StatisticsWords = words.Statistics;
        settings = services.Settings;
        displays = services.Actions;
        this.system = system;
        this.selection = selection;
        lines = services.Lines;
        // The order of these names must match Encoders: an index picked in the list is used
        // straight as an index into Encoders, and ShowChoices sets each option's reason by the
        // same index.
        EncoderOptions = new[] { Text.Automatic, Text.Lossless, Text.Hevc, Text.H264, Text.Bc7 }.Select(name => new ChoiceOption(name)).ToList();
        ColourNames = [Text.ColourStandard, Text.ColourFull];
        // The order of these names must match Connections, for the same reason as the encoder
        // options above.
        ConnectionOptions = new[] { Text.Automatic, words.Shell.Thunderbolt, words.Shell.Ethernet, words.Shell.Wifi, words.Shell.NetworkLink }
            .Select(name => new ChoiceOption(name)).ToList();
        LogLevelNames = [Text.LogStandard, Text.LogDetailed];
        RevealLogs = BusyAction.Opening(system.RevealLogs, Text.OpenFailed);
        ChangeEncryption = new BusyAction(RedialInRequestedMode, Text.EncryptFailed);
        Export = new BusyAction(() => system.ExportDiagnostics(exportPath!, CancellationToken.None), Text.ExportFailed, ask: AskExportPath);
        ForgetTrusted = new BusyAction(
            ForgetTrustedDisplays,
            Text.ForgetTrustedFailed,
            ask: () => ConfirmForgetTrusted?.Invoke() ?? Task.FromResult(false));
        ResetToDefaults = new BusyAction(
            ResetShownDisplay,
            Text.ResetFailed)
        {
            IsAllowed = selection.HasDisplays
        };
        // This is not awaited. The list fills in later and raises its own change notifications.
        _ = ListGraphicsCards();

        selection.PropertyChanged += (_, change) =>
        {
            if (change.PropertyName == nameof(SettingsDisplaySelection.Shown))
            {
                // This runs before ShowChoices and the notifications, so stale bit rate edits are
                // dropped before the bit rate properties are read again.
                KeepEditsOfTheShownDisplay();
                // The reasons have to be set before the captions are raised, because the captions
                // are built from them.
                ShowChoices();
                Raise(
                    nameof(EncoderIndex), nameof(ColourIndex), nameof(IsColourAvailable), nameof(ColourCaption),
                    nameof(EncoderCaption), nameof(ConnectionCaption), nameof(PreferredConnectionIndex),
                    nameof(FrameRateCapIndex), nameof(IsFrameRateCapAvailable),
                    nameof(IsBitRateAutomatic), nameof(IsBitRateSliderEnabled), nameof(BitRateMegabits), nameof(BitRateText),
                    nameof(LowLatency), nameof(KeepsMotionSmooth));
            }
            else if (change.PropertyName == nameof(SettingsDisplaySelection.HasDisplays))
            {
                // The reset button is only allowed while there is a display to reset.
                ResetToDefaults.IsAllowed = selection.HasDisplays;
            }
        };
    }

    private SettingsText Text { get; }

    /// <summary>The words the statistics screen uses, so the settings window still reads as one app.</summary>
    public StatisticsText StatisticsWords { get; }

    /// <summary>Forgets every display trusted so far, once the user has confirmed it.</summary>
    public BusyAction ForgetTrusted { get; }

    /// <summary>Puts the shown display's advanced settings back to their defaults.</summary>
    public BusyAction ResetToDefaults { get; }

    /// <summary>Asks before forgetting what has been trusted. Windows supplies the confirmation box; a test does not.</summary>
    public Func<Task<bool>>? ConfirmForgetTrusted { get; set; }

    /// <summary>Says what <see cref="ForgetTrusted"/> did the last time it ran, so the result outlives the dialog it first appeared in.</summary>
    public string? ForgetTrustedResult
    {
        get => forgetTrustedResult;
        private set => Set(ref forgetTrustedResult, value);
    }

    /// <summary>Whether connections are encrypted. Changing it redials in the requested mode.</summary>
    public bool EncryptsConnections
    {
        get => settings.Read(EncryptConnections);
        set
        {
            if (value == EncryptsConnections)
            {
                return;
            }

            // The setter only records the request. The stored value, which the getter reads,
            // changes only if the redial succeeds.
            requestedEncryption = value;
            ChangeEncryption.RunAsync();
        }
    }

    /// <summary>Runs while the encryption request is being handled, and says what went wrong afterwards.</summary>
    public BusyAction ChangeEncryption { get; }

    /// <summary>
    /// Called once every individual setting has been deleted, which leaves nothing to notify about one by one.
    /// </summary>
    public void SettingsWereReset()
    {
        ForgetBitRateEdits();
        Reread();
        // The stored values have been deleted, so the log level is applied from what the store
        // reads now, and the tray menu is told to rebuild.
        system.ApplyLogVerbosity(settings.Read(ComputerSettings.LogVerbosity));
        MenuStatisticsSwitched?.Invoke();
    }

    private async Task ResetShownDisplay()
    {
        DisplayItem? display = selection.Shown;
        if (display is null)
        {
            return;
        }
        try
        {
            await displays.ResetAdvanced(display.Id);
        }
        finally
        {
            // Even when the action fails, a value may have been written before it did, so the page has to show what is stored now.
            ForgetBitRateEdits();
            // Any bit rate edits belonged to the values that were just reset.
            Reread();
        }
    }

    private async Task ForgetTrustedDisplays()
    {
        // The result is cleared first, so a failed run does not leave the message from an earlier
        // success.
        ForgetTrustedResult = "";
        await displays.ForgetTrustedDisplays();
        // This is only reached when the call did not throw.
        ForgetTrustedResult = Text.TrustedDisplaysForgotten;
    }

    private async Task RedialInRequestedMode()
    {
        try
        {
            await displays.ChangeEncryption(requestedEncryption);
        }
        finally
        {
            // The notification is raised on failure too, so the switch goes back to what is
            // stored.
            Raise(nameof(EncryptsConnections));
        }
    }

    /// <summary>Runs while the export is happening, and says what went wrong afterwards.</summary>
    public BusyAction Export { get; }

    /// <summary>Opens the logs. Failure is reported under the button.</summary>
    public BusyAction RevealLogs { get; }

    /// <summary>How detailed the log is: standard or detailed.</summary>
    public IReadOnlyList<string> LogLevelNames { get; }

    /// <summary>Which of <see cref="LogLevelNames"/> applies, standard (0) or detailed (1).</summary>
    public int LogLevelIndex
    {
        get => (int)settings.Read(ComputerSettings.LogVerbosity);
        set
        {
            // A negative index means no selection and is ignored. Otherwise the index is cast
            // straight to LogVerbosity, so LogLevelNames must follow that enum's order.
            if (value >= 0 && value != (int)settings.Read(ComputerSettings.LogVerbosity))
            {
                system.ChooseLogVerbosity((LogVerbosity)value);
            }
        }
    }

    /// <summary>What version each connected display is running, one line for each display that has reported one.</summary>
    public IReadOnlyList<DisplayVersionLine> DisplayVersions
    {
        get => displayVersions;
        private set => Set(ref displayVersions, value);
    }

    /// <summary>Asks for the place to save the diagnostics to. Windows supplies the file dialog; a test does not need one.</summary>
    public Func<string, Task<string?>>? ChooseSavePath { get; set; }

    /// <summary>Whether the tray menu shows the statistics rows.</summary>
    public bool ShowsMenuStatistics
    {
        get => settings.Read(ComputerSettings.ShowsMenuStatistics);
        set
        {
            if (value != ShowsMenuStatistics)
            {
                settings.Write(ComputerSettings.ShowsMenuStatistics, value);
                MenuStatisticsSwitched?.Invoke();
            }
        }
    }

    /// <summary>Whether the running viewer also shows the same information over the picture.</summary>
    public bool ShowsStatisticsOverlay
    {
        get => settings.Read(ComputerSettings.ShowsStatisticsOverlay);
        set
        {
            if (value != ShowsStatisticsOverlay)
            {
                displays.ShowStatisticsOverlay(value);
            }
        }
    }

    /// <summary>Refreshes the page from the latest status of the computer.</summary>
    /// <param name="status">The computer's status.</param>
    public void Show(ComputerStatus status)
    {
        KeepEditsOfTheShownDisplay();
        ShowChoices();
        // The availability of the choices may have changed with the status even when the same
        // display is still shown.
        Raise(nameof(IsColourAvailable), nameof(ColourCaption), nameof(EncoderCaption), nameof(ConnectionCaption), nameof(IsFrameRateCapAvailable));
        var versions = status.Displays.Select(display =>
        {
            DisplayAppVersion? version = display.Version;
            // Displays that have not reported a version are dropped by OfType below.
            return version is null ? null : new DisplayVersionLine(Text.VersionOn(display.Name), Text.Version(version.Version, version.Build));
        }).OfType<DisplayVersionLine>().ToList();
        // The list is only replaced when its lines differ, so an unchanged status raises no
        // notification.
        if (!versions.SequenceEqual(displayVersions))
        {
            DisplayVersions = versions;
        }
    }

    private async Task<bool> AskExportPath()
    {
        // This is null when no dialog is supplied or nothing was picked. The export then has no
        // path, and false is returned.
        exportPath = ChooseSavePath is null ? null : await ChooseSavePath(Text.DiagnosticsFileName);
        return exportPath is not null;
    }

    /// <summary>The encoder choices, one per distinct way of encoding. A choice whose reason is not null is drawn but cannot be picked.</summary>
    public IReadOnlyList<ChoiceOption> EncoderOptions { get; }

    /// <summary>The standard and the full colour choices, in that order.</summary>
    public IReadOnlyList<string> ColourNames { get; }

    /// <summary>The connection choices, one per distinct way of reaching the device. A choice whose reason is not null is drawn but cannot be picked.</summary>
    public IReadOnlyList<ChoiceOption> ConnectionOptions { get; }

    /// <summary>Which option is stored for the shown display, or -1 when nothing is shown.</summary>
    public int EncoderIndex
    {
        get
        {
            DisplayItem? display = selection.Shown;
            return display is null ? -1 : Array.IndexOf(Encoders, settings.Read(Encoder(display.Id)));
        }
        set
        {
            // A choice that is drawn but off is ignored, and so is -1.
            if (value >= 0 && EncoderOptions[value].IsEnabled)
            {
                DisplayItem? display = selection.Shown;
                // The choice is only sent when it differs from what is stored, so reading the
                // value back does not write it again.
                if (display is not null && Encoders[value] != settings.Read(Encoder(display.Id)))
                {
                    displays.ChooseEncoder(display.Id, Encoders[value]);
                }
            }
        }
    }

    /// <summary>Whether the shown display's stream fits the picture at full colour.</summary>
    public bool IsColourAvailable => selection.ShownStatus?.Encoding?.Colour.IsEnabled ?? true;

    /// <summary>0 for the standard stream, 1 for the one that keeps every bit of the picture. -1 when nothing is shown.</summary>
    public int ColourIndex
    {
        get
        {
            DisplayItem? display = selection.Shown;
            return display is null ? -1 : settings.Read(FullColour(display.Id)) ? 1 : 0;
        }
        set
        {
            if (value >= 0 && IsColourAvailable)
            {
                DisplayItem? display = selection.Shown;
                // value == 1 is compared with the stored flag, so 1 means full colour and 0 means
                // standard.
                if (display is not null && value == 1 != settings.Read(FullColour(display.Id)))
                {
                    displays.ChooseFullColour(display.Id, value == 1);
                }
            }
        }
    }

    /// <summary>Either colour option, plus the reasons for any that this screen's codecs cannot carry.</summary>
    public string ColourCaption =>
        selection.ShownStatus?.Encoding?.Colour is { } colour && selection.Shown is { } shown
            ? colour switch
            {
                FullColourAvailability.EveryLevel => Text.ColourEveryLevel,
                FullColourAvailability.BelowHighest => Text.ColourWhenStill,
                FullColourAvailability.HighestOnly => Text.ColourCaption,
                FullColourAvailability.Unavailable { Reason: TileLayerReason.NotOffered } => Text.ColourDisplayCannot(selection.ShownStatus.Name!),
                FullColourAvailability.Unavailable { Reason: TileLayerReason.LinkTooSlow } => Text.ColourLinkTooSlow,
                FullColourAvailability.Unavailable { Reason: TileLayerReason.ManualCodec } =>
                    Text.ColourManualCodec(EncoderOptions[Array.IndexOf(Encoders, settings.Read(Encoder(shown.Id)))].Name),
                _ => Text.ColourPcCannot,
            }
            : Text.ColourEveryLevel;

    /// <summary>What chose the encoder, why any choice on this page is off, and a note about a stored choice that could not be used.</summary>
    public string EncoderCaption => string.Join('\n', EncoderLines());

    /// <summary>Why any connection choice is off, one line per choice that is.</summary>
    public string ConnectionCaption => string.Join('\n', ConnectionOptions.Select(option => option.Reason).OfType<string>());

    /// <summary>Which connection is preferred for the shown display, or -1 when nothing is shown.</summary>
    public int PreferredConnectionIndex
    {
        get
        {
            DisplayItem? display = selection.Shown;
            return display is null ? -1 : Array.IndexOf(Connections, settings.Read(PreferredConnection(display.Id)));
        }
        set
        {
            if (value >= 0 && ConnectionOptions[value].IsEnabled)
            {
                DisplayItem? display = selection.Shown;
                if (display is not null && Connections[value] != settings.Read(PreferredConnection(display.Id)))
                {
                    displays.ChangeLinkPreferences(display.Id, preferences => preferences with { PreferredClass = Connections[value] });
                }
            }
        }
    }

    private void ShowChoices()
    {
        for (int index = 0; index < Encoders.Length; index++)
        {
            EncoderOptions[index].Reason = EncoderReason(Encoders[index]);
        }
        for (int index = 0; index < Connections.Length; index++)
        {
            ConnectionOptions[index].Reason =
                Connections[index] == PreferredLinkClass.Thunderbolt && selection.ShownStatus is { Device: not DisplayDevice.Mac }
                    ? Text.ThunderboltNotOnDevice
                    : null;
        }
    }

    private string? EncoderReason(EncoderPreference option)
    {
        DisplayStatus? status = selection.ShownStatus;
        // With no status there is nothing to explain, so every choice stays on.
        if (status is null)
        {
            return null;
        }
        return option switch
        {
            EncoderPreference.Lossless => status.Quality?.Availability(QualityLevel.Highest) is { IsAvailable: false } availability
                ? lines.OptionDescription(QualityLevel.Highest, availability, null, status.Name)
                : null,
            EncoderPreference.Hevc => CodecReason(status.Encoding?.Hevc, status.Name, Text.Hevc),
            EncoderPreference.H264 => CodecReason(status.Encoding?.H264, status.Name, Text.H264),
            EncoderPreference.Bc7 => status.Encoding?.Bc7 switch
            {
                TileLayerReason.NotOffered => Text.Bc7DisplayCannot(status.Name),
                TileLayerReason.LinkTooSlow => Text.Bc7LinkSlow,
                TileLayerReason.ComputerTooSlow => Text.Bc7PcSlow,
                _ => null,
            },
            _ => null,
        };
    }

    private string? CodecReason(CodecBlock? block, string displayName, string codec) => block switch
    {
        CodecBlock.ThisPc => Text.CodecThisPc(codec),
        CodecBlock.Display => Text.CodecDisplay(displayName, codec),
        _ => null,
    };

    /// <summary>
    /// Builds the encoder caption. stored is -1 when nothing is shown, so no reason is put first.
    /// </summary>
    private IEnumerable<string> EncoderLines()
    {
        DisplayItem? display = selection.Shown;
        int stored = display is null ? -1 : Array.IndexOf(Encoders, settings.Read(Encoder(display.Id)));
        string bc7 = Bc7Caption();
        // When a BC7 caption is shown, the BC7 option's own reason is left out so the same problem
        // is not explained twice.
        var reasons = Enumerable.Range(0, Encoders.Length)
            .Where(index => Encoders[index] != EncoderPreference.Bc7 || bc7.Length == 0)
            .Select(index => (index, reason: EncoderOptions[index].Reason))
            .Where(option => option.reason is not null)
            .ToList();

        // The reason for the choice that is stored comes first, then the fallback note and the BC7
        // caption, then the reasons for the other choices, and the general caption always comes
        // last.
        foreach (var option in reasons.Where(option => option.index == stored))
        {
            yield return option.reason!;
        }

        if (Fallback() is { } fallback)
        {
            yield return fallback;
        }
        if (bc7.Length > 0)
        {
            yield return bc7;
        }
        foreach (var option in reasons.Where(option => option.index != stored))
        {
            yield return option.reason!;
        }

        yield return Text.EncoderCaption;
    }

    private string? Fallback()
    {
        // There is nothing to compare when nothing is shown or no codec is running yet.
        if (selection.Shown is not { } display || selection.ShownStatus?.Encoding?.Running is not { } running)
        {
            return null;
        }
        EncoderPreference stored = settings.Read(Encoder(display.Id));
        int storedIndex = Array.IndexOf(Encoders, stored);
        // Only choices that name a single codec can be compared with the running codec. Automatic
        // and BC7 map to null, so they never produce a fallback note.
        CodecKind? chosen = stored switch
        {
            EncoderPreference.Hevc => CodecKind.Hevc,
            EncoderPreference.H264 => CodecKind.H264,
            EncoderPreference.Lossless => CodecKind.Raw,
            _ => null,
        };
        if (chosen is null || chosen == running)
        {
            return null;
        }
        // The stored choice is off on this page, so its reason is already in the caption. Only the
        // codec used instead is named here.
        if (EncoderOptions[storedIndex].Reason is not null)
        {
            return Text.EncoderInstead(Text.CodecName(running));
        }
        // Only HEVC and H.264 report a failed start. A lossless choice that is not running always
        // gets the plain "instead" note.
        bool failed = chosen switch
        {
            CodecKind.Hevc => selection.ShownStatus!.Encoding!.HevcFailed,
            CodecKind.H264 => selection.ShownStatus!.Encoding!.H264Failed,
            _ => false,
        };
        return failed ? Text.EncoderDidNotStart(Text.CodecName(chosen!.Value), Text.CodecName(running)) : Text.EncoderInstead(Text.CodecName(running));
    }

    private string Bc7Caption()
    {
        DisplayItem? display = selection.Shown;
        EncoderOutcome? outcome = display is not null && settings.Read(Encoder(display.Id)) == EncoderPreference.Bc7
            ? selection.ShownStatus?.EncoderOutcome
            : null;
        // The caption is empty unless BC7 is the stored choice and the outcome says it limited
        // that pick. Empty means "no caption" to EncoderLines.
        if (outcome is null || !outcome.LimitsBc7Pick)
        {
            return "";
        }
        string codec = Text.CodecName(outcome.VideoCodec);
        return outcome.Reason switch
        {
            TileLayerReason.NotOffered => Text.Bc7NotOffered(display!.Name, codec),
            TileLayerReason.LinkTooSlow => Text.Bc7LinkTooSlow(codec),
            TileLayerReason.ComputerTooSlow => Text.Bc7ComputerTooSlow(codec),
            _ => Text.Bc7FullNotCarried(codec),
        };
    }

    /// <summary>Which adapters there are and which is picked: 0 is what the app decides, then one entry per adapter. -1 while the list has not arrived.</summary>
    public int GraphicsCardIndex
    {
        get
        {
            string? chosen = settings.Read(ComputerSettings.GraphicsCard);
            // -1 until ListGraphicsCards has filled the names, so the list shows no pick while it
            // is empty.
            return GraphicsCardNames.Count == 0
                ? -1
                : graphicsCards.ToList().FindIndex(gpu => gpu.Identity == chosen) + 1;
        }
        set
        {
            if (value >= 0 && value < GraphicsCardNames.Count && value != GraphicsCardIndex)
            {
                // Index 0 stores null, which leaves the choice to the app. Otherwise the adapter's
                // identity is stored, one place back because of the first entry.
                displays.ChooseGraphicsCard(value == 0 ? null : graphicsCards[value - 1].Identity);
            }
        }
    }

    /// <summary>Puts the stored adapter back on the list, for when a change was refused and the app is keeping the last one that worked.</summary>
    public void ShowStoredGraphicsCard() => Raise(nameof(GraphicsCardIndex));

    private async Task ListGraphicsCards()
    {
        graphicsCards = await displays.GraphicsCards();
        List<string> names = [Text.Automatic];
        names.AddRange(graphicsCards.Select(gpu => gpu.Name));
        GraphicsCardNames = [.. names];
        Raise(nameof(GraphicsCardNames), nameof(GraphicsCardIndex));
    }

    /// <summary>The frame rates there are to choose from, in the same order as <see cref="FrameRateCapIndex"/>.</summary>
    public IReadOnlyList<string> FrameRateCapNames =>
        Caps.Select(cap => StatisticsWords.FrameRate(CompressedStreamLimits.Rate(cap))).ToList();

    /// <summary>
    /// Every value of FrameRateCap, in enum order.
    /// </summary>
    private static readonly FrameRateCap[] Caps = Enum.GetValues<FrameRateCap>();

    /// <summary>
    /// Whether the shown connection's frame rate can be capped. While it is connected at a lossless quality,
    /// the whole frame rate group is off.
    /// </summary>
    public bool IsFrameRateCapAvailable => selection.ShownStatus is { Session.Phase.IsConnected: true, Quality.Effective: { } quality }
        ? !quality.IsLossless()
        : true;

    /// <summary>The stored frame rate for the shown display, or -1 when nothing is shown.</summary>
    public int FrameRateCapIndex
    {
        get
        {
            DisplayItem? display = selection.Shown;
            return display is null ? -1 : Array.IndexOf(Caps, settings.Read(ComputerSettings.FrameRateCap(display.Id)));
        }
        set
        {
            if (value >= 0 && IsFrameRateCapAvailable)
            {
                DisplayItem? display = selection.Shown;
                if (display is not null && Caps[value] != settings.Read(ComputerSettings.FrameRateCap(display.Id)))
                {
                    displays.ChooseFrameRateCap(display.Id, Caps[value]);
                }
            }
        }
    }

    /// <summary>
    /// Whether motion keeps flowing after the mouse stops. A choice, never a limitation, so it is always sensitive
    /// and never disabled for the encoder the way the fields above it can be.
    /// </summary>
    public bool KeepsMotionSmooth
    {
        get
        {
            DisplayItem? display = selection.Shown;
            // Off when nothing is shown.
            return display is not null && settings.Read(ComputerSettings.KeepsMotionSmooth(display.Id));
        }
        set
        {
            DisplayItem? display = selection.Shown;
            if (display is not null && value != settings.Read(ComputerSettings.KeepsMotionSmooth(display.Id)))
            {
                displays.ChooseKeepsMotionSmooth(display.Id, value);
            }
        }
    }

    /// <summary>Whether the bit rate is left to the application: true unless the user has stored a value of their own.</summary>
    public bool IsBitRateAutomatic
    {
        // automaticChoice holds the user's choice until the stored limit shows it, so the switch
        // does not flip back while the change is still being applied.
        get => automaticChoice ?? StoredBitRateLimit is null;
        set
        {
            DisplayItem? display = selection.Shown;
            if (display is not null && value != IsBitRateAutomatic)
            {
                // This is set before the write, so the override is in place when anything reads
                // the value during or after ChooseBitRateLimit. The suggested limit becomes the
                // stored value when automatic is turned off.
                automaticChoice = value;
                displays.ChooseBitRateLimit(display.Id, value ? null : SuggestedBitRateLimit);
                Raise(nameof(IsBitRateSliderEnabled));
            }
        }
    }

    /// <summary>The bit rate can only be chosen when it is not what the application decides.</summary>
    public bool IsBitRateSliderEnabled => !IsBitRateAutomatic;

    /// <summary>Wired to the slider. Each value is shown as typed, and nothing is stored until the thumb is let go of.</summary>
    public double BitRateMegabits
    {
        // While the thumb is dragged, the draft is shown. Otherwise the stored limit is shown, or
        // the suggested one when none is stored.
        get => bitRateDraft ?? (StoredBitRateLimit ?? SuggestedBitRateLimit).Megabits;
        set
        {
            if (value != BitRateMegabits)
            {
                bitRateDraft = value;
                Raise(nameof(BitRateText));
            }
        }
    }

    /// <summary>The lower end of what the viewer accepts, in megabits.</summary>
    public double BitRateMinimum => MinimumBitRateLimit.Megabits;

    /// <summary>The upper end of what the viewer accepts, in megabits.</summary>
    public double BitRateMaximum => MaximumBitRateLimit.Megabits;

    /// <summary>How far a pointer or arrow-key step of the slider moves it, so the steps themselves are <see cref="BitRateStep"/>.</summary>
    public double BitRateStepFrequency => BitRateStep;

    /// <summary>What is actually stored. Unlike <see cref="BitRateMegabits"/> this is always a multiple of <see cref="BitRateStep"/>.</summary>
    public string BitRateText => StatisticsWords.Megabits(Stepped(BitRateMegabits).Megabits);

    /// <summary>
    /// Called when the slider is let go of, which is the point at which the value is stored and the host is asked about it.
    /// </summary>
    public void CommitBitRate()
    {
        if (bitRateDraft is not { } draft || selection.Shown is not { } display)
        {
            return;
        }
        // The draft is cleared before the write, so the getter reads the stored value from now on.
        bitRateDraft = null;
        BitRate chosen = Stepped(draft);
        // Nothing is stored while the bit rate is automatic, or when the stepped value is already
        // the stored one. The draft is still dropped, so the slider goes back to showing the
        // stored value.
        if (!IsBitRateAutomatic && chosen != StoredBitRateLimit)
        {
            displays.ChooseBitRateLimit(display.Id, chosen);
        }
    }

    private const double BitRateStep = 5;

    private double? bitRateDraft;
    private bool? automaticChoice;
    private InstallationId? editedDisplay;

    /// <summary>
    /// Drops the edits that were never sent when the display they belong to is left, so that coming back to it again
    /// reads the stored value.
    /// </summary>
    private void KeepEditsOfTheShownDisplay()
    {
        InstallationId? shown = selection.Shown?.Id;
        // A different display, or none, is now shown. Drafts made for the last one must not be
        // applied to this one.
        if (shown != editedDisplay)
        {
            editedDisplay = shown;
            ForgetBitRateEdits();
        }
        else if (automaticChoice == !StoredBitRateLimit.HasValue)
        {
            // The stored value caught up with what was shown, so the override is no longer needed.
            automaticChoice = null;
        }
    }

    private void ForgetBitRateEdits()
    {
        bitRateDraft = null;
        automaticChoice = null;
    }

    /// <summary>The value the user stored for the shown display, which is not set when what seems suitable should be used.</summary>
    private BitRate? StoredBitRateLimit =>
        selection.Shown is { } display ? settings.Read(ComputerSettings.BitRateLimit(display.Id)) : null;

    /// <summary>
    /// Rounds to the nearest multiple of BitRateStep, then keeps the result within the viewer's
    /// limits. For example, 47 gives 47 / 5 = 9.4, which rounds to 9, so 45 is stored. Math.Round
    /// rounds halves to even, so 42.5 (8.5) gives 40 and 47.5 (9.5) gives 50.
    /// </summary>
    private static BitRate Stepped(double megabits) =>
        BitRate.MegabitsPerSecond(Math.Clamp(Math.Round(megabits / BitRateStep) * BitRateStep, MinimumBitRateLimit.Megabits, MaximumBitRateLimit.Megabits));

    /// <summary>Whether the shown display favours low latency. On when nothing is shown.</summary>
    public bool LowLatency
    {
        get
        {
            DisplayItem? display = selection.Shown;
            // On when nothing is shown, unlike the other switches.
            return display is null || settings.Read(ComputerSettings.LowLatency(display.Id));
        }
        set
        {
            DisplayItem? display = selection.Shown;
            if (display is not null && value != settings.Read(ComputerSettings.LowLatency(display.Id)))
            {
                displays.ChooseLowLatency(display.Id, value);
            }
        }
    }
}
