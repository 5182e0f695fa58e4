using System.Runtime;
using System.Runtime.InteropServices;

namespace ObdaRix.Infrastructure.Engine.Native;

/// <summary>
/// Sequential layout makes field order and width the shared contract with the native side, so
/// reordering, retyping or inserting a field here shifts every later offset. Each run of four byte
/// fields fills exactly four bytes, so the uint after it stays 4-aligned without hidden padding.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct SdStreamConfig
{
    /// <summary>
    /// uint
    /// </summary>
    public uint StructSize;
    
    /// <summary>
    /// SdLuid
    /// </summary>
    public SdLuid Adapter;
    
    /// <summary>
    /// uint
    /// </summary>
    public uint TargetId;
    
    /// <summary>
    /// uint
    /// </summary>
    public uint Generation;

    /// <summary>
    /// uint
    /// </summary>
    public uint Width;

    /// <summary>
    /// uint
    /// </summary>
    public uint Height;

    /// <summary>
    /// uint
    /// </summary>
    public uint FrameRateCap;

    /// <summary>
    /// uint
    /// </summary>
    public uint BitRate;
    
    /// <summary>
    /// uint
    /// </summary>
    public uint KeyFrameInterval;
    
    /// <summary>
    /// byte
    /// </summary>
    public byte Codec;
    
    /// <summary>
    /// byte
    /// </summary>
    public byte Layout;
    
    /// <summary>
    /// byte
    /// </summary>
    public byte ConnectionCount;
    
    /// <summary>
    /// byte
    /// </summary>
    public byte StripeCount;
    
    /// <summary>
    /// byte
    /// </summary>
    public byte Primaries;
    
    /// <summary>
    /// byte
    /// </summary>
    public byte Transfer;
    
    /// <summary>
    /// byte
    /// </summary>
    public byte Matrix;
    
    /// <summary>
    /// byte
    /// </summary>
    public byte ChromaLocation;
    
    /// <summary>
    /// uint
    /// </summary>
    public uint CaptureWidth;
    
    /// <summary>
    /// uint
    /// </summary>
    public uint CaptureHeight;
    
    /// <summary>
    /// uint
    /// </summary>
    public uint TileByteRate;
    
    /// <summary>
    /// byte
    /// </summary>
    public byte TileMode;
    
    /// <summary>
    /// byte
    /// </summary>
    public byte LatencyMode;
    
    /// <summary>
    /// byte
    /// </summary>
    public byte RefinementFrames;
    
    /// <summary>
    /// byte
    /// </summary>
    public byte RefinementStillnessMs;
    
    /// <summary>
    /// uint
    /// </summary>
    public uint FrameLimit;
    
    /// <summary>
    /// uint
    /// </summary>
    public uint LinkByteRate;
    
    /// <summary>
    /// SdLuid
    /// </summary>
    public SdLuid RenderAdapter;
    
    /// <summary>
    /// uint
    /// </summary>
    public uint RefinementBitRate;
}

/// <summary>
/// SdStreamStats
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct SdStreamStats
{
    /// <summary>
    /// uint
    /// </summary>
    public uint StructSize;
    
    /// <summary>
    /// uint
    /// </summary>
    public uint WindowUs;
    
    /// <summary>
    /// ulong
    /// </summary>
    public ulong FramesCaptured;
    
    /// <summary>
    /// ulong
    /// </summary>
    public ulong FramesSent;
    
    /// <summary>
    /// ulong
    /// </summary>
    public ulong FramesReplaced;
    
    /// <summary>
    /// ulong
    /// </summary>
    public ulong WireBusy;
    
    /// <summary>
    /// ulong
    /// </summary>
    public ulong EncoderBusy;
    
    /// <summary>
    /// ulong
    /// </summary>
    public ulong BytesSent;
    
    /// <summary>
    /// ulong
    /// </summary>
    public ulong WindowEndNs;
    
    /// <summary>
    /// uint
    /// </summary>
    public uint CaptureToSendP50Us;
    
    /// <summary>
    /// uint
    /// </summary>
    public uint CaptureToSendP95Us;
    
    /// <summary>
    /// uint
    /// </summary>
    public uint ConvertP50Us;
    
    /// <summary>
    /// uint
    /// </summary>
    public uint ConvertP95Us;
    
    /// <summary>
    /// uint
    /// </summary>
    public uint EncodeP50Us;
    
    /// <summary>
    /// uint
    /// </summary>
    public uint EncodeP95Us;
    
    /// <summary>
    /// ulong
    /// </summary>
    public ulong TileUpdates;
    
    /// <summary>
    /// ulong
    /// </summary>
    public ulong TileBytes;
    
    /// <summary>
    /// ulong
    /// </summary>
    public ulong TileLayerUs;
    
    /// <summary>
    /// ulong
    /// </summary>
    public ulong TileSettles;
    
    /// <summary>
    /// ulong
    /// </summary>
    public ulong VideoSkipped;
    
    /// <summary>
    /// ulong
    /// </summary>
    public ulong FramesLostToLink;
    
    /// <summary>
    /// ulong
    /// </summary>
    public ulong FramesSkippedByEncoder;
}

/// <summary>
/// Sender connect parameters: address + seal negotiation.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal unsafe struct SdSessionParams
{
    /// <summary>
    /// uint
    /// </summary>
    public uint StructSize;
    public uint ScopeId;
    /// <summary>
    /// Fixed buffers store the bytes inline, so the struct stays blittable and can be passed by
    /// value with no marshalling of arrays.
    /// </summary>
    public fixed byte Address[16];
    public fixed byte SessionToken[16];
    public fixed byte PinnedIdentity[32];
    /// <summary>
    /// Port is followed by four one-byte flags, which take the layout from offset 72 to offset 78.
    /// </summary>
    public ushort Port;
    public byte SealMode;
    public byte HasPinnedIdentity;
    public byte CaptureMode;
    public byte HasFallback;
    /// <summary>
    /// These two bytes bring the offset from 78 up to 80, so FallbackAddress starts on a 4-byte
    /// boundary. The total size is 100 bytes (FallbackScopeId sits at 96), and any new field must
    /// keep this alignment.
    /// </summary>
    public fixed byte Reserved[2];
    public fixed byte FallbackAddress[16];
    public uint FallbackScopeId;
}

/// <summary>
/// This layout is six uints, 24 bytes in all. Reserved keeps that size fixed and has no meaning of
/// its own in this code.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal unsafe struct SdTileProbe
{
    /// <summary>
    /// uint
    /// </summary>
    public uint StructSize;
    
    /// <summary>
    /// uint
    /// </summary>
    public uint Outcome;
    
    /// <summary>
    /// uint
    /// </summary>
    public uint TypedP50Us;
    
    /// <summary>
    /// uint
    /// </summary>
    public uint TypedP95Us;
    
    /// <summary>
    /// uint
    /// </summary>
    public uint FullBetterUs;
    
    /// <summary>
    /// uint
    /// </summary>
    public uint Reserved;
}

/// <summary>
/// This layout is 16 bytes with no padding, since the float is 4 bytes like the uints around it.
/// Reserved holds that size.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct SdSoundLevel
{
    /// <summary>
    /// uint
    /// </summary>
    public uint StructSize;
    
    /// <summary>
    /// uint
    /// </summary>
    public uint Silenced;
    
    /// <summary>
    /// float
    /// </summary>
    public float Gain;
    
    /// <summary>
    /// uint
    /// </summary>
    public uint Reserved;
}

/// <summary>
/// Speed-test parameters ({struct_size, test_number, burst_count, burst_bytes, spacing_us, frame_limit}).
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal unsafe struct SdSpeedTestParams
{
    /// <summary>
    /// uint
    /// </summary>
    public uint StructSize;
    
    /// <summary>
    /// uint
    /// </summary>
    public uint TestNumber;
    
    /// <summary>
    /// uint
    /// </summary>
    public uint BurstCount;
    
    /// <summary>
    /// uint
    /// </summary>
    public uint BurstBytes;
    
    /// <summary>
    /// uint
    /// </summary>
    public uint SpacingUs;
    
    /// <summary>
    /// uint
    /// </summary>
    public uint FrameLimit;
}

/// <summary>
/// Unlike the other layouts, this one has no StructSize field. Because of the pointer, its size
/// depends on the platform: 24 bytes on 64-bit (16 bytes of uints plus an 8-byte pointer) and 20
/// bytes on 32-bit. The pointer sits at offset 16, which is aligned on both platforms.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal unsafe struct SdSpeedTestDone
{
    /// <summary>
    /// uint
    /// </summary>
    public uint TestNumber;
    
    /// <summary>
    /// uint
    /// </summary>
    public uint Outcome;
    
    /// <summary>
    /// uint
    /// </summary>
    public uint BurstCount;
    
    /// <summary>
    /// uint
    /// </summary>
    public uint Reserved;
    
    /// <summary>
    /// ulong *
    /// </summary>
    public unsafe ulong* SendStartedNs;
}
