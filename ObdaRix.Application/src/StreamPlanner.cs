using ObdaRix.Domain;

namespace ObdaRix.Application;

internal static class StreamPlanner
{
    // At most four computers share the stage.
    private const int MostComputersOnStage = 4;

    /// <summary>The stream planned for one rung, or <see langword="null"/> when the rung
    /// leaves nothing with which to show the desktop.</summary>
    public static StreamProfile Plan(QualityLevel level, StreamPlanInputs inputs)
    {
        return QualityLevels.IsLossless(level) ? Raw(inputs) : Compressed(level, inputs);
    }

    /// <summary>Every stream size <paramref name="inputs"/> can choose: at every rung, with and
    /// without HEVC, with the encoders named and at the display's own offer, for the display
    /// itself and for each stage shared by one to four computers. Each size is listed once.</summary>
    public static IReadOnlyList<PixelSize> Sizes(StreamPlanInputs inputs)
    {
        // An iPhone gets no stages at all, so only the display itself and its own rungs are
        // listed; other devices get stages for one to four computers.
        var stages = Enumerable.Range(1, inputs.Display.DeviceKind == "iPhone" ? 0 : MostComputersOnStage)
            .Select(count => inputs with
            {
                Display = inputs.Display with { Panel = OnStage(inputs.Display.Panel, touch: inputs.Display.DeviceKind != null, count) },
            }).ToList();
        // The one-computer stage keeps the whole desktop, so it is listed with the unstaged
        // display ahead of the split stages.
        var stacked = stages.Take(1).ToList();
        var sideBySide = stages.Skip(1).ToList();

        // Surfaces come before rung sizes, and the one-computer and unstaged displays come before
        // the split stages; Distinct keeps the first place a size appears, so this order sets the
        // list's order.
        return stacked.Append(inputs).Select(SurfaceOf)
            .Concat(TileSizes(inputs))
            .Concat(sideBySide.Select(SurfaceOf))
            .Concat(Enumerable.Concat(stacked, sideBySide).SelectMany(TileSizes))
            .Distinct()
            .ToList();
    }

    private static PixelSize SurfaceOf(StreamPlanInputs inputs) => inputs.Display.Panel.SurfacePixelSize;

    private static IEnumerable<PixelSize> TileSizes(StreamPlanInputs inputs)
    {
        // With an adapter named, the encoders are taken as given; without one, the sizes the
        // display's own offer would allow are listed as well.
        if (inputs.Encoders.Adapter.HasValue)
        {
            return LevelSizes(inputs);
        }
        var offered = AtOffer(inputs.Display);
        return LevelSizes(inputs).Concat(LevelSizes(inputs with { Encoders = offered }));
    }

    /// <summary>The display as one computer's tile on a stage holding <paramref name="computers"/>
    /// of them: the desktop is divided across its width, or with touch across the height of a
    /// portrait desktop. The pixel sizes scale by the tile's share of the surface's points; a
    /// lone tile keeps at least the surface's pixels, several are held to the native raster.</summary>
    private static DisplayPanel OnStage(DisplayPanel panel, bool touch, int computers)
    {
        // Each side is the larger of the effective desktop and the surface, so the tile never
        // shrinks below the surface's points along the side that is not split.
        var desktop = new PointSize(
            Math.Max(panel.EffectiveDesktopSize.Width, panel.SurfaceSize.Width),
            Math.Max(panel.EffectiveDesktopSize.Height, panel.SurfaceSize.Height));
        // The split follows the height only for a touch device showing a portrait desktop. For
        // example, a 1024x1366 point desktop on two computers becomes a 1024x683 point tile.
        var tile = touch && desktop.Height > desktop.Width
            ? desktop with { Height = desktop.Height / computers }
            : desktop with { Width = desktop.Width / computers };
        PixelSize Tile(PixelSize pixels) => Even(new PixelSize(
            Stretched(pixels.Width, tile.Width, panel.SurfaceSize.Width),
            Stretched(pixels.Height, tile.Height, panel.SurfaceSize.Height)));
        var raster = Tile(panel.SurfacePixelSize);
        // The tile's raster, held to the panel's native raster.
        var encoderRaster = Even(new PixelSize(
            Math.Min(raster.Width, panel.NativePixelSize.Width), Math.Min(raster.Height, panel.NativePixelSize.Height)));
        // With-expressions copy the record, so setting the pixel sizes below leaves the panel
        // passed in unchanged.
        var stagePanel = panel with { SurfaceSize = tile };
        // A lone tile keeps at least the full surface raster, even where the native clamp would
        // cut it. Shared tiles take the clamped raster.
        stagePanel = stagePanel with { SurfacePixelSize = computers == 1
            ? new PixelSize(Math.Max(encoderRaster.Width, panel.SurfacePixelSize.Width), Math.Max(encoderRaster.Height, panel.SurfacePixelSize.Height))
            : encoderRaster };
        if (panel.SurfaceBackingPixelSize is { } backing)
        {
            // The backing raster is scaled like the surface but is not held to the native raster.
            stagePanel = stagePanel with { SurfaceBackingPixelSize = Tile(backing) };
        }
        return stagePanel;
    }

    /// <summary>A length of <paramref name="pixels"/> scaled by the share <paramref name="tilePoints"/>
    /// takes of <paramref name="surfacePoints"/>, rounded to the nearest pixel.</summary>
    private static int Stretched(int pixels, int tilePoints, int surfacePoints) => (int)Math.Round(
        (double)pixels * tilePoints / surfacePoints);

    private static IEnumerable<PixelSize> LevelSizes(StreamPlanInputs inputs)
    {
        // Every rung's capture size, both as planned and with HEVC marked as failed.
        var withoutHevc = inputs with
        {
            FailedCodecs = new HashSet<CodecKind>(inputs.FailedCodecs) { CodecKind.Hevc },
        };

        // Rungs that plan nothing give a null capture size, and OfType drops those.
        return QualityLevels.All.SelectMany<QualityLevel, PixelSize?>(
            level => new[] { Plan(level, inputs)?.CaptureSize, Plan(level, withoutHevc)?.CaptureSize })
            .OfType<PixelSize>();
    }

    /// <summary>The encoders counted as though they could take everything the device offers:
    /// the display's maxima alone, with no adapter.</summary>
    private static EncoderCapabilities AtOffer(DisplayFacts display) => new(
        display.Format(CodecKind.Hevc, PixelLayout.Bgra)?.Maximum,
        display.Format(CodecKind.H264, PixelLayout.Bgra)?.Maximum,
        null);

    private static StreamProfile? Raw(StreamPlanInputs inputs)
    {
        if (inputs.FailedCodecs.Contains(CodecKind.Raw))
        {
            return null;
        }
        // Raw frames go as 8-bit BGRA, with full colour or without: there is no 10-bit layout to
        // try first.
        var format = (inputs.FullColour
                ? inputs.Display.Format(CodecKind.Raw, PixelLayout.Bgra)
                : null)
            ?? inputs.Display.Format(CodecKind.Raw, PixelLayout.Bgra);
        if (format is null)
        {
            return null;
        }

        // A raw stream is sent at the capture size unscaled, so the capture and video sizes are
        // the same.
        var size = OnMonitor(QualityPolicy.RawStreamBound(inputs.Display.Panel, format.Maximum), inputs);
        if (size is not { } video)
        {
            return null;
        }
        return new StreamProfile(
            CodecKind.Raw, format.Layout, video, video,
            FrameRateCap: null, BitRate: null,
            Layer: null, TileByteRate: 0, LowLatency: true, Rung: 0, Refinement: null);
    }

    /// <summary>The compressed stream for a rung: the first codec in order of preference that
    /// has not failed and yields a candidate, with its frame rate, bit rate, tile layer plan
    /// and still refinement.</summary>
    private static StreamProfile? Compressed(QualityLevel level, StreamPlanInputs inputs)
    {
        var entry = CompressedLevelTable.Entry(level);
        if (entry is null)
        {
            return null;
        }
        var raster = Raster(entry, inputs.Display.Panel);
        var preferred = EncoderPreferences.PreferredCodec(inputs.Preference);
        // Only these two lossy codecs are ever tried; any other preference is ordered as HEVC
        // first.
        var preference = preferred == CodecKind.H264
            ? new[] { CodecKind.H264, CodecKind.Hevc }
            : new[] { CodecKind.Hevc, CodecKind.H264 };
        // A codec whose format or capture session fails is marked, and the next candidate is
        // chosen rather than failing the rung permanently.
        var chosen = preference
            .Where(codec => !inputs.FailedCodecs.Contains(codec))
            .Select(codec => Candidate(codec, raster, preferred, inputs))
            .FirstOrDefault(candidate => candidate is not null);
        if (chosen is null)
        {
            return null;
        }
        var video = chosen.Video;
        var frameRate = CompressedFrameRate(entry, inputs.Display.Panel, inputs.Display.Format(chosen.Codec, PixelLayout.Bgra), inputs.Cap);
        // A layer capture the monitor cannot hold falls back to the candidate's own size.
        var capture = LayerCapture(inputs) ?? chosen.Size;
        // A probe exists only when capture and video sizes differ, meaning the encoder must scale.
        var untimed = capture != video
            ? new ScaledEncodeProbe(chosen.Codec, video, capture, entry.AverageBitRate, frameRate)
            : null;
        var scaleCost = untimed is not null ? inputs.ScaleCosts?.GetValueOrDefault(untimed) : null;
        var bitRate = CompressedStreamLimits.Limiting(inputs.BitRateLimit, entry.AverageBitRate);
        // Refinement is postponed only when the video is the full even surface and the rung's
        // pixel limit, if any, is not passed.
        var postponeStillRefinement = video == Even(inputs.Display.Panel.SurfacePixelSize) &&
            (entry.FullRasterPixelLimit is not { } postponeLimit || video.PixelCount <= postponeLimit);
        var still = StillRefinement.Of(level, chosen.Codec, postponeStillRefinement, bitRate, inputs.BitRateLimit);
        var plan = TileLayerPolicy.Plan(new TileLayerFacts(
            level, inputs.Preference, chosen.Codec, capture, video, frameRate,
            inputs.Display.Tiles,
            DisplayDecodesHevcInHardware: inputs.Display.Formats.Any(format =>
                format.Codec == CodecKind.Hevc && format.HardwareDecode),
            VideoDecodesInHardware: inputs.Display.Formats.Any(format =>
                format.Codec == chosen.Codec && format.DecodesInHardware(video)),
            inputs.SustainedRate, inputs.TileProbe, scaleCost, inputs.TilesFailed, inputs.FullColour,
            still is { BitRate: var refine } && refine > bitRate));
        // A scaled layer whose cost has not been measured yet composes no tiles until it is.
        if (plan.Mode is not TileMode.None && untimed is not null && scaleCost is null)
        {
            plan = plan with { Mode = TileMode.None, Reason = null, Untimed = untimed };
        }

        // Only untiled and overlay-yielding modes keep the still refinement; other tile modes drop
        // it.
        var keepsStill = plan.Mode is TileMode.None or TileMode.OverlayYielding;
        return new StreamProfile(
            chosen.Codec, PixelLayout.Bgra, video, plan.Mode is TileMode.None ? chosen.Size : capture,
            frameRate, bitRate, plan, plan.Mode is not TileMode.None ? inputs.Display.Tiles?.ComposeRate ?? 0 : 0,
            inputs.LowLatency, chosen.Rung, keepsStill ? still : null);
    }

    /// <summary>The size a layer captures at: the panel's even surface raster as the monitor
    /// can show it.</summary>
    public static PixelSize? LayerCapture(StreamPlanInputs inputs) =>
        OnMonitor(Even(inputs.Display.Panel.SurfacePixelSize), inputs);

    /// <summary>One codec's candidate for a rung, or <see langword="null"/> when the encoder or
    /// the display offers nothing for it. H.264 is fitted into both its encoder's and the offer's
    /// maximum at the requested raster rung; HEVC is fitted into the offer's maximum and walks the
    /// raster ladder from the requested rung, down to the lowest rung when HEVC is preferred,
    /// until its video fits the encoder.</summary>
    private static StreamPlanner.CompressedCandidate? Candidate(CodecKind codec, PixelSize raster, CodecKind preferred, StreamPlanInputs inputs)
    {
        // A codec is offered only when both the encoder maximum and the display's BGRA format
        // exist for it.
        if ((codec == CodecKind.Hevc ? inputs.Encoders.HevcMaximum : inputs.Encoders.H264Maximum) is not { } encoder ||
            inputs.Display.Format(codec, PixelLayout.Bgra) is not { } offer)
        {
            return null;
        }
        // The panel's points are the floor the raster ladder cannot go below.
        var floor = Points(inputs.Display.Panel);
        if (codec == CodecKind.H264)
        {
            return OnMonitor(Fit(raster, Bound(encoder, offer)), inputs) is { } h264
                ? new StreamPlanner.CompressedCandidate(codec, h264, Even(EncoderRasterLadder.Raster(h264, inputs.RasterRung, floor)), inputs.RasterRung)
                : null;
        }

        if (OnMonitor(Fit(raster, offer.Maximum), inputs) is not { } normal)
        {
            return null;
        }
        // A non-preferred HEVC tries only the requested rung; a preferred one may step down to the
        // lowest rung. Max keeps the range non-empty when the requested rung is already past the
        // lowest.
        var coarsest = preferred == CodecKind.Hevc
            ? Math.Max(inputs.RasterRung, EncoderRasterLadder.LowestRung) : inputs.RasterRung;
        // The first rung whose video fits the encoder wins; if none fits, the result is null and
        // the next codec is tried.
        return Enumerable.Range(inputs.RasterRung, coarsest - inputs.RasterRung + 1)
            .Select(rung =>
            {
                var video = EncoderRasterLadder.Raster(normal, rung, floor);
                return new StreamPlanner.CompressedCandidate(codec, normal, Even(video), rung);
            })
            .FirstOrDefault(candidate => candidate.Video.FitsIn(encoder));
    }

    /// <summary>Frame rate follows display refresh capped by the rung limit, the offer's maximum
    /// frame rate and the chosen cap.</summary>
    private static FrameRate CompressedFrameRate(CompressedLevel entry, DisplayPanel panel, DisplayFormat? offer, FrameRateCap chosen)
    {
        // For example, a 120 Hz panel with a 60 fps rung limit, a 90 fps offer and a 30 fps cap
        // gives 30 fps.
        var desired = Math.Min(entry.FrameRateLimit.FramesPerSecond, panel.RefreshRate.Hertz);
        // A missing offer bounds nothing, leaving only the cap.
        var bounded = Math.Min(offer?.MaximumFrameRate ?? int.MaxValue,
            CompressedStreamLimits.Rate(chosen).FramesPerSecond);
        return new FrameRate(Math.Min(desired, bounded));
    }

    /// <summary>The size a codec layer's raster is fitted from: the panel's physical surface raster,
    /// unless the level caps it and either names no pixel limit or the surface exceeds it, in which
    /// case the surface's points.</summary>
    private static PixelSize Raster(CompressedLevel entry, DisplayPanel panel)
    {
        var surface = panel.SurfacePixelSize;
        if (entry.Raster == CompressedRasterRule.OnePixelPerPoint &&
            (entry.FullRasterPixelLimit is not { } limit || surface.PixelCount > limit))
        {
            // Points are taken as pixels here, so a 2x panel encodes at half its raster.
            return Points(panel);
        }
        return surface;
    }

    /// <summary>The panel's surface size in points, taken as pixels.</summary>
    private static PixelSize Points(DisplayPanel panel) => new(
        panel.SurfaceSize.Width,
        panel.SurfaceSize.Height);

    /// <summary>The maxima both encoders must accept; a rung's offered size is bounded by each.</summary>
    private static PixelSize Bound(PixelSize encoderLimit, DisplayFormat offer) => new(
        Math.Min(encoderLimit.Width, offer.Maximum.Width),
        Math.Min(encoderLimit.Height, offer.Maximum.Height));

    /// <summary>The raster fitted into the bound: the raster itself when it fits, else the same
    /// ratio at the limiting bound's scale, floored so the result never overshoots it, and
    /// rounded down to even.</summary>
    private static PixelSize Fit(PixelSize raster, PixelSize bound)
    {
        if (raster.FitsIn(bound))
        {
            return Even(raster);
        }
        // Compare width/rasterHeight against maximumWidth/maximumHeight by cross multiplication.
        return Even(
            (long)bound.Width * raster.Height <= (long)bound.Height * raster.Width
                ? new PixelSize(bound.Width, (int)((long)raster.Height * bound.Width / raster.Width))
                : new PixelSize((int)((long)raster.Width * bound.Height / raster.Height), bound.Height));
    }

    /// <summary>The size itself when the monitor lists no modes or lists it; else the largest
    /// listed mode that fits it, modes of the same shape first, or <see langword="null"/> when
    /// none fits.</summary>
    private static PixelSize? OnMonitor(PixelSize size, StreamPlanInputs inputs)
    {
        var sizes = inputs.MonitorSizes;
        if (sizes is null || sizes.Contains(size))
        {
            return size;
        }
        // Only modes no larger than the size on either side are kept. Same-shaped modes rank ahead
        // of larger ones, so a smaller mode of the right shape beats a bigger mode of another
        // shape.
        return sizes.Where(mode => mode.FitsIn(size))
            .OrderByDescending(mode => SameShape(mode, size))
            .ThenByDescending(mode => mode.PixelCount)
            .Cast<PixelSize?>()
            .FirstOrDefault();
    }

    /// <summary>Whether two sizes hold the same ratio within a fiftieth part of the larger
    /// of each measurement.</summary>
    private static bool SameShape(PixelSize a, PixelSize b) =>
        Math.Abs((long)a.Width * b.Height - (long)b.Width * a.Height) * 50 <=
        (long)Math.Max(a.Width, b.Width) * Math.Max(a.Height, b.Height);

    /// <summary>
    /// Clearing the low bit rounds each side down to even, for example 1081 to 1080.
    /// </summary>
    private static PixelSize Even(PixelSize size) =>
        new(size.Width & ~1, size.Height & ~1);

    /// <summary>One codec's size for a rung, paired with the capture rung it was chosen at.</summary>
    private sealed record CompressedCandidate(CodecKind Codec, PixelSize Size, PixelSize Video, int Rung);
}
