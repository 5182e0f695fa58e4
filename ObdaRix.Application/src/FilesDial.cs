using ObdaRix.Domain;
using ObdaRix.Wire;

namespace ObdaRix.Application;

/// <summary>
/// The identity a peer offers and what the short code did to it, together,
/// because the seed only exists once the code has been read.
/// </summary>
public sealed record FilesDial(
    ReadOnlyMemory<byte> IdentitySeed,
    ConnectionIdentity PinnedIdentity);
