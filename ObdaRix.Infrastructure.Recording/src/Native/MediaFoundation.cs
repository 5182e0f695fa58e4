using System.Runtime.InteropServices;
using ObdaRix.Domain;
using ObdaRix.Infrastructure.Interop;

namespace ObdaRix.Infrastructure.Recording.Native;

/// <summary>
/// Media Foundation's functions (mfapi.h, mfreadwrite.h, mfidl.h) and the attribute and format
/// GUIDs the recording uses, with the few media types it makes: H.264 video from NV12 frames, and
/// 48 kHz stereo sound, AAC in the file and 16-bit PCM handed to it.
/// </summary>
internal static partial class MediaFoundation
{
    /// <summary>MF_VERSION (MF_SDK_VERSION 0x0002, MF_API_VERSION 0x0070) and MFSTARTUP_FULL.</summary>
    private const uint Version = 0x00020070, FullStartup = 0;

    /// <summary>MFVideoInterlace_Progressive.</summary>
    private const uint Progressive = 2;

    /// <summary>AAC at 192 kbit/s, one of the rates the AAC encoder takes.</summary>
    private const uint AacBytesPerSecond = 24_000;

    /// <summary>MF_READWRITE_ENABLE_HARDWARE_TRANSFORMS.</summary>
    public static readonly Guid HardwareTransforms = new("A634A91C-822B-41B9-A494-4DE4643612B0");

    /// <summary>MF_SINK_WRITER_D3D_MANAGER.</summary>
    public static readonly Guid SinkWriterDeviceManager = new("EC822DA2-E1E9-4B29-A0D8-563C719F5269");

    /// <summary>MF_SOURCE_READER_ENABLE_ADVANCED_VIDEO_PROCESSING.</summary>
    public static readonly Guid AdvancedVideoProcessing = new("0F81DA2C-B537-4672-A8B2-A681B17307A3");

    /// <summary>MF_SA_D3D11_BINDFLAGS.</summary>
    public static readonly Guid AllocatorBindFlags = new("EACF97AD-065C-4408-BEE3-FDCBFD128BE2");

    /// <summary>CODECAPI_AVEncMPVGOPSize.</summary>
    public static readonly Guid GopSize = new("95F31B26-95A4-41AA-9303-246A7FC6EEF1");

    /// <summary>CODECAPI_AVEncVideoForceKeyFrame.</summary>
    public static readonly Guid ForceKeyFrame = new("398C1B98-8353-475A-9EF2-8F265D260345");

    /// <summary>MF_MT_FRAME_SIZE: width in the high 32 bits, height in the low.</summary>
    public static readonly Guid FrameSize = new("1652C33D-D6B2-4012-B834-72030849A37D");

    /// <summary>MF_MT_DEFAULT_STRIDE.</summary>
    public static readonly Guid DefaultStride = new("644B4E48-1E02-4516-B0EB-C01CA9D49AC6");

    /// <summary>MFMediaType_Video.</summary>
    public static readonly Guid Video = new("73646976-0000-0010-8000-00AA00389B71");

    /// <summary>MFVideoFormat_NV12.</summary>
    public static readonly Guid Nv12 = new("3231564E-0000-0010-8000-00AA00389B71");

    /// <summary>MFVideoFormat_RGB32.</summary>
    public static readonly Guid Rgb32 = new("00000016-0000-0010-8000-00AA00389B71");

    /// <summary>MF_MT_MAJOR_TYPE and MF_MT_SUBTYPE.</summary>
    private static readonly Guid MajorType = new("48EBA18E-F8C9-4687-BF11-0A74C9F96A8F"), Subtype = new("F7E34C9A-42E8-4714-B74B-CB29D72C35E5");

    /// <summary>MF_MT_FRAME_RATE, MF_MT_PIXEL_ASPECT_RATIO, MF_MT_INTERLACE_MODE and MF_MT_AVG_BITRATE.</summary>
    private static readonly Guid FrameRate = new("C459A2E8-3D2C-4E44-B132-FEE5156C7BB0"),
        PixelAspectRatio = new("C6376A1E-8D0A-4027-BE45-6D9A0AD39BB6"),
        InterlaceMode = new("E2724BB8-E676-4806-B4B2-A8D6EFB44CCD"),
        AverageBitRate = new("20332624-FB0D-4D9E-BD0D-CBF6786C102E");

    /// <summary>MF_MT_AUDIO_SAMPLES_PER_SECOND, _NUM_CHANNELS, _BITS_PER_SAMPLE, _BLOCK_ALIGNMENT and _AVG_BYTES_PER_SECOND.</summary>
    private static readonly Guid SamplesPerSecond = new("5FAEEAE7-0290-4C31-9E8A-C534F68D9DBA"),
        ChannelCount = new("37E48BF5-645E-4C5B-89DE-ADA9E29B696A"),
        BitsPerSample = new("F2DEB57F-40FA-4764-AA33-ED4F2D1FF669"),
        BlockAlignment = new("322DE230-9EEB-43BD-AB7A-FF412251541D"),
        AverageBytesPerSecond = new("1AAB75C8-CFEF-451C-AB95-AC034B8E1731");

    /// <summary>MFMediaType_Audio, MFVideoFormat_H264, MFAudioFormat_PCM and MFAudioFormat_AAC.</summary>
    private static readonly Guid Audio = new("73647561-0000-0010-8000-00AA00389B71"),
        H264 = new("34363248-0000-0010-8000-00AA00389B71"),
        Pcm = new("00000001-0000-0010-8000-00AA00389B71"),
        Aac = new("00001610-0000-0010-8000-00AA00389B71");

    /// <summary>Media Foundation is started once for the process and left running.</summary>
    private static readonly Lazy<int> Started = new(() => MFStartup(Version, FullStartup));

    public static void Start() => Marshal.ThrowExceptionForHR(Started.Value);

    public static Owned<IMFAttributes> Attributes()
    {
        Marshal.ThrowExceptionForHR(MFCreateAttributes(out nint attributes, 4));
        return ComObjects.Take<IMFAttributes>(attributes);
    }

    /// <summary>A DXGI device manager over the device; the reference is the caller's to release.</summary>
    public static unsafe nint DeviceManager(nint device)
    {
        Marshal.ThrowExceptionForHR(MFCreateDXGIDeviceManager(out uint resetToken, out nint manager));
        // IMFDXGIDeviceManager::ResetDevice, after IUnknown's three methods, CloseDeviceHandle,
        // GetVideoService, LockDevice and OpenDeviceHandle.
        int result = ((delegate* unmanaged[Stdcall]<nint, nint, uint, int>)Direct3DDevices.Slot(manager, 7))(manager, device, resetToken);
        if (result < 0)
        {
            Marshal.Release(manager);
            Marshal.ThrowExceptionForHR(result);
        }

        return manager;
    }

    public static Owned<IMFSinkWriter> SinkWriter(string file, IMFAttributes attributes)
    {
        Marshal.ThrowExceptionForHR(MFCreateSinkWriterFromURL(file, 0, attributes, out nint writer));
        return ComObjects.Take<IMFSinkWriter>(writer);
    }

    public static Owned<IMFSourceReader> SourceReader(string file, IMFAttributes attributes)
    {
        Marshal.ThrowExceptionForHR(MFCreateSourceReaderFromURL(file, attributes, out nint reader));
        return ComObjects.Take<IMFSourceReader>(reader);
    }

    public static Owned<IMFMediaType> MediaType(Guid major, Guid subtype)
    {
        Marshal.ThrowExceptionForHR(MFCreateMediaType(out nint created));
        var type = ComObjects.Take<IMFMediaType>(created);
        try
        {
            type.Value.SetGUID(MajorType, major);
            type.Value.SetGUID(Subtype, subtype);
            return type;
        }
        catch
        {
            type.Dispose();
            throw;
        }
    }

    /// <summary>Progressive video of square pixels at the size and whole frame rate given.</summary>
    public static Owned<IMFMediaType> VideoType(Guid subtype, PixelSize size, int framesPerSecond)
    {
        var type = MediaType(Video, subtype);
        try
        {
            type.Value.SetUINT64(FrameSize, Pack((uint)size.Width, (uint)size.Height));
            type.Value.SetUINT64(FrameRate, Pack((uint)framesPerSecond, 1));
            type.Value.SetUINT64(PixelAspectRatio, Pack(1, 1));
            type.Value.SetUINT32(InterlaceMode, Progressive);
            return type;
        }
        catch
        {
            type.Dispose();
            throw;
        }
    }

    /// <summary>H.264 at the plan's size, rate and bit rate.</summary>
    public static Owned<IMFMediaType> H264Type(RecordingPlan plan)
    {
        var type = VideoType(H264, plan.Output, plan.Rate.FramesPerSecond);
        try
        {
            type.Value.SetUINT32(AverageBitRate, (uint)Math.Clamp(plan.BitRate.BitsPerSecond, 0, uint.MaxValue));
            return type;
        }
        catch
        {
            type.Dispose();
            throw;
        }
    }

    /// <summary>The recording's sound: stored as AAC in the file, or handed over as 16-bit PCM.</summary>
    public static Owned<IMFMediaType> SoundType(bool stored)
    {
        var type = MediaType(Audio, stored ? Aac : Pcm);
        try
        {
            const uint BlockBytes = SoundMix.Channels * SoundMix.BitsPerSample / 8;
            type.Value.SetUINT32(SamplesPerSecond, SoundMix.Rate);
            type.Value.SetUINT32(ChannelCount, SoundMix.Channels);
            type.Value.SetUINT32(BitsPerSample, SoundMix.BitsPerSample);
            if (stored)
            {
                type.Value.SetUINT32(AverageBytesPerSecond, AacBytesPerSecond);
            }
            else
            {
                type.Value.SetUINT32(BlockAlignment, BlockBytes);
                type.Value.SetUINT32(AverageBytesPerSecond, SoundMix.Rate * BlockBytes);
            }

            return type;
        }
        catch
        {
            type.Dispose();
            throw;
        }
    }

    public static Owned<IMFMediaBuffer> MemoryBuffer(int bytes)
    {
        Marshal.ThrowExceptionForHR(MFCreateMemoryBuffer((uint)bytes, out nint buffer));
        return ComObjects.Take<IMFMediaBuffer>(buffer);
    }

    public static Owned<IMFSample> Sample()
    {
        Marshal.ThrowExceptionForHR(MFCreateSample(out nint sample));
        return ComObjects.Take<IMFSample>(sample);
    }

    public static Owned<IMFVideoSampleAllocatorEx> SampleAllocator()
    {
        Marshal.ThrowExceptionForHR(MFCreateVideoSampleAllocatorEx(typeof(IMFVideoSampleAllocatorEx).GUID, out nint allocator));
        return ComObjects.Take<IMFVideoSampleAllocatorEx>(allocator);
    }

    /// <summary>Two 32-bit values as one 64-bit attribute, the first in the high half (MFSetAttribute2UINT32asUINT64).</summary>
    public static ulong Pack(uint high, uint low) => (ulong)high << 32 | low;

    /// <summary>A packed size as its width and height.</summary>
    public static (int Width, int Height) Unpack(ulong packed) => ((int)(packed >> 32), (int)(uint)packed);

    [LibraryImport("mfplat.dll")]
    private static partial int MFStartup(uint version, uint flags);

    [LibraryImport("mfplat.dll")]
    private static partial int MFCreateAttributes(out nint attributes, uint initialSize);

    [LibraryImport("mfplat.dll")]
    private static partial int MFCreateDXGIDeviceManager(out uint resetToken, out nint deviceManager);

    [LibraryImport("mfplat.dll")]
    private static partial int MFCreateMediaType(out nint mediaType);

    [LibraryImport("mfplat.dll")]
    private static partial int MFCreateMemoryBuffer(uint maxLength, out nint buffer);

    [LibraryImport("mfplat.dll")]
    private static partial int MFCreateSample(out nint sample);

    [LibraryImport("mfplat.dll")]
    private static partial int MFCreateVideoSampleAllocatorEx(in Guid interfaceId, out nint sampleAllocator);

    [LibraryImport("mfreadwrite.dll", StringMarshalling = StringMarshalling.Utf16)]
    private static partial int MFCreateSinkWriterFromURL(string outputUrl, nint byteStream, IMFAttributes? attributes, out nint sinkWriter);

    [LibraryImport("mfreadwrite.dll", StringMarshalling = StringMarshalling.Utf16)]
    private static partial int MFCreateSourceReaderFromURL(string url, IMFAttributes? attributes, out nint sourceReader);
}
