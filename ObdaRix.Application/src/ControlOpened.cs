namespace ObdaRix.Application;

using ObdaRix.Domain;

/// <summary>Outcome of opening the control connection.</summary>
public sealed record ControlOpened(bool IsSealed, InstallationId? SealedInstallation, ConnectionIdentity DisplayIdentity, IPv4FallbackReason? IPv4Fallback = null);
