using System.Security.Cryptography;

namespace ObdaRix.Domain;

/// <summary>
/// A pairing installation's durable identity: unique among paired installations, and
/// nothing beyond it. No version, model, operating system, owner, serial, firmware,
/// connection route, or address is contained.
/// </summary>
/// <remarks>
/// The one value crosses interop edges as exactly 16 big-endian bytes
/// (<see cref="ToRfc4122Bytes"/>), and comes back through <see cref="FromRfc4122Bytes"/>.
/// </remarks>
public readonly record struct InstallationId(Guid Value)
{
    /// <summary>
    /// The 16 bytes in RFC 4122's big-endian layout — the identity's single serialization law.
    /// </summary>
    public byte[] ToRfc4122Bytes() => Value.ToByteArray(bigEndian: true);

    /// <summary>
    /// Adopts 16 big-endian identity bytes — the one place a raw buffer becomes an
    /// identity. The version is not checked here.
    /// </summary>
    public static InstallationId FromRfc4122Bytes(ReadOnlySpan<byte> bytes) =>
        new(new Guid(bytes, bigEndian: true));

    /// <summary>
    /// The canonical rendering — uppercase hyphenated form. Overrides the generated record
    /// <c>ToString</c> deliberately.
    /// </summary>
    public override string ToString() => Value.ToString("D").ToUpperInvariant();
}
