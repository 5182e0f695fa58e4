using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>
/// The answers a connection exchange is built from: who a computer is, what it runs, where it
/// shows. Pure values.
/// </summary>
public sealed record ComputerIdentity(
    InstallationId Installation,
    string Name,
    string SystemVersion,
    string AppVersion,
    long Build,
    ConnectionIdentity? IdentityKey = null);
