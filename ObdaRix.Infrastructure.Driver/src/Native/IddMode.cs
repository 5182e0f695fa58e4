namespace ObdaRix.Infrastructure.Driver.Native;

/// <summary>
/// Mirrors IDD_MODE from IDD.h
/// </summary>
struct IddMode
{
    /// <summary>
    /// Three uints with no padding, giving the 12 bytes per mode that IddModes relies on.
    /// </summary>
    public uint Width;
    public uint Height;
    public uint RefreshHz;
}
