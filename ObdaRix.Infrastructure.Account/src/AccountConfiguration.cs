namespace ObdaRix.Infrastructure.Account;

/// <summary>
/// The few things that differ between the sandbox and the production
/// backend. Choosing one is the whole of switching environment.
/// </summary>
public sealed record AccountConfiguration(
    Uri BaseAddress,
    string Scheme,
    SnapshotTrust Snapshots,
    string AppleServicesId,
    GoogleDesktopClient Google,
    string BrowserReturnText)
{
    /// <summary>
    /// Production pairs the live base address with its own URL scheme and snapshot trust; mixing
    /// fields across the two environments is never done here.
    /// </summary>
    public static AccountConfiguration Production(
        GoogleDesktopClient google,
        string browserReturnText) =>
        new(
            new Uri("https://api.example/"),
            Scheme: "obdarix",
            Snapshots: SnapshotTrust.Production,
            AppleServicesId: "<apple-services-id>",
            google,
            browserReturnText);

    /// <summary>
    /// Sandbox uses a distinct scheme, so browser returns for a sandbox build cannot land in a
    /// production install and the reverse.
    /// </summary>
    public static AccountConfiguration Sandbox(
        GoogleDesktopClient google,
        string browserReturnText) =>
        new(
            new Uri("https://api-sandbox.example/"),
            Scheme: "obdarix-dev",
            Snapshots: SnapshotTrust.Sandbox,
            AppleServicesId: "<apple-services-id-sandbox>",
            google,
            browserReturnText);
}
