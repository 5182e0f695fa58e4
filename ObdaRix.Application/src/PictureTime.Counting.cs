namespace ObdaRix.Application;

internal sealed partial class PictureTime
{
    /// <summary>Whether the hour is being counted right now.</summary>
    public bool IsCounting => this.countingSince is not null;
}
