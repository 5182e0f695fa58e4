namespace ObdaRix.Infrastructure.Account;

/// <summary>
/// The Google Cloud desktop-app OAuth client this build signs in through. A desktop client's secret is
/// not secret; it is sent only when one is configured.
/// </summary>
public sealed record GoogleDesktopClient(string Id, string? Secret = null);
