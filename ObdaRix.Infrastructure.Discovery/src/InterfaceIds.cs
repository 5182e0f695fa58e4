using System.Globalization;
using ObdaRix.Domain;

namespace ObdaRix.Infrastructure.Discovery;

/// <summary>Interface indexes written as the decimal identifiers of link interfaces.</summary>
internal static class InterfaceIds
{
    public static string Of(uint index) => index.ToString(CultureInfo.InvariantCulture);

    /// <summary>
    /// Any id that does not parse as a uint has no index and is left out of live interfaces.
    /// </summary>
    public static bool TryIndex(LinkInterfaceId id, out uint index) => uint.TryParse(id.Value, out index);
}
