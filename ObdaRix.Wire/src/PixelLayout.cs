namespace ObdaRix.Wire;

/// <summary>
/// Canonical pixel-layout tokens used in the signaling control protocol.
/// The names mirror Direct3D 12 texture formats.
/// </summary>
public static class PixelLayout
{
    /// <summary>Bi-planar YUV 4:2:0, 8-bit, video (limited) range. Plane 1 UV-interleaved.</summary>
    public const string Nv12VideoRange = "nv12VideoRange";

    /// <summary>Packed 8-bit BGRA, one texel per pixel. Plane 1 unused.</summary>
    public const string Bgra = "bgra";

    /// <summary>BC7 blocks, 16 bytes per 4×4 pixels. Plane 1 unused.</summary>
    public const string Bc7Blocks = "bc7Blocks";
}
