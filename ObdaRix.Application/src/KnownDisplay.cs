/*
 * A remembered display whose link measurements are replaced by copying.
 */
namespace ObdaRix.Application;

using ObdaRix.Domain;

public sealed record KnownDisplay(
    InstallationId Id,
    string Name,
    bool OptedOutOfAutomaticConnection,
    IReadOnlyList<LinkMeasurement> Measurements,
    string? DeviceKind = null)
{
    /// <summary>
    /// First match for the link, else the type's default.
    /// </summary>
    public LinkMeasurement Measurement(LinkKind link) =>
        Measurements.FirstOrDefault(result => result.Link == link);

    /// <summary>
    /// Copy dropping same-link measurements, then appending this one; original untouched.
    /// </summary>
    public KnownDisplay Storing(LinkMeasurement measurement) => this with
    {
        Measurements = [.. Measurements.Where(result => result.Link != measurement.Link), measurement],
    };
}
