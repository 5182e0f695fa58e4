using ObdaRix.Infrastructure.Input.Native;

namespace ObdaRix.Infrastructure.Input;

/// <summary>
/// Reads the display path and mode lists.
/// </summary>
internal static partial class DisplayConfigQuery
{
    private const int Success = 0;
    /// <summary>
    /// The attempt count used by the Read overload that reports its error.
    /// </summary>
    private const int Attempts = 3;

    /// <summary>
    /// Throws away the error; on failure the returned lists are whatever that overload gives.
    /// </summary>
    public static (DisplayPath[] Paths, DisplayMode[] Modes, uint Topology) Read(uint flags) =>
        Read(flags, out _);
}
