namespace ObdaRix.Domain;

/// <summary>
/// The token for a value of a published wire enumeration: the camelCase spelling of the
/// value's name. An unnamed value yields its decimal number.
///
/// One home: conversions between a named enum value and its token derive from this method,
/// so encoding a value through here and decoding the token back through
/// <see cref="System.Enum.TryParse(System.Type, string?, bool, out object?)">Enum.TryParse</see>
/// (case-insensitive) round-trips for every named value.
/// </summary>
public static class EnumToken
{
    /// <summary>
    /// An empty name would fail at name[0]; enum ToString always yields at least one character, and
    /// an unnamed value yields digits, which lowercasing leaves unchanged.
    /// </summary>
    public static string Of(System.Enum value)
    {
        var name = value.ToString();
        // Only the first character is lowered, so a value named UsbNetwork becomes usbNetwork.
        return $"{char.ToLowerInvariant(name[0])}{name[1..]}";
    }
}
