/*
 * Flattens a shared smoothness result into a versioned record of plain strings, numbers and nested
 * parts, ready to be sent as one contribution. Of reads the finished result, its setup and the
 * computer details from the shared record. It turns enums into tokens through EnumToken.Of and
 * copies numbers across as plain values. Panel and Millimetres drop panel sizes that are unusable
 * or out of range, and Kind reduces the display device to one of three words. The nested records
 * hold no logic and only shape the output.
 */
using System;
using ObdaRix.Domain;

namespace ObdaRix.Infrastructure.Account;

/// <summary>
/// Of always sets Schema to 1. Shortfall and several nested fields are null when the source has no
/// value for them.
/// </summary>
internal sealed record SmoothnessSharePayload(
    int Schema,
    Guid ResultId,
    Guid ContributorId,
    string Platform,
    string AppVersion,
    string AppBuild,
    SmoothnessSharePayload.ComputerPart Computer,
    SmoothnessSharePayload.DisplayPart Display,
    SmoothnessSharePayload.StreamPart Stream,
    int TargetFrameRate,
    SmoothnessSharePayload.MeasurementPart Measurement,
    string Verdict,
    string? Shortfall)
{
    /// <summary>
    /// Builds the contribution from a record.
    /// </summary>
    public static SmoothnessSharePayload Of(SharedSmoothnessResult shared)
    {
        // The finished result deconstructs into its id, the measured result and the setup used,
        // and each of the three feeds different parts below.
        var (id, result, setup) = shared.Finished;
        var stream = result.Stream;
        var measurement = result.Measurement;
        var display = setup.Display;

        // Platform is always windows here. AppBuild is formatted with the invariant culture, so
        // the build number reads the same under any locale. When latency is absent, both latency
        // fields are null. MeasuredOnDisplay is true only when at least one display window was
        // counted. A missing panel gives a null Panel.
        return new SmoothnessSharePayload(
            Schema: 1,
            ResultId: id,
            ContributorId: shared.ContributorId,
            Platform: "windows",
            AppVersion: shared.Computer.AppVersion,
            AppBuild: shared.Computer.AppBuild.ToString(System.Globalization.CultureInfo.InvariantCulture),
            Computer: new ComputerPart(shared.Computer.Model, shared.Computer.SystemVersion, setup.Encoder),
            Display: new DisplayPart(
                Kind: Kind(display.Device),
                ModelFamily: display.ModelFamily,
                Model: display.ModelIdentifier,
                SystemVersion: display.SystemVersion,
                AppVersion: display.AppVersion,
                Panel: display.Panel is null ? null : Panel(display.Panel)),
            Stream: new StreamPart(
                Link: EnumToken.Of(stream.Link),
                LinkMbps: shared.LinkMegabits,
                Quality: EnumToken.Of(stream.Level),
                Codec: EnumToken.Of(stream.Codec),
                TileLayer: setup.Layered,
                FullColour: stream.IsFullColour,
                Width: stream.Raster.Width,
                Height: stream.Raster.Height,
                FrameRateLimit: stream.FrameRateLimit?.FramesPerSecond),
            TargetFrameRate: result.TargetFrameRate.FramesPerSecond,
            Measurement: new MeasurementPart(
                FramesPerSecond: measurement.FramesPerSecond,
                FramesDropped: measurement.FramesDropped,
                LatencyMedianMs: measurement.Latency?.Median.TotalMilliseconds,
                LatencyP95Ms: measurement.Latency?.Percentile95.TotalMilliseconds,
                MeasuredOnDisplay: measurement.DisplayWindows > 0),
            Verdict: EnumToken.Of(result.Verdict),
            Shortfall: result.Shortfall is { } shortfall ? EnumToken.Of(shortfall) : null);
    }

    /// <summary>
    /// The panel, with sizes that are not usable left out.
    /// </summary>
    static PanelPart Panel(DisplayPanel panel)
    {
        // Only a size flagged usable is kept; otherwise both millimetre fields become null, while
        // the pixel size and refresh rate are always sent.
        PhysicalSize? size = panel.PhysicalSize is { IsUsable: true } measured ? measured : null;
        return new PanelPart(
            Width: panel.NativePixelSize.Width,
            Height: panel.NativePixelSize.Height,
            RefreshRate: panel.RefreshRate.Hertz,
            WidthMillimetres: Millimetres(size?.WidthInMillimetres),
            HeightMillimetres: Millimetres(size?.HeightInMillimetres));
    }

    /// <summary>
    /// The length as whole millimetres, or not at all when it is implausible.
    /// </summary>
    static int? Millimetres(double? length)
    {
        // A missing length stays missing rather than becoming zero.
        if (length is not { } value)
            return null;

        // Math.Round rounds halves to even by default, so 12.5 gives 12 and 13.5 gives 14.
        var rounded = Math.Round(value);
        // Values that round below 1 or above 100000 count as implausible. For example, 0.4 rounds
        // to 0 and yields null, while 527.6 gives 528.
        return rounded is >= 1 and <= 100_000 ? (int)rounded : null;
    }

    /// <summary>
    /// Any device value other than IPad or IPhone is reported as mac.
    /// </summary>
    static string Kind(DisplayDevice device) => device switch
    {
        DisplayDevice.IPad => "ipad",
        DisplayDevice.IPhone => "iphone",
        _ => "mac",
    };

    /// <summary>
    /// The machine's make and Windows release.
    /// </summary>
    internal sealed record ComputerPart(
        string Model,
        string SystemVersion,
        string? Graphics);

    /// <summary>
    /// The receiver's description.
    /// </summary>
    internal sealed record DisplayPart(
        string Kind,
        string? ModelFamily,
        string? Model,
        string? SystemVersion,
        string? AppVersion,
        PanelPart? Panel);

    /// <summary>
    /// The panel the receiver draws on.
    /// </summary>
    internal sealed record PanelPart(
        int Width,
        int Height,
        int RefreshRate,
        int? WidthMillimetres,
        int? HeightMillimetres);

    /// <summary>
    /// The stream measured.
    /// </summary>
    internal sealed record StreamPart(
        string Link,
        int? LinkMbps,
        string Quality,
        string Codec,
        bool TileLayer,
        bool FullColour,
        int Width,
        int Height,
        int? FrameRateLimit);

    /// <summary>
    /// The measurement.
    /// </summary>
    internal sealed record MeasurementPart(
        double FramesPerSecond,
        int FramesDropped,
        double? LatencyMedianMs,
        double? LatencyP95Ms,
        bool MeasuredOnDisplay);
}
