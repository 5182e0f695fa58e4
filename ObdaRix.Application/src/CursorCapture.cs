namespace ObdaRix.Application;

using ObdaRix.Domain;

/// <summary>Bitmap and hotspot of the current cursor shape.</summary>
/// <param name="Png">The encoded sprite.</param>
/// <param name="Size">Size of the sprite.</param>
/// <param name="Hotspot">Where the click point sits in the sprite.</param>
public sealed record CursorSprite(ReadOnlyMemory<byte> Png, PixelSize Size, PixelSize Hotspot);

/// <summary>One cursor position sample.</summary>
/// <param name="Visible">Whether the cursor is visible.</param>
/// <param name="X">Horizontal pixel.</param>
/// <param name="Y">Vertical pixel.</param>
/// <param name="Sampled">When the sample was taken.</param>
public readonly record struct CursorSample(bool Visible, int X, int Y, MonotonicInstant Sampled);
