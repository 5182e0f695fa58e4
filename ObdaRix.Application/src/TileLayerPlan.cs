namespace ObdaRix.Application;

using ObdaRix.Domain;

// What a tile layer chosen by the quality machinery means for the tiles themselves.
//
// Reason tells why the plan settled where it did. It is separate from TileMode on purpose:
// several reasons can reach the same mode, and a reason code splits them back apart.
internal sealed record TileLayerPlan(
    TileMode Mode,
    TileLayerReason? Reason,
    Bc7DisplayClass DisplayClass,
    ScaledEncodeProbe? Untimed = null);
