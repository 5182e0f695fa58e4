/*
 * Reads the display paths and modes to report where a monitor stands and whether it is mirrored,
 * and joins or resizes it through the injected query and apply delegates. Join and Resize both go
 * through Supply, which queries, lets a change function edit the paths, and applies them. Supply
 * tries the remembered way before its Other and logs each try. Join falls back on Extend when
 * every way is refused.
 */
using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Infrastructure.Input.Native;
using ObdaRix.Infrastructure.Interop;

namespace ObdaRix.Infrastructure.Input;

/// <summary>
/// Reads where the monitors currently stand, and asks the operating system to
/// join a monitor to the desktop or to resize it. Each change is asked more
/// ways than one; the way that last succeeded is asked first.
/// </summary>
public sealed partial class DesktopLayout : IDesktopLayout, IMonitorBounds
{
    private const int Success = 0;
    private const uint QdcAllPaths = 0x1;
    private const uint QdcOnlyActivePaths = 0x2;
    private const uint QdcVirtualAware = 0x50;
    private const uint SdcApplySupplied = 0x6A0;
    private const uint SdcVirtualAware = 0x28000;
    private const uint SdcApplyExtend = 0x84;
    private const uint PathSupportVirtualMode = 0x8;
    /// <summary>
    /// Under virtual-mode support a source ModeInfoIndex is split: the high 16 bits hold the source
    /// mode index, with 0xFFFF meaning none, and the low 16 bits hold a clone group.
    /// </summary>
    private const int SourceModeShift = 16;
    private readonly QueryConfig query;
    private readonly ApplyConfig apply;
    private readonly object configGate = new();
    /// <summary>
    /// The way of the last successful apply, which is tried first next time. It is read and written
    /// only under configGate, so two changes never interleave their query and apply.
    /// </summary>
    private DesktopChangeWay supplied;

    public DesktopLayout()
        : this(DisplayConfigQuery.Read, Apply)
    {
    }

    internal DesktopLayout(QueryConfig query, ApplyConfig apply)
    {
        this.query = query;
        this.apply = apply;
    }

    public MonitorBounds? Bounds(MonitorOutput output)
    {
        // Find gives scale 1.0; the with-expression puts in the DPI scale of the monitor at the
        // bounds' centre.
        var (paths, modes, _) = query(QdcOnlyActivePaths, out _);
        return Find(paths, modes, output) is { } standing
            ? standing with { Scale = ScaleOf(standing) }
            : null;
    }

    /// <summary>
    /// Whether another output shows the same source rectangle as this one.
    /// </summary>
    public bool IsMirrored(MonitorOutput output)
    {
        var (paths, modes, _) = query(QdcOnlyActivePaths, out _);
        return Mirrored(paths, modes, output);
    }

    /// <summary>
    /// Adds the output's path to the active ones; when every way is refused,
    /// the desktop is extended and, if the output is still missing, the path
    /// is asked for once more.
    /// </summary>
    public bool Join(MonitorOutput output, out IReadOnlyList<DesktopAttempt> attempts)
    {
        var tried = new List<DesktopAttempt>();
        attempts = tried;

        lock (configGate)
        {
            var ways = new[] { supplied, Other(supplied) };
            if (Supply(
                tried,
                ways,
                QdcAllPaths,
                (all, _) => Joined(all, output),
                paths => OnDesktop(output)) is { } done)
            {
                // False means every way was refused, so Extend gets one more chance.
                return done
                    || Extend(output, tried, (all, _) => Joined(all, output), paths => OnDesktop(output));
            }

            // Null from Supply means nothing needed changing and OnDesktop already reports the
            // output, which counts as joined.
            return true;
        }
    }

    /// <summary>
    /// Resizes the source mode the monitor stands on.
    /// </summary>
    public bool Resize(MonitorOutput output, PixelSize size, out IReadOnlyList<DesktopAttempt> attempts)
    {
        var tried = new List<DesktopAttempt>();
        attempts = tried;

        lock (configGate)
        {
            var ways = new[] { supplied, Other(supplied) };
            // Resized edits the queried arrays in place and hands back the same paths array. When
            // no path leads the output, settled is true here, so Supply returns null and the ??
            // turns that into false.
            return Supply(
                tried,
                ways,
                QdcOnlyActivePaths,
                (paths, modes) => Resized(paths, modes, output, size) ? paths : null,
                _ => true) ?? false;
        }
    }

    /// <summary>
    /// Asks each way in turn for the changed path set. True once one applied,
    /// false when all were refused, null when nothing was to change and the
    /// set is already settled.
    /// </summary>
    private bool? Supply(
        List<DesktopAttempt> tried,
        DesktopChangeWay[] ways,
        uint queryFlags,
        Func<DisplayPath[], DisplayMode[], DisplayPath[]?> change,
        Func<DisplayPath[], bool> settled)
    {
        foreach (var way in ways)
        {
            // SaveToDatabase is the only way that adds the virtual-aware flags, to both the query
            // and the apply.
            var virtualAware = way == DesktopChangeWay.SaveToDatabase;
            var (paths, modes, _) = query(queryFlags | (virtualAware ? QdcVirtualAware : 0u), out var error);
            if (error != Success)
            {
                // A failed query is recorded with its error and the third flag set, and the next
                // way is tried.
                tried.Add(new DesktopAttempt(way, error, true, false));
                continue;
            }

            var changed = change(paths, modes);
            if (changed is null)
            {
                if (settled(paths))
                {
                    return null;
                }

                // When there is no change but the state is not settled either, the attempt is
                // logged as Success with the fourth flag set.
                tried.Add(new DesktopAttempt(way, Success, false, true));
                continue;
            }

            error = apply(changed, modes, SdcApplySupplied | (virtualAware ? SdcVirtualAware : 0u));
            tried.Add(new DesktopAttempt(way, error, false, false));
            if (error == Success)
            {
                supplied = way;
                return true;
            }
        }

        return false;
    }

    private bool Extend(
        MonitorOutput output,
        List<DesktopAttempt> tried,
        Func<DisplayPath[], DisplayMode[], DisplayPath[]?> joining,
        Func<DisplayPath[], bool> shown)
    {
        // Null arrays give zero counts and null pointers in Apply, so only the extend flag is
        // passed.
        var error = apply(null, null, SdcApplyExtend);
        tried.Add(new DesktopAttempt(DesktopChangeWay.Extend, error, false, false));
        if (error != Success)
        {
            return false;
        }

        // When extending still leaves the output missing, the join is asked once more, in the
        // remembered way only; a null from that retry gives false.
        return OnDesktop(output)
            || (Supply(tried, [supplied], QdcAllPaths, joining, shown) ?? false);
    }

    private static DesktopChangeWay Other(DesktopChangeWay way) =>
        way == DesktopChangeWay.AllowChanges
            ? DesktopChangeWay.SaveToDatabase
            : DesktopChangeWay.AllowChanges;

    internal static unsafe int Apply(DisplayPath[]? paths, DisplayMode[]? modes, uint flags)
    {
        fixed (DisplayPath* pathList = paths)
        fixed (DisplayMode* modeList = modes)
        {
            return DisplayConfig.SetDisplayConfig(
                (uint)(paths?.Length ?? 0),
                pathList,
                (uint)(modes?.Length ?? 0),
                modeList,
                flags);
        }
    }

    /// <summary>
    /// Sets the size of the source mode the output stands on and lets the
    /// driver choose the target mode.
    /// </summary>
    internal static bool Resized(
        Span<DisplayPath> paths,
        Span<DisplayMode> modes,
        MonitorOutput output,
        PixelSize size)
    {
        foreach (ref var path in paths)
        {
            // Only a source mode index below the mode count is used. The first leading path that
            // passes is changed; the rest are left as they are.
            if (Leads(path, output) && (ulong)SourceMode(path) < (uint)modes.Length)
            {
                ref var mode = ref modes[(int)SourceMode(path)];
                mode.Width = (uint)size.Width;
                mode.Height = (uint)size.Height;
                path.Target.ModeInfoIndex = DisplayConfig.Invalid;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// What to join with: every active path, and the output's path on a source
    /// no active path uses. Null when the output is already shown, or no such
    /// path is there.
    /// </summary>
    internal static DisplayPath[]? Joined(ReadOnlySpan<DisplayPath> all, MonitorOutput output)
    {
        // Only active paths go into the result, so every inactive path except the joined one is
        // left out of the supplied set.
        var active = new List<DisplayPath>();
        foreach (var path in all)
        {
            if ((path.Flags & DisplayConfig.PathActive) != 0)
            {
                active.Add(path);
            }
        }

        if (active.Exists(shown => Leads(shown, output)))
        {
            return null;
        }

        foreach (var path in all)
        {
            // A path whose adapter and source id an active path already uses is passed over, so
            // the joined output gets a source of its own.
            if (Leads(path, output) && !active.Exists(shown =>
                    shown.Source.AdapterId.Value == path.Source.AdapterId.Value &&
                    shown.Source.Id == path.Source.Id))
            {
                var joined = path;
                joined.Flags |= DisplayConfig.PathActive;
                // Without virtual-mode support the source mode is Invalid. With it, the high half
                // is 0xFFFF, meaning no source mode, and the low half is a clone group that no
                // active path uses.
                joined.Source.ModeInfoIndex = (joined.Flags & PathSupportVirtualMode) == 0
                    ? DisplayConfig.Invalid
                    : (0xFFFFu << SourceModeShift) | FreeCloneGroup(active);
                joined.Target.ModeInfoIndex = DisplayConfig.Invalid;
                return [.. active, joined];
            }
        }

        return null;
    }

    private static uint FreeCloneGroup(List<DisplayPath> active)
    {
        // Counts up from 0 to the first clone group missing from the low 16 bits of every
        // virtual-mode active path; with groups 0 and 1 taken, the result is 2.
        var group = 0u;
        while (active.Exists(path => (path.Flags & PathSupportVirtualMode) != 0 &&
            (path.Source.ModeInfoIndex & 0xFFFFu) == group))
        {
            group++;
        }

        return group;
    }

    /// <summary>
    /// Under virtual-mode support, 0x00030001 gives source mode 3 and 0xFFFF0000 gives Invalid;
    /// without that support the index is taken whole.
    /// </summary>
    private static uint SourceMode(DisplayPath path) =>
        (path.Flags & PathSupportVirtualMode) == 0
            ? path.Source.ModeInfoIndex
            : (path.Source.ModeInfoIndex >> SourceModeShift) is { } mode and not 0xFFFFu
                ? mode
                : DisplayConfig.Invalid;

    /// <summary>
    /// A path leads an output when its target's adapter LUID and target id both match the output's.
    /// </summary>
    private static bool Leads(DisplayPath path, MonitorOutput output) =>
        path.Target.AdapterId.Value == output.Adapter.Luid &&
        path.Target.Id == output.TargetId;

    /// <summary>
    /// Example: bounds at 1920,0 of 2560x1440 are sampled at 3200,720, and a DPI of 144 there gives
    /// a scale of 1.5.
    /// </summary>
    private static double ScaleOf(MonitorBounds rect) =>
        MonitorList.Dpi(MonitorList.MonitorFromPoint(
            new WindowApi.Point(
                rect.Left + (rect.Width / 2),
                rect.Top + (rect.Height / 2)),
            0u)) / 96.0;

    internal static bool Mirrored(
        ReadOnlySpan<DisplayPath> paths,
        ReadOnlySpan<DisplayMode> modes,
        MonitorOutput output)
    {
        if (Find(paths, modes, output) is not { } own)
        {
            return false;
        }

        foreach (var path in paths)
        {
            var other = new MonitorOutput(new GpuAdapter(path.Target.AdapterId.Value), path.Target.Id);
            // The output's own paths are skipped. Another output counts as mirroring it when Find
            // gives the same bounds record, with scale 1.0 on both sides.
            if (other != output && Find(paths, modes, other) == own)
            {
                return true;
            }
        }

        return false;
    }

    internal static MonitorBounds? Find(
        ReadOnlySpan<DisplayPath> paths,
        ReadOnlySpan<DisplayMode> modes,
        MonitorOutput output)
    {
        foreach (var path in paths)
        {
            if (Leads(path, output) &&
                (ulong)SourceMode(path) < (uint)modes.Length)
            {
                var mode = modes[(int)SourceMode(path)];
                // Only a mode entry typed as a source mode carries the desktop position and size
                // read here.
                if (mode.InfoType == DisplayConfig.ModeInfoTypeSource)
                {
                    return new MonitorBounds(
                        mode.PositionX,
                        mode.PositionY,
                        (int)mode.Width,
                        (int)mode.Height,
                        1.0);
                }
            }
        }

        return null;
    }

    /// <summary>
    /// The public constructor binds this to DisplayConfigQuery.Read; the query's error comes back
    /// through error.
    /// </summary>
    internal delegate (DisplayPath[] Paths, DisplayMode[] Modes, uint Topology) QueryConfig(
        uint flags,
        out int error);

    internal delegate int ApplyConfig(DisplayPath[]? paths, DisplayMode[]? modes, uint flags);
}
