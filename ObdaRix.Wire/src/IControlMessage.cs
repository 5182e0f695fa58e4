namespace ObdaRix.Wire;

/// <summary>A message of the control stream: its kind number on the wire, and the field checks a
/// received one goes through before it is delivered.</summary>
public interface IControlMessage
{
    /// <summary>The number that tells this message apart from every other on the wire.</summary>
    static abstract ushort Kind { get; }

    /// <summary>The message as it is delivered: clamped, with unknown words dropped and listed in
    /// <paramref name="check"/>; a field it cannot accept throws a <see cref="FieldFault"/>. A
    /// message with nothing to check is delivered as it arrived.</summary>
    internal IControlMessage Checked(FieldCheck check) => this;
}
