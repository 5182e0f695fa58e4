namespace ObdaRix.Application;

/// <summary>Closed set of results of a licence checkout or return.</summary>
public abstract record CheckoutOutcome
{
    /// <summary>
    /// Private constructor means only the nested records can derive, so a switch over these cases
    /// stays exhaustive; adding a case here requires updating every consumer.
    /// </summary>
    private CheckoutOutcome() { }

    public sealed record Opened : CheckoutOutcome;
    public sealed record AlreadyLicensed(EntitlementSnapshot Snapshot) : CheckoutOutcome;
    /// <summary>
    /// DeviceLimit is null when no limit was reported.
    /// </summary>
    public sealed record SignedOut(int? DeviceLimit) : CheckoutOutcome;
    /// <summary>
    /// IsOffline separates a network failure from other unavailability.
    /// </summary>
    public sealed record Unavailable(bool IsOffline) : CheckoutOutcome;
}

/// <summary>Closed set of results of an entitlement refresh.</summary>
public abstract record EntitlementRefresh
{
    private EntitlementRefresh() { }

    public sealed record Refreshed(EntitlementSnapshot Snapshot) : EntitlementRefresh;
    public sealed record SignedOut(int? DeviceLimit) : EntitlementRefresh;
    public sealed record Unavailable(bool IsOffline) : EntitlementRefresh;
}
