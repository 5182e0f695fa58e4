namespace ObdaRix.Wire;

/// <summary>
/// The reply to a time probe, with the probe's times and the reply's own receive and send times.
/// </summary>
public sealed record TimeReply(Int64 Probe, Int64 ProbeSent, Int64 Received, Int64 Sent) : IControlMessage
{
    /// <summary>
    /// The type code is fixed on the wire, so it must stay distinct from every other control
    /// message's code.
    /// </summary>
    public static ushort Kind => 10;

    /// <summary>
    /// Validation rejects a reply whose send time precedes its receive time.
    /// </summary>
    IControlMessage IControlMessage.Checked(FieldCheck check) { FieldCheck.Within(this.Sent, this.Received, Int64.MaxValue, "sent", ""); return this; }
}
