/*
 * Answers encoder questions about graphics adapters by calling into the engine through the host
 * and turning the filled native structs into application values. Two EncoderAnswers instances sit
 * in front of the native queries: answers serves both Query overloads and picks the adapter for
 * the tile and scaled-encode probes, while ownAnswers serves QueryOnly and is checked first by
 * Ask. When the host call fails, the result is null, Transient or a non-definitive failure rather
 * than a negative answer.
 */
using System;
using System.Collections.Generic;
using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Infrastructure.Engine.Native;

namespace ObdaRix.Infrastructure.Engine;

public sealed class EngineEncoderCapabilities : IEncoderCapabilities
{
    private readonly EngineHost host;
    /// <summary>
    /// Invoked on every query, so the render adapter can change or be absent between calls.
    /// </summary>
    private readonly Func<GpuAdapter?> renderAdapter;
    private readonly ILog log;

    private readonly EncoderAnswers answers;

    private readonly EncoderAnswers ownAnswers;

    public EngineEncoderCapabilities(EngineHost host, Func<GpuAdapter?> renderAdapter, ILog log)
    {
        this.host = host;
        this.renderAdapter = renderAdapter;
        this.log = log;
        answers = new EncoderAnswers(true);
        ownAnswers = new EncoderAnswers(false);
    }

    /// <summary>Every hardware adapter.</summary>
    public IReadOnlyList<Gpu> Gpus() => GpuAdapters.Hardware();

    /// <summary>The render adapter's encoders; none while there is no render adapter.</summary>
    public EncoderCapabilities Query()
    {
        // With no render adapter, no native call is made at all.
        if (renderAdapter() is not { } adapter)
            return EncoderCapabilities.None;

        // The second argument is false here and true for a preferred adapter; QueryOnly passes its
        // onDesktop value in the same position.
        return answers.Query(adapter, false, Ask);
    }

    public EncoderCapabilities Query(GpuAdapter preferred) =>
        answers.Query(preferred, true, Ask);

    public EncoderCapabilities QueryOnly(GpuAdapter adapter, bool onDesktop) =>
        ownAnswers.Query(adapter, onDesktop, AskOnly);

    public TileEncoderProbeAnswer ProbeTiles()
    {
        if (answers.ProbeAdapter(renderAdapter()) is not { } adapter)
            return new TileEncoderProbeAnswer.Transient();

        var probe = new SdTileProbe { StructSize = EngineNative.SizeOf<SdTileProbe>() };
        if (!host.Call(engine => EngineNative.ProbeTiles(engine, SdLuid.From(adapter), ref probe)))
            return new TileEncoderProbeAnswer.Transient(); // engine lost

        // Outcome 1 becomes Measured with the p50, p95 and full-frame timings, 2 becomes
        // Unsupported, and any other value becomes Transient.
        return Answer(in probe);
    }

    public ScaledEncodeCost ScaleCost(ScaledEncodeProbe probe)
    {
        if (answers.ProbeAdapter(renderAdapter()) is not { } adapter)
            return new ScaledEncodeCost.Failed(Definitive: false);

        // A missing frame-rate cap is sent as 0, the bit rate is clamped (5,000,000,000 bps
        // becomes 4,294,967,295), and any codec other than H264 is sent as HEVC.
        var parameters = new SdScaleProbeParams
        {
            StructSize = EngineNative.SizeOf<SdScaleProbeParams>(),
            Adapter = SdLuid.From(adapter),
            SourceWidth = (uint)probe.Source.Width,
            SourceHeight = (uint)probe.Source.Height,
            Width = (uint)probe.Raster.Width,
            Height = (uint)probe.Raster.Height,
            FrameRateCap = (uint)(probe.FrameRateCap?.FramesPerSecond ?? 0),
            BitRate = (uint)Math.Min(probe.BitRate.BitsPerSecond, uint.MaxValue),
            Codec = probe.Codec == CodecKind.H264 ? EngineNative.Codec.H264 : EngineNative.Codec.Hevc,
        };

        var timing = new SdScaleProbe { StructSize = EngineNative.SizeOf<SdScaleProbe>() };
        if (!host.Call(engine => EngineNative.ProbeScaledEncode(engine, in parameters, ref timing)))
            return new ScaledEncodeCost.Failed(Definitive: false);

        // Outcome 1 gives a Timed cost; outcome 2 gives a definitive Failed; anything else gives a
        // non-definitive Failed, the same as an unreachable engine.
        return Cost(in timing);
    }

    private EncoderCapabilities? Ask(GpuAdapter adapter)
    {
        // A hardware row that ownAnswers already yields is reused; only otherwise does the
        // engine's combined query run, logged as asked first.
        return ownAnswers.HardwareOf(adapter) ?? Asked(adapter, "first", EngineNative.QueryEncoders);
    }

    private EncoderCapabilities? AskOnly(GpuAdapter adapter) =>
        Asked(adapter, "alone", EngineNative.QueryEncodersOn);

    /// <summary>
    /// Fits both QueryEncoders and QueryEncodersOn, so Asked runs either one with the same struct
    /// setup, logging and translation.
    /// </summary>
    private delegate int NativeQuery(nint engine, in SdLuid adapter, ref SdEncoderCaps caps);

    private EncoderCapabilities? Asked(GpuAdapter adapter, string how, NativeQuery query)
    {
        var caps = new SdEncoderCaps { StructSize = EngineNative.SizeOf<SdEncoderCaps>() };
        if (!host.Call(engine => query(engine, SdLuid.From(adapter), ref caps)))
            return null; // engine lost — a failed query is a caller decision, not EncoderCapabilities.None

        log.Write(LogLevel.Info, "engine", $"Encoders asked {how} on {adapter.Luid:X}: {Found(in caps)}");
        return Capabilities(in caps);
    }

    private static string Found(in SdEncoderCaps caps)
    {
        // Bit 1 is HEVC hardware, bit 2 is H.264 hardware and bit 4 is H.264 software; when bits 2
        // and 4 are both set, hardware is reported.
        var hevc = (caps.Flags & 1u) != 0 ? "hardware" : "none";
        var h264 = (caps.Flags & 2u) != 0 ? "hardware"
            : (caps.Flags & 4u) != 0 ? "software" : "none";
        return $"HEVC {hevc}, H.264 {h264}, on {caps.Adapter.ToAdapter().Luid:X}";
    }

    /// <summary>The probe's translation — router-free, so it is tested against marshalled probe output.</summary>
    internal static TileEncoderProbeAnswer Answer(in SdTileProbe probe) =>
        probe.Outcome switch
        {
            1 => new TileEncoderProbeAnswer.Measured(new TileEncoderFigures(
                StreamConfigMapper.Microseconds(probe.TypedP50Us),
                StreamConfigMapper.Microseconds(probe.TypedP95Us),
                StreamConfigMapper.Microseconds(probe.FullBetterUs))),
            2 => new TileEncoderProbeAnswer.Unsupported(),
            _ => new TileEncoderProbeAnswer.Transient(),
        };

    /// <summary>The native struct as a value — router-free like the others, so the scaled-cost verdict is tested without a router.</summary>
    internal static ScaledEncodeCost Cost(in SdScaleProbe probe) =>
        probe.Outcome == 1u
            ? new ScaledEncodeCost.Timed(
                StreamConfigMapper.Microseconds(probe.ScaledP50Us),
                TimeSpan.FromMicroseconds(probe.AddedP50Us))
            : new ScaledEncodeCost.Failed(probe.Outcome == 2u);

    /// <summary>
    /// Probed natives as a model's capability row. Router-free itself, so the mapping (how
    /// the flag bits become availability, how the pixel limits and the adapter come along)
    /// is tested without a graphics driver.
    /// </summary>
    internal static EncoderCapabilities Capabilities(in SdEncoderCaps caps)
    {
        var flags = caps.Flags;
        // A codec's limit exists only when one of its flag bits is set; otherwise its maximum
        // width and height are ignored.
        PixelSize? Limit(uint encoderFlag, uint maxWidth, uint maxHeight) =>
            (flags & encoderFlag) != 0 ? new PixelSize((int)maxWidth, (int)maxHeight) : null;

        // The adapter is kept only for a hardware encoder. For example, flags 4 alone give an
        // H.264 limit with no HEVC limit and no adapter, while flags 1 give an HEVC limit together
        // with the adapter.
        return new EncoderCapabilities(
            HevcMaximum: Limit(1u, caps.HevcMaxWidth, caps.HevcMaxHeight),
            H264Maximum: Limit(2u | 4u,
                caps.H264MaxWidth, caps.H264MaxHeight),
            Adapter: (caps.Flags & (1u | 2u)) != 0
                ? caps.Adapter.ToAdapter()
                : null);
    }
}
