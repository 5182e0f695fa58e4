namespace ObdaRix.Domain;

/// <summary>
/// How a "high quality" request is answered against what a link actually carried: Raw only where the test proved it, otherwise the
/// compressed ladder.
/// </summary>
public static class QualityPolicy
{
    /// <summary>Whether a link that demonstrably carried raw video is offered it at all. For investigations; always <c>false</c>.</summary>
    private const bool RawOnAnyLink = false;

    /// <summary>Whether the link test has confirmed that a display of this panel's size is carried at full quality.</summary>
    public static bool IsConfirmed(this RawQualification raw) => raw is RawQualification.Confirmed or RawQualification.ConfirmedBelowRawRate;

    /// <summary>The largest raster the raw verdict is measured against: 4480x2520.</summary>
    /// <remarks>The raw verdict is area-based (see CarriesRaw(LinkMeasurement, DisplayPanel)), so a smaller raster carries too.</remarks>
    public static readonly PixelSize RawMeasuredRaster = new(4480, 2520);

    /// <summary>The measured raster's refresh requirement.</summary>
    public static readonly FrameRate RawFrameRate = new(RefreshRate.SixtyHertz.Hertz);

    /// <summary>The aggregate bit rate the measured raster asks of a link.</summary>
    public static BitRate RawBitRate(DisplayPanel panel)
        => PixelLayouts.RawBitRate(PixelLayout.Nv12VideoRange, RawStreamBound(panel), RawFrameRate);

    /// <summary>
    /// The stream the shared raw decision is made of for a panel, bounded by the measured raster's pixel count.
    /// </summary>
    public static PixelSize RawStreamBound(DisplayPanel panel, PixelSize? limit = null)
        => panel.StreamBound(limit, static backing => backing.PixelCount <= RawMeasuredRaster.PixelCount);

    /// <summary>What a link carried: the rate it sustained when one was measured, capped by its burst rate.</summary>
    /// <remarks>
    /// A sustained measurement is taken at its word and never raised toward the burst: what a link carries on average over the
    /// run decides quality.
    /// </remarks>
    public static BitRate UsableRate(LinkMeasurement measurement) =>
        measurement.SustainedRate is { } sustained ? BitRate.Min(sustained, measurement.BurstRate) : measurement.BurstRate;

    /// <summary>
    /// Whether a link carried a panel at full quality: the panel is usable and the link's usable rate covers the panel's raw rate.
    /// </summary>
    public static bool CarriesRaw(LinkMeasurement measurement, DisplayPanel panel)
        => panel.IsUsable && UsableRate(measurement) >= RawBitRate(panel);

    /// <summary>
    /// The shared decision for a panel: Raw only where the link carried it, otherwise the compressed level its usable rate reaches.
    /// </summary>
    public static QualityLevel RecommendedLevel(LinkMeasurement measurement, DisplayPanel panel)
        => CarriesRaw(measurement, panel) ? QualityLevel.Highest : CompressedLevelFor(measurement);

    /// <summary>
    /// The quality a proven link ranks at, decided on pixel counts and rates alone. With a panel this is RecommendedLevel; without
    /// one it assumes raw wherever the measured raster's raw rate fits.
    /// </summary>
    public static QualityLevel RankingLevel(LinkMeasurement measurement, DisplayPanel? panel)
        => panel is not null ? RecommendedLevel(measurement, panel) : UsableRate(measurement) is var rate && rate >= PixelLayouts.RawBitRate(PixelLayout.Nv12VideoRange, RawMeasuredRaster, RawFrameRate) ? QualityLevel.Highest : CompressedLevelFor(measurement);

    /// <summary>A measurement of a panel, graded: the quality the link test recommends and the verdict it earns.</summary>
    public static SpeedTestResult SpeedTestResultFor(LinkMeasurement measurement, DisplayPanel panel)
        => new(measurement, RecommendedLevel(measurement, panel));

    /// <summary>The ceiling that names a link before any test has judged it, by what the link is.</summary>
    public static QualityLevel ProvisionalLevel(LinkKind link) => link switch
    {
        LinkKind.Thunderbolt => QualityLevel.Highest,
        LinkKind.Wifi or LinkKind.Ethernet => QualityLevel.High,
        LinkKind.DeviceCable or LinkKind.UsbNetwork => QualityLevel.Medium,
        _ => QualityLevel.Low
    };

    /// <summary>Whether this kind of link confirms raw below the raw rate: only Thunderbolt does.</summary>
    public static bool ConfirmsRawBelowRawRate(LinkKind link) => link is LinkKind.Thunderbolt;

    /// <summary>
    /// Which standing a measurement of a link's speed puts a display's upgrade in. Carried at speed is Confirmed where the
    /// connection confirmed it, Unconfirmed otherwise. Carried below the raw rate is MeasuredBelowRawRate on every link but
    /// Thunderbolt, where it is ConfirmedBelowRawRate when the connection confirmed it and Unconfirmed otherwise.
    /// </summary>
    public static RawQualification RawQualificationFor(LinkMeasurement? measurement, DisplayPanel? panel, bool confirmedOnConnection) =>
        measurement is null ? RawQualification.Unconfirmed :
        CarriesRaw(measurement, panel!) ? confirmedOnConnection ? RawQualification.Confirmed : RawQualification.Unconfirmed :
        measurement.Link != LinkKind.Thunderbolt ? RawQualification.MeasuredBelowRawRate : confirmedOnConnection ? RawQualification.ConfirmedBelowRawRate : RawQualification.Unconfirmed;

    /// <summary>The last entry of the compressed ladder whose minimum link rate the usable rate reaches — below the first entry's floor, the Low entry.</summary>
    private static QualityLevel CompressedLevelFor(LinkMeasurement measurement)
    {
        // The usable rate is the sustained rate capped by the burst rate, so a sustained reading
        // above the burst never lifts the level.
        var rate = UsableRate(measurement);

        // LastOrDefault picks the highest entry reached only if the table is ordered by ascending
        // minimum rate. A rate below every floor finds no entry and falls back to Low rather than
        // null.
        return CompressedLevelTable.All
            .LastOrDefault(entry => rate >= entry.MinimumLinkRate)?.Level ?? CompressedLevelTable.Low.Level;
    }
}
