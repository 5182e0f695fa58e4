using System;
using System.Linq;

namespace ObdaRix.Application;

/// <summary>
/// Two displays refer to the same peer when this matches. It is a key of
/// <see cref="Length"/> bytes, compared byte for byte.
/// </summary>
public sealed class ConnectionIdentity : IEquatable<ConnectionIdentity>
{
    public const int Length = 32;

    private readonly byte[] key;

    public ConnectionIdentity(ReadOnlySpan<byte> key)
    {
        // Any length but 32 bytes throws, including an empty key or a Base64 string that decodes
        // to the wrong size.
        if (key.Length != Length)
            throw new ArgumentException($"A connection identity is {Length} bytes.", nameof(key));
        // The span is copied into a private array, so later writes to the caller's buffer cannot
        // change this identity or its hash.
        this.key = key.ToArray();
    }

    /// <summary>
    /// Exposed read-only so holders cannot alter the bytes that equality and hashing use.
    /// </summary>
    public ReadOnlySpan<byte> Key => key;

    public string ToBase64() => Convert.ToBase64String(key);

    public static ConnectionIdentity FromBase64(string text)
        => new(Convert.FromBase64String(text));

    public bool Equals(ConnectionIdentity other)
        => other is not null && key.AsSpan().SequenceEqual(other.key);

    public override bool Equals(object? obj) => Equals(obj as ConnectionIdentity);

    // The first bytes of a key are as random as any others, and this is all a
    // hashed collection needs of it.
    public override int GetHashCode() => BitConverter.ToInt32(key, 0);
}
