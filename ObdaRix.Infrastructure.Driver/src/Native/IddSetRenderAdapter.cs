namespace ObdaRix.Infrastructure.Driver.Native;

/// <summary>
/// Mirrors IDD_SET_RENDER_ADAPTER from IDD.h
/// </summary>
struct IddSetRenderAdapter
{
    public DriverRequest Request;
    /// <summary>
    /// The adapter is named by its LUID, not by index, so it stays valid if adapters are reordered.
    /// </summary>
    public IddLuid Adapter;
}
