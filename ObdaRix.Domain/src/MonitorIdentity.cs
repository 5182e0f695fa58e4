using System.Globalization;

namespace ObdaRix.Domain;

/// <summary>
/// The EDID identity declared by a virtual monitor.
/// </summary>
/// <remarks>
/// Windows remembers a monitor's arrangement by its manufacturer, product and serial number. Each installation
/// therefore gets its own serial number under this product's manufacturer and product code, so that different
/// installations on one machine are told apart.
/// </remarks>
public sealed record MonitorIdentity(ushort ManufacturerId, ushort ProductCode, uint SerialNumber)
{
    /// <summary>The manufacturer id this product declares.</summary>
    public const ushort OwnManufacturerId = 0x7C3A;

    /// <summary>The product code this product declares.</summary>
    public const ushort OwnProductCode = 0x2D50;

    /// <summary>FNV-1a's 32-bit offset basis.</summary>
    private const uint FnvOffsetBasis = 2166136261;

    /// <summary>FNV-1a's 32-bit prime.</summary>
    private const uint FnvPrime = 16777619;

    /// <summary>
    /// An identity claimed on behalf of <paramref name="installation"/>: this product's own manufacturer and product
    /// code, with the installation folded into the serial number.
    /// </summary>
    public static MonitorIdentity For(InstallationId installation)
        => new(OwnManufacturerId, OwnProductCode, SerialNumberFor(installation));

    /// <summary>
    /// <paramref name="installation"/>'s serial number: the 32-bit FNV-1a hash of its identifier's RFC 4122 bytes,
    /// with 0 mapped to 1 so that the serial number is never empty.
    /// </summary>
    public static uint SerialNumberFor(InstallationId installation)
    {
        // Starting from the offset basis and xoring each byte before multiplying is FNV-1a;
        // multiplying first would give FNV-1 and change every installation's serial number.
        uint hash = FnvOffsetBasis;
        foreach (byte b in installation.ToRfc4122Bytes())
        {
            // The multiplication wraps modulo 2^32 in the default unchecked context; a checked
            // context would throw here.
            hash = (hash ^ b) * FnvPrime;
        }

        // Only a hash of exactly 0 is moved, so two installations can share serial 1 in the rare
        // case one hashes to 0.
        return hash == 0 ? 1u : hash;
    }

    /// <summary>The serial number as eight uppercase hexadecimal digits.</summary>
    public string SerialDescriptor => SerialNumber.ToString("X8", CultureInfo.InvariantCulture);
}
