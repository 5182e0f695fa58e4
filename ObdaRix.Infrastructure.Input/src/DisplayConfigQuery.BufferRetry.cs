using ObdaRix.Infrastructure.Input.Native;

namespace ObdaRix.Infrastructure.Input;

internal static partial class DisplayConfigQuery
{
    private const int ErrorInsufficientBuffer = 122;
    private const uint QdcDatabaseCurrent = 0x4;

    /// <summary>
    /// The path and mode lists as QueryDisplayConfig fills them for the flags, and the topology
    /// when the flags ask the database; error is the last call's result. The lists can grow between
    /// the size query and the query itself, which then reports ERROR_INSUFFICIENT_BUFFER: that is
    /// asked again, up to Attempts times. On failure the lists are empty.
    /// </summary>
    public static unsafe (DisplayPath[] Paths, DisplayMode[] Modes, uint Topology) Read(uint flags, out int error)
    {
        error = ErrorInsufficientBuffer;
        for (var attempt = 0; attempt < Attempts && error == ErrorInsufficientBuffer; attempt++)
        {
            error = DisplayConfig.GetDisplayConfigBufferSizes(flags, out var pathCount, out var modeCount);
            if (error != Success)
            {
                break;
            }

            var paths = new DisplayPath[pathCount];
            var modes = new DisplayMode[modeCount];
            uint topology = 0;
            fixed (DisplayPath* pathList = paths)
            fixed (DisplayMode* modeList = modes)
            {
                error = DisplayConfig.QueryDisplayConfig(flags, ref pathCount, pathList, ref modeCount, modeList,
                    (flags & QdcDatabaseCurrent) != 0 ? &topology : null);
            }

            if (error == Success)
            {
                return (paths[..(int)pathCount], modes[..(int)modeCount], topology);
            }
        }

        return ([], [], 0);
    }
}
