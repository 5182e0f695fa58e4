using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>
/// Keeps each display's latest smoothness result and whether it is offered, being sent or shared.
/// </summary>
public sealed class SmoothnessSharingService
{
    /// <summary>Whether the user has once been offered sharing.</summary>
    public static readonly SettingKey<bool> Offered = new("smoothness.shareOffered", false);

    /// <summary>The pseudonym results are shared under.</summary>
    public static readonly SettingKey<string?> ContributorId = new("smoothness.contributorId", null);

    private readonly ISmoothnessSharing _sharing;
    private readonly ComputerIdentity _computer;
    private readonly ISettingsStore _settings;
    private readonly IAnalyticsRecorder _analytics;
    private readonly ILog _log;
    private readonly Lock _gate = new();
    private readonly Dictionary<InstallationId, (Guid Result, SmoothnessShareState State)> _shares = new();

    /// <summary>The computer's model, read once when first needed.</summary>
    private readonly Lazy<string> _model;

    public SmoothnessSharingService(ISmoothnessSharing sharing, IComputerHardware hardware,
        ComputerIdentity computer, ISettingsStore settings, IAnalyticsRecorder analytics, ILog log)
    {
        _sharing = sharing;
        _computer = computer;
        _settings = settings;
        _analytics = analytics;
        _log = log;
        _model = new Lazy<string>(hardware.Model);
    }

    /// <summary>Fires whenever a share has been sent or has failed.</summary>
    internal event Action? Changed;

    internal void Finished(InstallationId display, Guid result)
    {
        lock (_gate)
        {
            // The same result reported again leaves its state, even Sending or Shared, as it is.
            if (Holds(display, result, out _)) return;
            // Only the first result ever gets the offer; all later ones start as Ready.
            var offer = !_settings.Read(Offered);
            if (offer)
            {
                _settings.Write(Offered, true);
                _analytics.Record(new AnalyticsEvent.SmoothnessShareOffered());
            }
            // A new result for the display replaces the old one and its state.
            _shares[display] = (result, offer ? SmoothnessShareState.Offer : SmoothnessShareState.Ready);
        }
    }

    internal SmoothnessShareState? StateOf(InstallationId display, Guid result)
    {
        lock (_gate) return Holds(display, result, out var state) ? state : null;
    }

    /// <summary>Answer No to the offer: it stops being offered, and sharing stays possible later.</summary>
    internal void Decline(InstallationId display, Guid result)
    {
        lock (_gate)
        {
            // Only an offered result can be declined; any other state is left and nothing is
            // recorded.
            if (!Holds(display, result, out var state) || state is not SmoothnessShareState.OfferState) return;
            _shares[display] = (result, SmoothnessShareState.Ready);
        }
        _analytics.Record(new AnalyticsEvent.SmoothnessShareDeclined());
    }

    /// <summary>Share one result, from the offer or as a retry.</summary>
    internal Task Share(InstallationId display, FinishedSmoothness finished)
    {
        SharedSmoothnessResult result;
        SmoothnessShareSource source;
        lock (_gate)
        {
            if (!Holds(display, finished.Id, out var state)
                || Source(state) is not { } found) return Task.CompletedTask;
            source = found;
            // Marked Sending under the lock so a concurrent Share finds no source and cannot send
            // twice.
            _shares[display] = (finished.Id, new SmoothnessShareState.Sending(source));
            // The pseudonym and computer details are taken under the lock, so two first shares
            // cannot make two pseudonyms.
            result = new SharedSmoothnessResult(finished, Contributor(),
                new SharedComputer(_model.Value, _computer.SystemVersion, _computer.AppVersion, _computer.Build));
        }
        return SendAsync(display, result, source);
    }

    private async Task SendAsync(InstallationId display, SharedSmoothnessResult result, SmoothnessShareSource source)
    {
        // Not cancelled: the state has to leave Sending once the answer comes.
        var failure = await _sharing.ShareAsync(result, CancellationToken.None).ConfigureAwait(false);
        lock (_gate)
        {
            // A result that has been replaced meanwhile is left as it is.
            if (Holds(display, result.Finished.Id, out _))
                _shares[display] = (result.Finished.Id, failure is { } reason
                    ? new SmoothnessShareState.Failed(reason)
                    : SmoothnessShareState.Shared);
        }
        // Analytics, log and Changed still fire for a result replaced meanwhile, though its state
        // is no longer stored.
        if (failure is { } refused)
        {
            _analytics.Record(new AnalyticsEvent.SmoothnessShareFailed(source, refused));
            _log.Write(LogLevel.Info, "statistics", $"The smoothness result of {display} was not shared: {refused}");
        }
        else
        {
            _analytics.Record(new AnalyticsEvent.SmoothnessShareSent(source));
            _log.Write(LogLevel.Info, "statistics", $"The smoothness result of {display} was shared");
        }
        Changed?.Invoke();
    }

    /// <summary>Whether the held state is for this result. Always under the lock.</summary>
    private bool Holds(InstallationId display, Guid result, out SmoothnessShareState state)
    {
        // A held entry for another result counts as not found; state is then that entry's or the
        // default.
        var found = _shares.TryGetValue(display, out var held) && held.Result == result;
        state = held.State;
        return found;
    }

    /// <summary>What the share comes from; nothing while one is being sent or already shared.</summary>
    private static SmoothnessShareSource? Source(SmoothnessShareState state) => state switch
    {
        SmoothnessShareState.OfferState => SmoothnessShareSource.Ask,
        SmoothnessShareState.ReadyState or SmoothnessShareState.Failed => SmoothnessShareSource.Button,
        _ => null,
    };

    /// <summary>The pseudonym, kept between starts.</summary>
    private Guid Contributor()
    {
        // A missing or unreadable stored value gets a fresh pseudonym, which is written back for
        // later starts.
        if (Guid.TryParse(_settings.Read(ContributorId), out var contributor)) return contributor;
        var fresh = Guid.NewGuid();
        _settings.Write(ContributorId, fresh.ToString());
        return fresh;
    }
}
