/*
 * Implements the picture-stream interface by turning each stream operation into a native engine
 * call made through the host, which passes the engine handle in. Streams are identified only by
 * their numeric handle. Start and Reconfigure both build their native config through ToNative.
 * ToNative reads the render adapter at that moment, so an adapter change takes effect at the next
 * configure.
 */
using ObdaRix.Application;
using ObdaRix.Infrastructure.Engine.Native;

namespace ObdaRix.Infrastructure.Engine;

public sealed class EnginePictureStreams : IPictureStreams
{
    /// <summary>
    /// Invoked on every ToNative call rather than cached; a null result leaves the native adapter
    /// field at its default.
    /// </summary>
    private readonly Func<GpuAdapter?> _renderAdapter;
    private readonly EngineHost _host;

    /// <param name="renderAdapter">The adapter the renderer composes
    /// on, resolved at the moment a stream is configured.</param>
    public EnginePictureStreams(EngineHost host, Func<GpuAdapter?> renderAdapter)
    {
        _host = host;
        _renderAdapter = renderAdapter;
    }

    public EngineStream? Start(EngineSession session, StreamConfig config,
        out bool sessionClosed)
    {
        var native = ToNative(config);
        var stream = 0u;
        var result = _host.Result(engine => EngineNative.StreamStart(
            engine, session.Value, in native, out stream));
        // Only these two codes mark the session as gone; any other negative result still returns
        // null but leaves sessionClosed false.
        sessionClosed = result is EngineNative.Result.NotFound
            or EngineNative.Result.Closed;
        // Negative engine results are failures, so no stream handle is wrapped.
        return result < 0 ? null : new EngineStream(stream);
    }

    public bool Reconfigure(EngineStream stream, StreamConfig config)
    {
        var native = ToNative(config);
        return _host.Call(engine => EngineNative.StreamReconfigure(
            engine, stream.Value, in native));
    }

    public void RequestPicture(EngineStream stream) =>
        _host.Call(engine => EngineNative.StreamRequestPicture(engine, stream.Value));

    public void TilesReceived(EngineStream stream, uint generation, ulong sequence) =>
        _host.Call(engine => EngineNative.StreamTilesReceived(
            engine, stream.Value, generation, sequence));

    public void WithdrawTiles(EngineStream stream) =>
        _host.Call(engine => EngineNative.StreamWithdrawTiles(engine, stream.Value));

    /// <summary>
    /// The native call takes the flag as a byte, 1 for held and 0 for released.
    /// </summary>
    public void Hold(EngineStream stream, bool held) =>
        _host.Call(engine => EngineNative.StreamHold(
            engine, stream.Value, held ? (byte)1 : (byte)0));

    public StreamStatistics? ReadStatistics(EngineStream stream)
    {
        // StructSize is filled in before the call. The native data is mapped only when the call
        // reports success; otherwise the method returns null.
        var native = new SdStreamStats { StructSize = EngineNative.SizeOf<SdStreamStats>() };
        return _host.Call(engine => EngineNative.StreamReadStats(
            engine, stream.Value, ref native))
            ? StreamConfigMapper.ToStatistics(in native) : null;
    }

    public void Stop(EngineStream stream) =>
        _host.Call(engine => EngineNative.StreamStop(engine, stream.Value));

    private SdStreamConfig ToNative(StreamConfig config)
    {
        var native = StreamConfigMapper.ToNative(config);
        var adapter = _renderAdapter();
        native.RenderAdapter = adapter is { } gpu ? SdLuid.From(gpu) : default;
        return native;
    }
}
