using System;

namespace ObdaRix.Domain;

/// <summary>
/// The display's overall playback loudness and whether it is muted. At level 0 or muted the
/// display is silent.
/// </summary>
/// <remarks>
/// Stored in millionths so equality has no floating point surprises; <see cref="Scalar"/> is the
/// 0.0–1.0 view.
/// </remarks>
public readonly record struct SoundVolume
{
    /// <summary>The 0.0–1.0 scale: one million.</summary>
    public const int Unit = 1_000_000;

    /// <summary>
    /// Levels within this many millionths are the same value — absorbs rounding noise between
    /// scales.
    /// </summary>
    public const int Tolerance = 31_250;

    /// <summary>
    /// Out-of-range levels are clamped rather than rejected, so a level is always 0 to Unit.
    /// </summary>
    public SoundVolume(long levelMillionths, bool isMuted)
    {
        // Clamping to Unit before the cast keeps any long within int range.
        LevelMillionths = (int)Math.Clamp(levelMillionths, 0, Unit);
        IsMuted = isMuted;
    }

    /// <summary>
    /// Always 0 to Unit; 500_000 is a Scalar of 0.5.
    /// </summary>
    public int LevelMillionths { get; }

    /// <summary>
    /// Kept apart from the level, so a muted volume still remembers its level.
    /// </summary>
    public bool IsMuted { get; }

    /// <summary>Round-and-clamp a 0.0–1.0 scalar (NaN reads as 0).</summary>
    public static SoundVolume FromScalar(double scalar, bool isMuted) =>
        new(
            (long)Math.Round((double.IsNaN(scalar) ? 0 : Math.Clamp(scalar, 0, 1)) * Unit),
            isMuted);

    /// <summary>0.0 … 1.0.</summary>
    public double Scalar => LevelMillionths / (double)Unit;

    /// <summary>
    /// Whether the display is silent — muted or level 0.
    /// </summary>
    public bool IsSilent => IsMuted || LevelMillionths is 0;

    /// <summary>Whether another level is the same value within <see cref="Tolerance"/> and mute state.</summary>
    public bool Matches(SoundVolume other) =>
        IsMuted == other.IsMuted
        && Math.Abs(LevelMillionths - other.LevelMillionths) < Tolerance;
}
