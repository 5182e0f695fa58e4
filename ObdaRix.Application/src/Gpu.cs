using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>
/// What a GPU is: a <see cref="GpuAdapter"/> handle is only meaningful within the session that
/// produced it — and Windows reissues the same LUID to a different adapter after a reboot.
/// </summary>
public sealed record Gpu(GpuAdapter Adapter, string Name, string Identity)
{
    /// <summary>
    /// Prints the LUID in hex beside the name, e.g. "Card (1A2B)"; it identifies the adapter only
    /// within this session.
    /// </summary>
    public override string ToString() => $"{Name} ({Adapter.Luid:X})";
}
