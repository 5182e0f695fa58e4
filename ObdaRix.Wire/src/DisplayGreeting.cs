/*
 * Validates a display greeting control message. Identity fields, the model identifier, the panel
 * and the surface are checked on the record as it stands. A copy is then returned in which the
 * link class, formats, stripe limit, features and device kind are replaced by the results of their
 * checks.
 */
namespace ObdaRix.Wire;

public sealed record DisplayGreeting(
    string Installation,
    string Name,
    string Model,
    string SystemVersion,
    string AppVersion,
    long Build,
    long ProtocolVersion,
    long OldestProtocolVersion,
    string LinkClass,
    Panel? Panel = null,
    Surface? Surface = null,
    FormatOffer[]? Formats = null,
    long? MaximumStripes = null,
    string[]? OfferedFeatures = null,
    string? DeviceKind = null,
    string? ModelIdentifier = null) : IControlMessage
{
    public static ushort Kind => 1;

    /// <summary>
    /// Upper bound given to the stripe check, alongside a lower bound of 1.
    /// </summary>
    const long MostStripes = 16;

    IControlMessage IControlMessage.Checked(FieldCheck check)
    {
        Greetings.CheckIdentity(Installation, Name, Model, SystemVersion, AppVersion,
            Build, ProtocolVersion, OldestProtocolVersion);

        Greetings.CheckDescriptor(ModelIdentifier, "modelIdentifier");

        Panel?.Check("panel.");
        Surface?.Check("surface.");

        // The record itself is left unchanged, so callers must use the returned copy, which alone
        // carries the values the checks return.
        return this with
        {
            LinkClass = Greetings.Link(LinkClass, check),

            Formats = Formats is null ? null : FormatOffer.Checked(Formats, check),

            MaximumStripes = check.Clamp(MaximumStripes, 1, MostStripes, "maximumStripes"),

            OfferedFeatures = Greetings.CheckFeatures(OfferedFeatures),

            DeviceKind = check.Known(DeviceKind, ObdaRix.Wire.DeviceKind.All, "deviceKind")
        };
    }
}
