using System.Diagnostics.CodeAnalysis;

namespace ObdaRix.Domain;

/// <summary>
/// A display, as the capture side sees it: everything about a panel known before drawing a
/// picture, derived once and consumed by the session — never an enumeration handle, never a
/// platform display model.
/// <list type="bullet">
/// <item><description><see cref="NativePixelSize"/> is the inclusive bound for any
/// <b>selected</b> stream raster.</description></item>
/// <item><description><see cref="SurfacePixelSize"/> is the adapted-output form, which must fit
/// inside the native size.</description></item>
/// </list>
/// </summary>
public sealed record DisplayPanel
{
    /// <summary>
    /// The smallest usable side: no display with a smaller side is usable.
    /// </summary>
    public const int SmallestUsableSide = 2;

    /// <summary>The panel's native pixel dimensions.</summary>
    public required PixelSize NativePixelSize { get; init; }

    /// <summary>The adapted-output pixel size of the display surface.</summary>
    public required PixelSize SurfacePixelSize { get; init; }

    /// <summary>
    /// The surface's logical size — the edge ruler's denominator.
    /// </summary>
    public required PointSize SurfaceSize { get; init; }

    /// <summary>
    /// The whole <b>logical desktop</b> this panel is a part of. <c>null</c> means the panel
    /// is the whole desktop, and <see cref="EffectiveDesktopSize"/> is <see cref="SurfaceSize"/>.
    /// </summary>
    public PointSize? DesktopSize { get; init; }

    /// <summary>
    /// The notch's height in <b>pixel rows</b>. Zero where there is no notch.
    /// </summary>
    public int NotchPixelHeight { get; init; }

    /// <summary>
    /// The ratio from native pixels to points.
    /// </summary>
    public required BackingScale Scale { get; init; }

    /// <summary>
    /// Whether native mode is active here.
    /// </summary>
    public required bool IsNativeModeActive { get; init; }

    /// <summary>
    /// The refresh rate of the mode this display was built from.
    /// </summary>
    public required RefreshRate RefreshRate { get; init; }

    /// <summary>
    /// The panel's physical size. <c>null</c> is an absent measurement.
    /// </summary>
    public PhysicalSize? PhysicalSize { get; init; }

    /// <summary>
    /// The capture substrate's separate backing measure, if known.
    /// </summary>
    public PixelSize? SurfaceBackingPixelSize { get; init; }

    /// <summary>
    /// The panel's effective desktop area: the whole logical desktop when this panel
    /// is part of one, the panel itself otherwise.
    /// </summary>
    public PointSize EffectiveDesktopSize => DesktopSize ?? SurfaceSize;

    /// <summary>
    /// Whether this display is capable of supporting a session at all: every measure at
    /// least the smallest usable side, a non-negative notch, a surface that fits the native
    /// size, a valid scale and refresh rate, and no unusable physical size.
    /// </summary>
    public bool IsUsable =>
        SurfacePixelSize.Width >= SmallestUsableSide
        && SurfacePixelSize.Height >= SmallestUsableSide
        && SurfaceSize.Width >= SmallestUsableSide
        && SurfaceSize.Height >= SmallestUsableSide
        && EffectiveDesktopSize.Width >= SmallestUsableSide
        && EffectiveDesktopSize.Height >= SmallestUsableSide
        && NotchPixelHeight >= 0
        // NativePixelSize is an inclusive selection bound and surface is the adapted
        // output form; a larger surface would force a second enlargement, while
        // equality is the ordinary no-resize native case.
        && SurfacePixelSize.FitsIn(NativePixelSize)
        && Scale.IsValid
        && RefreshRate.IsValid
        && PhysicalSize is not { IsUsable: false };

    /// <summary>
    /// The substrate's scaled pixel quantity, reported only while native mode is not active
    /// and both sides meet the smallest usable side. Otherwise <c>null</c>.
    /// </summary>
    public PixelSize? ScaledBackingPixelSize
    {
        // The backing measure is consulted only outside native mode; in native mode the caller
        // falls back to the surface pixel size, so a stale backing value cannot leak into
        // selection.
        get
        {
            // Pattern and capture in one test: a missing backing, or one with a side below the
            // smallest usable side, both read as no scaled backing at all.
            if (IsNativeModeActive
                || SurfaceBackingPixelSize is not { Width: >= SmallestUsableSide, Height: >= SmallestUsableSide } backing)
            {
                // Null here sends StreamBound to the surface path rather than offering a
                // degenerate raster.
                return null;
            }

            // Returned as measured; unlike the surface, nothing here checks that it fits the
            // native size.
            return backing;
        }
    }

    /// <summary>
    /// The largest stream raster this panel can serve when ordered to no more than
    /// <paramref name="limit"/> (inclusive on both axes): the scaled backing buffer when it
    /// fits the limit (or there is none) <b>and</b> <paramref name="admitsBacking"/> accepts it;
    /// otherwise the surface pixel size, clamped to the limit on each side when one is given.
    /// </summary>
    public PixelSize StreamBound(PixelSize? limit, Func<PixelSize, bool> admitsBacking)
    {
        // All three must hold: a backing exists, it fits any limit on both axes inclusively, and
        // the caller's predicate admits it. The predicate runs last, so it never sees a backing
        // the limit already refused.
        if (ScaledBackingPixelSize is { } backing
            && (limit is not { } fence || backing.FitsIn(fence))
            && admitsBacking(backing))
        {
            // For example, a 2880×1800 backing under a 3000×2000 limit is served whole when
            // admitted.
            return backing;
        }

        // Surface enlargement is out of scope: an oversized limit clamps to what the
        // display can serve.
        return limit is not { } bound
            ? SurfacePixelSize
            : new PixelSize(
                Math.Min(SurfacePixelSize.Width, bound.Width),
                Math.Min(SurfacePixelSize.Height, bound.Height));
    }
}
