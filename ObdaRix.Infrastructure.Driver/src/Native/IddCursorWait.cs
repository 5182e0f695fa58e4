namespace ObdaRix.Infrastructure.Driver.Native;

/// <summary>
/// Mirrors IDD_CURSOR_WAIT from IDD.h
/// </summary>
struct IddCursorWait
{
    public DriverRequest Request;
    public uint MonitorId;
    /// <summary>
    /// LastShapeId tells the driver which shape the caller already holds, so an unchanged shape
    /// need not be sent again.
    /// </summary>
    public uint LastShapeId;
}
