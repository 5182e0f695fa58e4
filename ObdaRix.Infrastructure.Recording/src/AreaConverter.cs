using System.Runtime.InteropServices;
using ObdaRix.Domain;

namespace ObdaRix.Infrastructure.Recording;

/// <summary>
/// Converts frames to a video's size and colours on the graphics device's video processor.
/// A picture that doesn't fit is letterboxed rather than stretched.
/// </summary>
internal sealed partial class AreaConverter : IDisposable
{
    /// <summary>
    /// Colour-space values handed to the video processor for input and output; they are passed as
    /// plain numbers, so each must match what the API expects.
    /// </summary>
    const uint FullRangeRgb = 0;
    const uint StudioBt709 = 20;
    /// <summary>
    /// A fitted picture within this many pixels of the output's size fills the output
    /// whole instead of leaving a thin border.
    /// </summary>
    const int FillTolerance = 2;

    /// <summary>
    /// Interface ids used to query the video device and context from the graphics device and its
    /// immediate context.
    /// </summary>
    static readonly Guid VideoDeviceId = new("10EC4D5B-975A-4689-B9E4-D0AAC30FE333");
    static readonly Guid VideoContextId = new("61F21C45-3C0E-4a74-9CEA-67100D9AD5E4");

    readonly nint videoDevice, videoContext, enumerator, processor;

    /// <summary>
    /// Releases in reverse order of creation, processor first; a pointer left at zero was never
    /// obtained and is skipped.
    /// </summary>
    public void Dispose()
    {
        foreach (var pointer in new[] { processor, enumerator, videoContext, videoDevice })
        {
            if (pointer != 0) Marshal.Release(pointer);
        }
    }

    static void Check(int result) => Marshal.ThrowExceptionForHR(result);

    /// <summary>
    /// Scales to fit both ways while keeping the aspect ratio, then centres. Example: 1000x500 into
    /// 1280x720 gives scale 1.28, a 1280x640 picture at top 40.
    /// </summary>
    internal static Rect Fitted(PixelSize content, PixelSize output)
    {
        var scale = Math.Min(output.Width / (double)content.Width, output.Height / (double)content.Height);
        var width = (int)Math.Round(content.Width * scale);
        var height = (int)Math.Round(content.Height * scale);
        // Both gaps must be within the tolerance; a picture short in one direction only still gets
        // a border.
        if (output.Width - width <= FillTolerance && output.Height - height <= FillTolerance)
            return new Rect(0, 0, output.Width, output.Height);

        // Odd leftovers put the extra pixel on the right or bottom, since the division truncates.
        var left = (output.Width - width) / 2;
        var top = (output.Height - height) / 2;
        return new Rect(left, top, left + width, top + height);
    }

    readonly record struct Rational(uint Numerator, uint Denominator);

    internal readonly record struct Rect(int Left, int Top, int Right, int Bottom);

    readonly record struct Colour(float Red, float Green, float Blue, float Alpha);

    // The size of each matters: the API reads the whole structure through a pointer,
    // so an undersized one would be read past its end.
    [StructLayout(LayoutKind.Explicit, Size = 40)]
    struct ContentDesc
    {
        [FieldOffset(4)]
        public Rational InputRate;
        [FieldOffset(12)]
        public uint InputWidth;
        [FieldOffset(16)]
        public uint InputHeight;
        [FieldOffset(20)]
        public Rational OutputRate;
        [FieldOffset(28)]
        public uint OutputWidth;
        [FieldOffset(32)]
        public uint OutputHeight;
    }

    [StructLayout(LayoutKind.Explicit, Size = 72)]
    struct Stream
    {
        [FieldOffset(0)]
        public int Enable;
        [FieldOffset(32)]
        public nint Input;
    }

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    struct InputViewDesc
    {
        [FieldOffset(4)]
        public uint Dimension;
    }

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    struct OutputViewDesc
    {
        [FieldOffset(0)]
        public uint Dimension;
        [FieldOffset(8)]
        public uint First;
        [FieldOffset(12)]
        public uint Count;
    }
}
