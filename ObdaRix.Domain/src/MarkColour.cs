namespace ObdaRix.Domain;

/// <summary>A markup colour: three bytes, with the relative luminance and hex text the panels show.</summary>
public readonly record struct MarkRgb(byte R, byte G, byte B)
{
    /// <summary>The six-digit hex text, as the colour well shows it.</summary>
    public string Hex => $"#{R:X2}{G:X2}{B:X2}";

    /// <summary>The W3C relative luminance, 0 for black to 1 for white.</summary>
    public double Luminance => 0.2126 * Linear(R) + 0.7152 * Linear(G) + 0.0722 * Linear(B);

    /// <summary>A six-digit hex colour, or null when the text is not one.</summary>
    public static MarkRgb? ParseHex(string text) =>
        text.Length == 7 && text[0] == '#'
            && uint.TryParse(text.AsSpan(1), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out var value)
            ? new MarkRgb((byte)(value >> 16), (byte)(value >> 8), (byte)value)
            : null;

    private static double Linear(byte component)
    {
        // The byte is scaled to 0 to 1 before the sRGB curve: the dark end is linear, the rest a
        // 2.4 power.
        var value = component / 255d;
        return value <= 0.04045 ? value / 12.92 : Math.Pow((value + 0.055) / 1.055, 2.4);
    }
}

/// <summary>One body's colour and how much of it a mark draws with.</summary>
public readonly record struct MarkContrast(MarkRgb Colour, double Opacity);
