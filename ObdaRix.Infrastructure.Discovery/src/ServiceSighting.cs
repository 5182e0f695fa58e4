namespace ObdaRix.Infrastructure.Discovery;

/// <summary>
/// One resolved advertisement: an instance on a particular interface, with its addresses as raw
/// bytes and its decoded record.
/// </summary>
internal sealed record ServiceSighting(
    string FullName,
    uint Interface,
    ushort Port,
    byte[]? Ip4,
    byte[]? Ip6,
    AdvertisedRecord Record);
