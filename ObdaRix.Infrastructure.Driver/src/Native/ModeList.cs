using ObdaRix.Application;

namespace ObdaRix.Infrastructure.Driver.Native;

/// <summary>Monitor modes in the driver's form.</summary>
static class ModeList
{
    public static IddMode Native(MonitorMode mode) => new()
    {
        Width = (uint)mode.Size.Width,
        Height = (uint)mode.Size.Height,
        RefreshHz = (uint)mode.Refresh.Hertz,
    };

    /// <summary>Fills the slots in order; modes past the last slot are left out. Returns how many were filled.</summary>
    public static uint Fill(Span<IddMode> slots, IReadOnlyList<MonitorMode> modes)
    {
        var count = Math.Min(slots.Length, modes.Count);
        for (var index = 0; index < count; index++) slots[index] = Native(modes[index]);
        return (uint)count;
    }
}
