using System.Text;
using ObdaRix.Application;
using ObdaRix.Domain;

namespace ObdaRix.Infrastructure.Driver;

/// <summary>
/// The EDID 1.4 base block a virtual monitor declares: its identity, its physical size, and its
/// first mode as the preferred detailed timing (reduced blanking).
/// </summary>
internal static class EdidBuilder
{
    public const int Length = 128;

    private const string Name = "ObdaRix";
    private const int HorizontalBlank = 160, HorizontalFrontPorch = 48, HorizontalSync = 32;
    private const int VerticalFrontPorch = 3, VerticalSync = 6, LeastVerticalBlank = 15;
    private const double LeastVerticalBlankSeconds = 460e-6;

    // sRGB primaries and white point in the EDID's 10-bit encoding.
    private static readonly byte[] Chromaticity = [0xEE, 0x91, 0xA3, 0x54, 0x4C, 0x99, 0x26, 0x0F, 0x50, 0x54];

    public static byte[] Build(MonitorIdentity identity, PhysicalSize? size, IReadOnlyList<MonitorMode> modes)
    {
        var edid = new byte[Length];
        edid[0] = 0x00;
        edid.AsSpan(1, 6).Fill(0xFF);
        edid[7] = 0x00;
        // The manufacturer id is big-endian; the product code and serial number little-endian.
        edid[8] = (byte)(identity.ManufacturerId >> 8);
        edid[9] = (byte)identity.ManufacturerId;
        BitConverter.TryWriteBytes(edid.AsSpan(10, 2), identity.ProductCode);
        BitConverter.TryWriteBytes(edid.AsSpan(12, 4), identity.SerialNumber);
        edid[16] = 0;                 // week unknown
        edid[17] = 2024 - 1990;       // year of manufacture
        edid[18] = 1;                 // version 1.4
        edid[19] = 4;
        edid[20] = 0x80;              // digital input
        var (widthMm, heightMm) = size is { IsUsable: true } known
            ? ((int)Math.Round(known.WidthInMillimetres), (int)Math.Round(known.HeightInMillimetres))
            : (0, 0);
        edid[21] = (byte)Math.Clamp((widthMm + 5) / 10, 0, 255);
        edid[22] = (byte)Math.Clamp((heightMm + 5) / 10, 0, 255);
        edid[23] = 120;               // gamma 2.2
        edid[24] = 0x06;              // RGB 4:4:4, sRGB, the preferred timing is the native mode
        Chromaticity.CopyTo(edid, 25);
        // No established timings (35-37); the eight standard timings are unused.
        edid.AsSpan(38, 16).Fill(0x01);

        var preferred = modes.FirstOrDefault(mode => mode.Size.Width <= 4095 && mode.Size.Height <= 4095);
        if (preferred == default && modes.Count > 0) preferred = modes[0];
        if (preferred != default) Timing(edid.AsSpan(54, 18), preferred, widthMm, heightMm);
        else Descriptor(edid.AsSpan(54, 18), 0x10, "");
        Descriptor(edid.AsSpan(72, 18), 0xFC, Name);
        Descriptor(edid.AsSpan(90, 18), 0xFF, identity.SerialDescriptor);
        Descriptor(edid.AsSpan(108, 18), 0x10, "");
        edid[126] = 0;                // no extension blocks

        var sum = 0;
        for (var index = 0; index < Length - 1; index++) sum += edid[index];
        edid[Length - 1] = (byte)(256 - sum % 256);
        return edid;
    }

    /// <summary>A detailed timing descriptor for the mode.</summary>
    private static void Timing(Span<byte> block, MonitorMode mode, int widthMm, int heightMm)
    {
        var width = Math.Clamp(mode.Size.Width, 1, 4095);
        var height = Math.Clamp(mode.Size.Height, 1, 4095);
        var refresh = Math.Clamp(mode.Refresh.Hertz, 1, 1000);
        var share = LeastVerticalBlankSeconds * refresh;
        var verticalBlank = Math.Clamp((int)Math.Ceiling(share * height / (1 - share)), LeastVerticalBlank, 4095);
        var clock = (long)(width + HorizontalBlank) * (height + verticalBlank) * refresh / 10_000;

        BitConverter.TryWriteBytes(block[..2], (ushort)Math.Clamp(clock, 1, ushort.MaxValue));
        block[2] = (byte)width;
        block[3] = HorizontalBlank;
        block[4] = (byte)((width >> 8) << 4 | HorizontalBlank >> 8);
        block[5] = (byte)height;
        block[6] = (byte)verticalBlank;
        block[7] = (byte)((height >> 8) << 4 | verticalBlank >> 8);
        block[8] = HorizontalFrontPorch;
        block[9] = HorizontalSync;
        block[10] = VerticalFrontPorch << 4 | VerticalSync;
        block[11] = 0;
        block[12] = (byte)Math.Clamp(widthMm, 0, 4095);
        block[13] = (byte)Math.Clamp(heightMm, 0, 4095);
        block[14] = (byte)((Math.Clamp(widthMm, 0, 4095) >> 8) << 4 | Math.Clamp(heightMm, 0, 4095) >> 8);
        block[15] = 0;
        block[16] = 0;
        block[17] = 0x1A;             // digital separate sync, horizontal positive, vertical negative
    }

    /// <summary>A display descriptor: text of at most 13 characters, ended by a line feed and padded with spaces.</summary>
    private static void Descriptor(Span<byte> block, byte tag, string text)
    {
        block.Clear();
        block[3] = tag;
        var body = block[5..];
        body.Fill((byte)' ');
        var written = Encoding.ASCII.GetBytes(text.AsSpan(0, Math.Min(text.Length, 13)), body);
        if (written < 13) body[written] = 0x0A;
        if (tag == 0x10) body.Clear();
    }
}
