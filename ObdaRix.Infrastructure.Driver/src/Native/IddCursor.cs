/*
 * Describes one monitor's shared cursor: its position, whether it is visible, and shape metadata
 * such as size, pitch, hotspot and shape byte length.
 */
namespace ObdaRix.Infrastructure.Driver.Native;

/// <summary>
/// Mirrors SHARED_CURSOR from IDD.h.
/// </summary>
struct IddCursor
{
    public uint StructSize;
    public uint MonitorId;
    public int X;
    public int Y;
    public uint Visible;
    public uint ShapeId;
    public uint ShapeType;
    public uint Width;
    public uint Height;
    public uint Pitch;
    public uint HotspotX;
    public uint HotspotY;
    public uint ShapeLength;
    public uint Reserved;
}
