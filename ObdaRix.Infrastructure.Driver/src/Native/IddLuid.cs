using ObdaRix.Application;

namespace ObdaRix.Infrastructure.Driver.Native;

/// <summary>
/// A LUID as the driver's structs carry it: the low part unsigned, the high part signed.
/// </summary>
struct IddLuid
{
    public uint LowPart;
    public int HighPart;

    public static IddLuid From(GpuAdapter adapter) =>
        new() { LowPart = (uint)adapter.Luid, HighPart = (int)(adapter.Luid >> 32) };

    /// <summary>LowPart is widened unsigned so it never sign-extends into the high half.</summary>
    public readonly GpuAdapter ToAdapter() => new((long)HighPart << 32 | LowPart);
}
