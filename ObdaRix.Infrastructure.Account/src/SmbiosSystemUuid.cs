using System.Buffers.Binary;
using System.Runtime.InteropServices;

namespace ObdaRix.Infrastructure.Account;

/// <summary>
/// The system UUID the firmware's SMBIOS System Information structure (type 1) carries.
/// </summary>
internal static partial class SmbiosSystemUuid
{
    /// <summary>'RSMB', the raw SMBIOS firmware table provider.</summary>
    private const uint RawSmbios = 0x52534D42;

    private const byte SystemInformation = 1;

    /// <summary>
    /// The UUID in the form Windows shows it, or null when the firmware gives none: no table, no type 1
    /// structure, or a UUID of all zeros or all ones ("not set" and "not present" by the SMBIOS specification).
    /// </summary>
    public static string? Read()
    {
        byte[] table;
        try
        {
            var size = GetSystemFirmwareTable(RawSmbios, 0, null, 0);
            if (size == 0)
            {
                return null;
            }

            table = new byte[size];
            if (GetSystemFirmwareTable(RawSmbios, 0, table, size) != size)
            {
                return null;
            }
        }
        catch (Exception failure) when (failure is DllNotFoundException or EntryPointNotFoundException)
        {
            return null;
        }

        return Uuid(table);
    }

    /// <summary>
    /// Walks the structures after the RawSMBIOSData header (8 bytes: calling method, major, minor,
    /// DMI revision, then the table length).
    /// </summary>
    internal static string? Uuid(ReadOnlySpan<byte> raw)
    {
        if (raw.Length < 8)
        {
            return null;
        }

        var length = (int)Math.Min(BinaryPrimitives.ReadUInt32LittleEndian(raw[4..]), (uint)(raw.Length - 8));
        var data = raw.Slice(8, length);
        var at = 0;
        while (at + 4 <= data.Length)
        {
            var type = data[at];
            var formatted = data[at + 1];
            if (formatted < 4 || at + formatted > data.Length)
            {
                return null;
            }

            // The UUID is the 16 bytes at offset 8 of the formatted area; since SMBIOS 2.6 its first
            // three fields are little-endian, as a Guid reads them.
            if (type == SystemInformation && formatted >= 24)
            {
                var bytes = data.Slice(at + 8, 16);
                return bytes.IndexOfAnyExcept((byte)0) < 0 || bytes.IndexOfAnyExcept((byte)0xFF) < 0
                    ? null
                    : new Guid(bytes).ToString("D").ToUpperInvariant();
            }

            // The strings follow the formatted area and end with two zero bytes.
            var strings = data[(at + formatted)..].IndexOf([(byte)0, (byte)0]);
            if (strings < 0)
            {
                return null;
            }

            at += formatted + strings + 2;
        }

        return null;
    }

    [LibraryImport("kernel32.dll", SetLastError = true)]
    private static partial uint GetSystemFirmwareTable(
        uint firmwareTableProviderSignature,
        uint firmwareTableId,
        byte[]? firmwareTableBuffer,
        uint bufferSize);
}
