using System.Buffers.Binary;
using System.Runtime.InteropServices;
using System.Text;
using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Infrastructure.Engine;
using ObdaRix.Infrastructure.Engine.Native;

namespace ObdaRix.Tests.Infrastructure;

public class EngineTests
{
    /// <summary>
    /// The bit rate, the 5_000_000_000 tile rate and the 400 ms stillness are set beyond what the
    /// native fields hold, so the mapping must clamp them.
    /// </summary>
    private static StreamConfig Config(CodecKind codec, PixelLayout layout, TileMode tiles, bool lowLatency) =>
        new(new MonitorOutput(new GpuAdapter(0x1_0000_0002), 5), 3, new PixelSize(2732, 2048), codec, layout,
            new FrameRate(60), new BitRate(8_000_000_000), 120, tiles, new PixelSize(1366, 1024), 5_000_000_000, 1_000,
            lowLatency, new StillRefinement(new BitRate(50_000_000), TimeSpan.FromMilliseconds(400), 3));

    [Fact]
    public void ToNative_lays_a_stream_out_in_the_engine_codes()
    {
        var native = StreamConfigMapper.ToNative(Config(CodecKind.Hevc, PixelLayout.Nv12VideoRange, TileMode.OverlaySkip, true));

        // The 64-bit adapter id 0x1_0000_0002 splits into its low 32 bits, 2, and its high 32
        // bits, 1.
        Assert.Equal((2u, 1), (native.Adapter.LowPart, native.Adapter.HighPart));
        Assert.Equal((5u, 3u, 2732u, 2048u, 60u), (native.TargetId, native.Generation, native.Width, native.Height, native.FrameRateCap));
        // Above what 32 bits hold, the rates saturate rather than wrap.
        Assert.Equal((uint.MaxValue, uint.MaxValue, 1_000u), (native.BitRate, native.TileByteRate, native.LinkByteRate));
        Assert.Equal((EngineNative.Codec.Hevc, EngineNative.Layout.Nv12VideoRange, EngineNative.Tiles.OverlaySkip, EngineNative.Latency.Low),
            (native.Codec, native.Layout, native.TileMode, native.LatencyMode));
        // A video-range NV12 layout sets matrix and chroma location to 1; the RGB cases below
        // leave both at 0.
        Assert.Equal((1, 1), (native.Matrix, native.ChromaLocation));
        // A stillness of 400 ms does not fit the byte and is held at 255.
        Assert.Equal((3, 255, 50_000_000u), (native.RefinementFrames, native.RefinementStillnessMs, native.RefinementBitRate));
    }

    [Theory]
    [InlineData(CodecKind.Raw, PixelLayout.Bgra, TileMode.None, false, EngineNative.Codec.Raw, EngineNative.Tiles.None, EngineNative.Latency.Regular)]
    [InlineData(CodecKind.H264, PixelLayout.Bgra, TileMode.Whole, true, EngineNative.Codec.H264, EngineNative.Tiles.Whole, EngineNative.Latency.Low)]
    public void Full_chroma_travels_as_RGB(CodecKind codec, PixelLayout layout, TileMode tiles, bool lowLatency,
        byte expectedCodec, byte expectedTiles, byte expectedLatency)
    {
        var native = StreamConfigMapper.ToNative(Config(codec, layout, tiles, lowLatency));

        // Whatever the codec, a BGRA layout maps to the engine's BGRA layout.
        Assert.Equal((expectedCodec, EngineNative.Layout.Bgra, expectedTiles, expectedLatency), (native.Codec, native.Layout, native.TileMode, native.LatencyMode));
        Assert.Equal((0, 0), (native.Matrix, native.ChromaLocation));
    }

    [Fact]
    public void Decode_copies_a_control_message_out_of_the_engine_buffer()
    {
        byte[] body = [1, 2, 3];
        // Kind, reserved, length and timestamp fill 16 bytes, and the body pointer takes the last
        // 8 of the 24.
        var decoded = WithPayload(24, payload =>
        {
            // { u16 kind, u16 reserved, u32 length, u64 received ns, u8* body }
            BinaryPrimitives.WriteUInt16LittleEndian(payload, 9);
            BinaryPrimitives.WriteUInt32LittleEndian(payload[4..], (uint)body.Length);
            BinaryPrimitives.WriteUInt64LittleEndian(payload[8..], 5_000);
        }, body, EngineNative.EventType.ControlMessage, session: 4);

        var message = Assert.IsType<ControlMessageEvent>(decoded);
        Assert.Equal((4u, (ushort)9, new MonotonicInstant(5_000)), (message.Session, message.Kind, message.ReceivedAt));
        Assert.Equal(body, message.Body);
    }

    [Theory]
    [InlineData(EngineNative.Close.Peer, 0, ConnectionCloseReason.PeerClosed, false)]
    [InlineData(EngineNative.Close.IdentityMismatch, 0, ConnectionCloseReason.Untrusted, false)]
    [InlineData(0u, 10061, ConnectionCloseReason.Failed, true)]
    [InlineData(EngineNative.Close.Local, 10061, ConnectionCloseReason.Local, false)]
    public void Decode_reads_why_a_stream_closed(uint reason, int systemError, ConnectionCloseReason expected, bool refused)
    {
        // The data is null, so no pointer is written and the 8 bytes are just the two fields.
        var decoded = WithPayload(8, payload =>
        {
            // { u32 reason, i32 system error }
            BinaryPrimitives.WriteUInt32LittleEndian(payload, reason);
            BinaryPrimitives.WriteInt32LittleEndian(payload[4..], systemError);
        }, null, EngineNative.EventType.StreamClosed, session: 2, handle: 11);

        Assert.Equal(new StreamClosedEvent(2, 11, new ConnectionClose(expected, refused)), decoded);
    }

    [Fact]
    public void Decode_reads_a_log_line_by_its_length()
    {
        var text = Encoding.UTF8.GetBytes("encoder ready and more");
        var decoded = WithPayload(16, payload =>
        {
            // { u32 level, u32 length, u8* text }: only Length bytes are read, no terminator.
            BinaryPrimitives.WriteUInt32LittleEndian(payload, EngineNative.Log.Warning);
            BinaryPrimitives.WriteUInt32LittleEndian(payload[4..], 13);
        }, text, EngineNative.EventType.Log);

        // Only 13 of the 22 bytes are read, so " and more" never reaches the event.
        Assert.Equal(new LogEvent(LogLevel.Warning, "encoder ready"), decoded);
    }

    [Fact]
    public unsafe void Decode_leaves_an_event_it_does_not_route()
    {
        // No payload or struct size is set, so only the event type can lead to the null result.
        var native = new SdEvent { Type = EngineNative.EventType.OutputNotPrimary, Session = 1 };

        Assert.Null(EventDecoder.Decode(in native));
    }

    /// <summary>
    /// Decodes an event whose payload is laid out by <paramref name="write"/>; the pointer the
    /// payload ends with (at offset 8 or 16) points at <paramref name="data"/>.
    /// </summary>
    private static unsafe EngineEvent? WithPayload(int size, SpanAction write, byte[]? data, uint type,
        uint session = 1, uint handle = 0)
    {
        var payload = new byte[size];
        write(payload);
        // Pinning keeps both addresses fixed while Decode reads them. A null array pins to a null
        // pointer.
        fixed (byte* pointed = data)
        fixed (byte* laid = payload)
        {
            // The pointer fills the payload's last 8 bytes: offset 16 of 24, or 8 of 16.
            if (data is not null) *(nint*)(laid + size - 8) = (nint)pointed;
            var native = new SdEvent
            {
                StructSize = (uint)sizeof(SdEvent), Type = type, Session = session, Handle = handle, Payload = laid,
            };
            return EventDecoder.Decode(in native);
        }
    }

    private delegate void SpanAction(Span<byte> payload);
}
