using ObdaRix.Domain;

namespace ObdaRix.Application;

public sealed partial class ComputerSound
{
    /// <summary>Whether this computer has an output to follow: the output volume gave a reading.</summary>
    private bool PcHasOutput => reading is not null;

    /// <summary>What one display's sound is doing, in the order <see cref="SoundFact.Of"/> checks it.</summary>
    private SoundFact Classify(SoundRoute route) => SoundFact.Of(
        PcHasOutput,
        route.Connection is not null,
        route.SharesSound,
        route.CanPlay,
        route.HasFailed,
        Playing is { } playing && ReferenceEquals(routes.GetValueOrDefault(playing), route),
        route.Media is not null);
}
