namespace ObdaRix.Infrastructure.Input.Native;

/// <summary>
/// Constants of the shared-memory link that carries WinTab packets: the layout
/// version and magic, the ring size, the section and event names, and the
/// packet state flags.
/// </summary>
internal static class WinTabLink
{
    /// <summary>
    /// Both ends of the link must agree on this layout version; the packed major and minor values
    /// have to change whenever the shared structs change.
    /// </summary>
    public const uint Version = 0x00010000u;
    public const uint Magic = 0x42545753u;
    public const int RingPackets = 256;
    /// <summary>
    /// The Local prefix keeps the section and event in the current session's namespace, so the
    /// helper must run in the same session.
    /// </summary>
    public const string SectionName = @"Local\ObdaRix.WinTab";
    public const string PacketEventName = @"Local\ObdaRix.WinTabPacket";

    /// <summary>
    /// These flags are bits, so one packet state can combine several of them.
    /// </summary>
    public const uint FlagProximity = 0x01;
    public const uint FlagTip     = 0x02;
    public const uint FlagBarrel  = 0x04;
    public const uint FlagEraser  = 0x08;
}
