using System.Diagnostics.CodeAnalysis;
using System.Text.Json;

namespace ObdaRix.Wire;

/// <summary>One cursor report: where the pointer is (or that it cannot be seen), numbered so
/// that stale ones can be recognised and dropped.</summary>
/// <param name="Sequence">A running number of this host's reports.</param>
/// <param name="Visible">Whether the pointer can be seen. When it cannot, nothing is drawn and
/// the position travels on purpose: the global position can be maintained while the window
/// holds the mouse, and a cursor that only knew how to vanish could not leave it where it is
/// going to re-appear.</param>
/// <param name="XMillionths">Horizontal position on the display, in millionths of its width.
/// Absent when the pointer cannot be seen.</param>
/// <param name="YMillionths">Vertical position on the display, in millionths of its height.
/// Absent when the pointer cannot be seen.</param>
/// <param name="Sampled">When the position was read, in monotonic microseconds at the source.
/// Absent when the reading is not exact (`IGPU-42`) and reflects only when this host was
/// asked to report; a receiver cannot tell the difference between two reports from such a
/// host by looking at this field, and the host knows which case it is in by only ever moving
/// the clock forward through its own readings, so supplying this field when it should not
/// makes the reading the latest thing the receiver has ever seen from the host and every
/// honest monotonic reading of the same host dead thereafter. Correcting a stale clock needs
/// only [`TimeProbe`], which does not touch the cursor.</param>
/// <remarks>One message rather than one for moving and one for disappearing or reporting: the two
/// directions go different ways on the wire (the draw is on a reliable stream, the positions are on
/// a datagram) and sharing a type lets equality and ordering apply to both.</remarks>
public sealed record CursorPosition(
    long Sequence,
    bool Visible,
    long? XMillionths = null,
    long? YMillionths = null,
    long? Sampled = null) : IControlMessage {
    /// <summary>
    /// Each message type has its own Kind number. Two types sharing one could not be told apart on
    /// the wire, so a new type needs an unused number.
    /// </summary>
    public static ushort Kind => 14;
}
