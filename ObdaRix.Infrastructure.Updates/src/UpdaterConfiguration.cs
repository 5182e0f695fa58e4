/*
 * Immutable settings that Start passes to the update library.
 */
namespace ObdaRix.Infrastructure.Updates;

public sealed record UpdaterConfiguration(
    string AppcastUrl,
    string EdDsaPublicKey,
    string AppVersion);
