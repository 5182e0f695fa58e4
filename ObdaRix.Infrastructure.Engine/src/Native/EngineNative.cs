/*
 * Declares the native engine's C interface for managed callers: one imported entry point per
 * native function, nested constant tables, and blittable structs whose field order and widths
 * mirror the native layouts. A caller fills an SdEngineConfig and calls EngineCreate to get an
 * engine handle; later calls pass that handle together with session, stream, media or files
 * numbers returned by the open and start calls. Results come back as int codes compared against
 * Result, and events arrive through the OnEvent function pointer as SdEvent records whose Type
 * selects an EventType value. Most structs begin with StructSize, which callers fill from SizeOf.
 */
using System.Runtime.InteropServices;
using ObdaRix.Application;

namespace ObdaRix.Infrastructure.Engine.Native;

/// <summary>The whole C engine contract.</summary>
internal static partial class EngineNative
{
    /// <summary>
    /// The interface version these declarations were written for; EngineAbiVersion reads the loaded
    /// library's value so the two can be compared before an engine is created.
    /// </summary>
    public const uint AbiVersion = 65555;

    /// <summary>
    /// The runtime's native library loader resolves this bare name, adding the platform's usual
    /// extension (SDWinEngine.dll on Windows).
    /// </summary>
    private const string Library = "SDWinEngine";

    /// <summary>
    /// Gives the native byte size of a struct for its StructSize field, e.g. 8 for SdLuid (uint
    /// plus int) and 80 for SdFilesParams.
    /// </summary>
    public static unsafe uint SizeOf<T>() where T : unmanaged => (uint)sizeof(T);

    /// <summary>
    /// The in parameter passes a pointer to the caller's config, so its StructSize, AbiVersion and
    /// OnEvent must be set before the call.
    /// </summary>
    [LibraryImport(Library, EntryPoint = "sd_engine_create")]
    public static partial int EngineCreate(in SdEngineConfig config, out nint engine);

    [LibraryImport(Library, EntryPoint = "sd_engine_abi_version")]
    public static partial uint EngineAbiVersion();

    [LibraryImport(Library, EntryPoint = "sd_engine_destroy")]
    public static partial void EngineDestroy(nint engine);

    [LibraryImport(Library, EntryPoint = "sd_engine_clock_ns")]
    public static partial ulong EngineClockNs();

    /// <summary>
    /// A raw pointer plus size is passed, so the caller must keep the buffer pinned, for example
    /// with fixed, for the length of the call.
    /// </summary>
    [LibraryImport(Library, EntryPoint = "sd_secure_input_write")]
    public static unsafe partial int SecureInputWrite(byte* messages, uint size);

    [LibraryImport(Library, EntryPoint = "sd_secure_input_query")]
    public static unsafe partial int SecureInputQuery(byte* query, byte* answer);

    [LibraryImport(Library, EntryPoint = "sd_secure_input_release")]
    public static partial void SecureInputRelease();

    /// <summary>
    /// Takes an unmanaged Cdecl function pointer, such as the address of an UnmanagedCallersOnly
    /// static method; a managed delegate cannot be passed here.
    /// </summary>
    [LibraryImport(Library, EntryPoint = "sd_secure_input_watch")]
    public static unsafe partial void SecureInputWatch(delegate* unmanaged[Cdecl]<void> moved);

    /// <summary>
    /// A ref parameter carries the caller's StructSize in with the struct; failures also return a
    /// numeric error through the out parameter.
    /// </summary>
    [LibraryImport(Library, EntryPoint = "sd_console_query")]
    public static partial int QueryConsole(ref SdConsoleFacts facts, out uint error);

    [LibraryImport(Library, EntryPoint = "sd_console_start_app")]
    public static partial int StartConsoleApp(out uint processId, out uint error);

    [LibraryImport(Library, EntryPoint = "sd_session_close")]
    public static partial int SessionClose(nint engine, uint session);

    [LibraryImport(Library, EntryPoint = "sd_engine_query_encoders")]
    public static partial int QueryEncoders(nint engine, in SdLuid adapter,
        ref SdEncoderCaps caps);

    [LibraryImport(Library, EntryPoint = "sd_engine_query_encoders_on")]
    public static partial int QueryEncodersOn(nint engine, in SdLuid adapter,
        ref SdEncoderCaps caps);

    [LibraryImport(Library, EntryPoint = "sd_engine_probe_tiles")]
    public static partial int ProbeTiles(nint engine, in SdLuid adapter,
        ref SdTileProbe probe);

    [LibraryImport(Library, EntryPoint = "sd_engine_probe_scaled_encode")]
    public static partial int ProbeScaledEncode(nint engine,
        in SdScaleProbeParams parameters, ref SdScaleProbe probe);

    [LibraryImport(Library, EntryPoint = "sd_session_open")]
    public static partial int SessionOpen(nint engine, in SdSessionParams parameters,
        out uint session);

    [LibraryImport(Library, EntryPoint = "sd_control_queued")]
    public static partial int ControlQueued(nint engine, uint session,
        out uint queued);

    [LibraryImport(Library, EntryPoint = "sd_control_send")]
    public static unsafe partial int ControlSend(nint engine, uint session, ushort kind,
        byte* body, uint length);

    [LibraryImport(Library, EntryPoint = "sd_stream_start")]
    public static partial int StreamStart(nint engine, uint session,
        in SdStreamConfig config, out uint stream);

    [LibraryImport(Library, EntryPoint = "sd_stream_reconfigure")]
    public static partial int StreamReconfigure(nint engine, uint stream,
        in SdStreamConfig config);

    [LibraryImport(Library, EntryPoint = "sd_stream_request_picture")]
    public static partial int StreamRequestPicture(nint engine, uint stream);

    [LibraryImport(Library, EntryPoint = "sd_stream_tiles_received")]
    public static partial int StreamTilesReceived(nint engine, uint stream,
        uint generation, ulong sequence);

    [LibraryImport(Library, EntryPoint = "sd_stream_withdraw_tiles")]
    public static partial int StreamWithdrawTiles(nint engine, uint stream);

    /// <summary>
    /// The flag is a byte rather than bool, so no bool marshalling is needed; the caller passes 0
    /// or 1.
    /// </summary>
    [LibraryImport(Library, EntryPoint = "sd_stream_hold")]
    public static partial int StreamHold(nint engine, uint stream, byte held);

    [LibraryImport(Library, EntryPoint = "sd_stream_stop")]
    public static partial int StreamStop(nint engine, uint stream);

    [LibraryImport(Library, EntryPoint = "sd_stream_read_stats")]
    public static partial int StreamReadStats(nint engine, uint stream,
        ref SdStreamStats stats);

    [LibraryImport(Library, EntryPoint = "sd_speedtest_start")]
    public static partial int SpeedTestStart(nint engine, uint session,
        in SdSpeedTestParams parameters);

    [LibraryImport(Library, EntryPoint = "sd_speedtest_cancel")]
    public static partial int SpeedTestCancel(nint engine, uint session, uint testNumber);

    [LibraryImport(Library, EntryPoint = "sd_media_open")]
    public static partial int MediaOpen(nint engine, uint session,
        in SdMediaParams parameters, out uint media);

    [LibraryImport(Library, EntryPoint = "sd_media_read_stats")]
    public static partial int MediaReadStats(nint engine, uint media,
        ref SdMediaStats stats);

    [LibraryImport(Library, EntryPoint = "sd_media_set_sound_level")]
    public static partial int MediaSetSoundLevel(nint engine, uint media,
        in SdSoundLevel level);

    [LibraryImport(Library, EntryPoint = "sd_media_set_camera_clock_offset")]
    public static partial int MediaSetCameraClockOffset(nint engine, uint media,
        long displayToComputerNs);

    [LibraryImport(Library, EntryPoint = "sd_media_close")]
    public static partial int MediaClose(nint engine, uint media);

    [LibraryImport(Library, EntryPoint = "sd_files_open")]
    public static partial int FilesOpen(nint engine, uint session,
        in SdFilesParams parameters, out uint files);

    [LibraryImport(Library, EntryPoint = "sd_files_send")]
    public static unsafe partial int FilesSend(nint engine, uint files, ushort kind,
        byte* body, uint length);

    [LibraryImport(Library, EntryPoint = "sd_files_send_content")]
    public static unsafe partial int FilesSendContent(nint engine, uint files, uint request,
        ulong offset, byte* data, uint length);

    [LibraryImport(Library, EntryPoint = "sd_identity_key")]
    public static unsafe partial int IdentityKey(byte* seed, byte* key);

    public static class Log
    {
        public const uint Error = 1;
        public const uint Warning = 2;
        public const uint Info = 3;
    }

    /// <summary>
    /// Byte values match the CaptureSource enum numbers (0, 1, 2), so casting a CaptureSource to
    /// byte gives the value written here.
    /// </summary>
    public static class Capture
    {
        public const byte Own = 0;
        public const byte OwnThenHelper = 1;
        public const byte HelperOnly = 2;
    }

    public static class Latency
    {
        public const byte Low = 0;
        public const byte Regular = 1;
    }

    /// <summary>
    /// Native calls return 0 on success and a negative code on failure; other negative values may
    /// also come back.
    /// </summary>
    public static class Result
    {
        public const int Ok = 0;
        public const int InvalidArgument = -1;
        public const int NotFound = -3;
        public const int Busy = -5;
        public const int Closed = -6;
    }

    public static class Close
    {
        public const uint Local = 1;
        public const uint Peer = 2;
        public const uint Network = 3;
        public const uint Timeout = 4;
        public const uint Protocol = 5;
        public const uint EncryptionRequired = 6;
        public const uint IdentityMismatch = 7;
        public const uint SealFailed = 8;
        public const uint CaptureLost = 9;
        public const uint EncoderFailed = 10;
    }

    public static class Helper
    {
        public const uint CallerRefused = 1;
        public const uint NoConsole = 2;
        public const uint Unavailable = 3;
        public const uint OutputRefused = 4;
    }

    /// <summary>
    /// Event codes 1 to 14 are grouped separately from the file-transfer events, which start at 60.
    /// </summary>
    public static class EventType
    {
        public const uint ControlOpened = 1;
        public const uint ControlMessage = 2;
        public const uint SessionClosed = 3;
        public const uint StreamClosed = 4;
        public const uint SpeedTestDone = 5;
        public const uint Log = 6;
        public const uint MediaClosed = 7;
        public const uint CameraPictureNeeded = 8;
        public const uint TilesStopped = 9;
        public const uint ControlDrained = 10;
        public const uint CaptureBlocked = 11;
        public const uint HelperLive = 12;
        public const uint HelperFailed = 13;
        public const uint OutputNotPrimary = 14;
        public const uint FilesOpened = 60;
        public const uint FilesMessage = 61;
        public const uint FileContent = 62;
    }

    public static class Codec
    {
        public const byte Raw = 1;
        public const byte Hevc = 2;
        public const byte H264 = 3;
    }

    public static class Layout
    {
        public const byte Nv12VideoRange = 1;
        public const byte Bgra = 2;
    }

    /// <summary>
    /// These values are separate bits, so a flags field can combine them; for example 1 | 4 = 5 is
    /// HEVC hardware plus H.264 software.
    /// </summary>
    public static class Encoder
    {
        public const uint HevcHardware = 1;
        public const uint H264Hardware = 2;
        public const uint H264Software = 4;
    }

    public static class Seal
    {
        public const byte None = 0;
        public const byte ControlOnly = 1;
        public const byte All = 2;
    }

    public static class Tiles
    {
        public const byte None = 0;
        public const byte Overlay = 1;
        public const byte Whole = 2;
        public const byte OverlaySkip = 3;
        public const byte OverlayYielding = 4;
    }

    public static class Media
    {
        public const uint Sound = 3;
        public const uint Camera = 5;
    }

    public static class Probe
    {
        public const uint Measured = 1;
        public const uint Unsupported = 2;
        public const uint Transient = 3;
    }

    public static class IPv4Fallback
    {
        public const byte LinkLocalSilent = 1;
        public const byte LinkLocalFailed = 2;
    }

    /// <summary>
    /// Each constant belongs to its own colour field, so the same number, such as 1, has a
    /// different meaning in each field.
    /// </summary>
    public static class Colour
    {
        public const byte Unspecified = 0;
        public const byte PrimariesBt709 = 1;
        public const byte TransferSrgb = 2;
        public const byte MatrixBt709 = 1;
        public const byte ChromaLeft = 1;
    }

    public static class SpeedTest
    {
        public const uint Sent = 1;
        public const uint Cancelled = 2;
        public const uint Failed = 3;
    }
}

/// <summary>
/// The layout must match the native config exactly; OnEvent is an unmanaged Cdecl pointer that
/// receives an nint and a pointer to an SdEvent.
/// </summary>
internal unsafe struct SdEngineConfig
{
    public uint StructSize;
    public uint AbiVersion;
    public delegate* unmanaged[Cdecl]<nint, SdEvent*, void> OnEvent;
    public nint Context;
}

/// <summary>
/// Payload is untyped; what it points to depends on Type, so callers must check Type before casting
/// it.
/// </summary>
internal unsafe struct SdEvent
{
    public uint StructSize;
    public uint Type;
    public uint Session;
    public uint Handle;
    public void* Payload;
}

internal unsafe struct SdLog
{
    public uint Level;
    public uint Length;
    public byte* Text;
}

internal struct SdClosed
{
    public uint Reason;
    public int SystemError;
}

internal struct SdLuid
{
    public uint LowPart;
    public int HighPart;

    /// <summary>
    /// Splits the 64-bit LUID into two halves; for 0x0000_0001_8000_0002 this gives LowPart
    /// 0x80000002 and HighPart 1.
    /// </summary>
    public static SdLuid From(GpuAdapter adapter) =>
        new() { LowPart = (uint)adapter.Luid, HighPart = (int)(adapter.Luid >> 32) };

    /// <summary>
    /// LowPart is a uint, so widening it to long adds zeros rather than sign bits; the shifted
    /// HighPart fills the top 32 bits, which restores the value that From split.
    /// </summary>
    public readonly GpuAdapter ToAdapter() => new((long)HighPart << 32 | LowPart);
}

internal unsafe struct SdConsoleFacts
{
    public uint StructSize;
    public uint Session;
    /// <summary>
    /// Reserved pads the struct to 16 bytes so that LogonTime falls on an 8-byte boundary without
    /// hidden padding.
    /// </summary>
    public uint Locked;
    public uint Reserved;
    public long LogonTime;
    /// <summary>
    /// UTF-16 buffer of 192 chars (384 bytes) that the native query fills.
    /// </summary>
    public fixed char UserSid[192];
}

internal struct SdEncoderCaps
{
    public uint StructSize;
    /// <summary>
    /// A bit set built from the Encoder values; each width and height pair gives that codec's
    /// limits.
    /// </summary>
    public uint Flags;
    public uint HevcMaxWidth;
    public uint HevcMaxHeight;
    public uint H264MaxWidth;
    public uint H264MaxHeight;
    public SdLuid Adapter;
}

internal unsafe struct SdControlMessage
{
    /// <summary>
    /// Reserved pads Kind to 4 bytes, so ReceivedNs lands at offset 8 and Body at offset 16.
    /// </summary>
    public ushort Kind;
    public ushort Reserved;
    public uint Length;
    public ulong ReceivedNs;
    public byte* Body;
}

internal unsafe struct SdControlOpened
{
    public uint Sealed;
    public fixed byte DisplayInstallationId[16];
    public fixed byte DisplayIdentity[32];
    /// <summary>
    /// Its values match the IPv4Fallback constants.
    /// </summary>
    public byte IPv4Fallback;
}

internal unsafe struct SdFileContent
{
    public uint Request;
    public uint Length;
    public ulong Offset;
    public byte* Data;
}

internal unsafe struct SdFilesParams
{
    public uint StructSize;
    public uint Reserved;
    public fixed byte IdentitySeed[32];
    public fixed byte PinnedIdentity[32];
    /// <summary>
    /// A 0/1 flag that says whether PinnedIdentity holds a value; the seven reserved bytes bring
    /// the struct to 80 bytes (4+4+32+32+1+7), a multiple of 8.
    /// </summary>
    public byte HasPinnedIdentity;
    public fixed byte ReservedBytes[7];
}

internal unsafe struct SdMediaParams
{
    public uint StructSize;
    public uint Channel;
    public fixed byte DisplayInstallationId[16];
    /// <summary>
    /// The two trailing reserved words bring the struct to 32 bytes.
    /// </summary>
    public uint Reserved0;
    public uint Reserved1;
}

internal struct SdMediaStats
{
    public uint StructSize;
    public uint Reserved;
    public ulong Packets;
    public ulong Dropped;
    public ulong SilenceUs;
    public uint LatencyP50Us;
    public uint LatencyP95Us;
}

internal struct SdScaleProbe
{
    public uint StructSize;
    /// <summary>
    /// Outcome takes a Probe value; AddedP50Us is signed, so it can be negative.
    /// </summary>
    public uint Outcome;
    public uint ScaledP50Us;
    public int AddedP50Us;
}

internal unsafe struct SdScaleProbeParams
{
    public uint StructSize;
    public SdLuid Adapter;
    public uint SourceWidth;
    public uint SourceHeight;
    public uint Width;
    public uint Height;
    public uint FrameRateCap;
    public uint BitRate;
    /// <summary>
    /// Codec takes a Codec value; the three reserved bytes pad the struct from 33 to 36 bytes, a
    /// multiple of its 4-byte alignment.
    /// </summary>
    public byte Codec;
    public fixed byte Reserved[3];
}
