using System.Runtime.InteropServices;
using System.Runtime.InteropServices.Marshalling;

namespace ObdaRix.Infrastructure.Recording.Native;

// Media Foundation's interfaces (mfobjects.h, mfreadwrite.h, mfidl.h, strmif.h) in their method
// table order, each declared up to the last method called on it; IMFAttributes whole, since
// IMFMediaType and IMFSample continue its table.

/// <summary>IMFAttributes.</summary>
[GeneratedComInterface(StringMarshalling = StringMarshalling.Utf16), Guid("2CD2D921-C447-44A7-A13C-4ADABFC247E3")]
internal partial interface IMFAttributes
{
    /// <summary>
    /// Every method up to CopyAllItems is declared, even the unused ones, because the generator
    /// lays out the method table in declaration order. Dropping or reordering one would shift every
    /// later slot, including those of IMFMediaType and IMFSample.
    /// </summary>
    void GetItem(in Guid key, nint value);
    void GetItemType(in Guid key, out int type);
    void CompareItem(in Guid key, in PropVariant value, out int result);
    void Compare(IMFAttributes theirs, int matchType, out int result);
    void GetUINT32(in Guid key, out uint value);
    void GetUINT64(in Guid key, out ulong value);
    void GetDouble(in Guid key, out double value);
    void GetGUID(in Guid key, out Guid value);
    void GetStringLength(in Guid key, out uint length);
    void GetString(in Guid key, nint value, uint bufferSize, nint length);
    void GetAllocatedString(in Guid key, out nint value, out uint length);
    void GetBlobSize(in Guid key, out uint blobSize);
    void GetBlob(in Guid key, nint buffer, uint bufferSize, nint blobSize);
    void GetAllocatedBlob(in Guid key, out nint buffer, out uint size);
    void GetUnknown(in Guid key, in Guid interfaceId, out nint unknown);
    void SetItem(in Guid key, in PropVariant value);
    void DeleteItem(in Guid key);
    void DeleteAllItems();
    void SetUINT32(in Guid key, uint value);
    void SetUINT64(in Guid key, ulong value);
    void SetDouble(in Guid key, double value);
    void SetGUID(in Guid key, in Guid value);
    void SetString(in Guid key, string value);
    void SetBlob(in Guid key, nint buffer, uint bufferSize);
    void SetUnknown(in Guid key, nint unknown);
    void LockStore();
    void UnlockStore();
    void GetCount(out uint count);
    void GetItemByIndex(uint index, out Guid key, nint value);
    void CopyAllItems(IMFAttributes destination);
}

/// <summary>IMFMediaType: nothing past IMFAttributes is called on it.</summary>
[GeneratedComInterface(StringMarshalling = StringMarshalling.Utf16), Guid("44AE0FA8-EA31-4109-8D2E-4CAE4997C555")]
internal partial interface IMFMediaType : IMFAttributes
{
}

/// <summary>IMFMediaBuffer.</summary>
[GeneratedComInterface, Guid("045FA593-8799-42B8-BC8D-8968C6453507")]
internal partial interface IMFMediaBuffer
{
    /// <summary>
    /// The pointer stays valid only until the matching Unlock, and every Lock needs one.
    /// </summary>
    void Lock(out nint buffer, out uint maxLength, out uint currentLength);
    void Unlock();
    void GetCurrentLength(out uint currentLength);
    void SetCurrentLength(uint currentLength);
}

/// <summary>IMF2DBuffer.</summary>
[GeneratedComInterface, Guid("7DC9D5F9-9ED9-44EC-9BBF-0600BB589FBB")]
internal partial interface IMF2DBuffer
{
    /// <summary>
    /// The pitch is an int because it is negative for a bottom-up image, with scanline0 then
    /// pointing at the top row.
    /// </summary>
    void Lock2D(out nint scanline0, out int pitch);
    void Unlock2D();
    void GetScanline0AndPitch(out nint scanline0, out int pitch);
    void IsContiguousFormat(out int isContiguous);
    void GetContiguousLength(out uint length);
}

/// <summary>IMFDXGIBuffer.</summary>
[GeneratedComInterface, Guid("E7174CFA-1C9E-48B1-8866-626226BFC258")]
internal partial interface IMFDXGIBuffer
{
    /// <summary>
    /// The resource comes back with a reference the caller must release.
    /// </summary>
    void GetResource(in Guid interfaceId, out nint resource);
    void GetSubresourceIndex(out uint index);
}

/// <summary>IMFSample.</summary>
[GeneratedComInterface(StringMarshalling = StringMarshalling.Utf16), Guid("C40A00F2-B93A-4D80-AE8C-5A1C634F58E4")]
internal partial interface IMFSample : IMFAttributes
{
    /// <summary>
    /// These follow the 30 IMFAttributes methods, so with IUnknown's three before them
    /// GetSampleFlags sits in slot 33 of the table.
    /// </summary>
    void GetSampleFlags(out uint flags);
    void SetSampleFlags(uint flags);
    /// <summary>
    /// Sample times and durations are in 100-nanosecond units, so one second is 10,000,000.
    /// </summary>
    void GetSampleTime(out long time);
    void SetSampleTime(long time);
    void GetSampleDuration(out long duration);
    void SetSampleDuration(long duration);
    void GetBufferCount(out uint count);
    void GetBufferByIndex(uint index, out nint buffer);
    void ConvertToContiguousBuffer(out nint buffer);
    void AddBuffer(IMFMediaBuffer buffer);
}

/// <summary>IMFSinkWriter.</summary>
[GeneratedComInterface, Guid("3137F1CD-FE5E-4805-A5D8-FB477448CB3D")]
internal partial interface IMFSinkWriter
{
    /// <summary>
    /// Later calls on the writer name the stream by the index returned here.
    /// </summary>
    void AddStream(IMFMediaType targetMediaType, out uint streamIndex);
    void SetInputMediaType(uint streamIndex, IMFMediaType inputMediaType, IMFAttributes? encodingParameters);
    void BeginWriting();
    void WriteSample(uint streamIndex, IMFSample sample);
    void SendStreamTick(uint streamIndex, long timestamp);
    void PlaceMarker(uint streamIndex, nint context);
    void NotifyEndOfSegment(uint streamIndex);
    void Flush(uint streamIndex);

    /// <summary>IMFSinkWriter::Finalize, under a name that does not stand for a destructor.</summary>
    void FinishFile();

    /// <summary>
    /// The HRESULT is returned instead of thrown, so a stream without the service shows up as a
    /// value rather than an exception.
    /// </summary>
    [PreserveSig]
    int GetServiceForStream(uint streamIndex, in Guid service, in Guid interfaceId, out nint instance);
}

/// <summary>IMFSourceReader.</summary>
[GeneratedComInterface, Guid("70AE66F2-C809-4E4F-8915-BDCB406B7993")]
internal partial interface IMFSourceReader
{
    void GetStreamSelection(uint streamIndex, out int selected);
    void SetStreamSelection(uint streamIndex, int selected);
    /// <summary>
    /// Asking past the last native type fails, which here throws. The media type returned is a
    /// reference the caller releases.
    /// </summary>
    void GetNativeMediaType(uint streamIndex, uint mediaTypeIndex, out nint mediaType);
    void GetCurrentMediaType(uint streamIndex, out nint mediaType);
    /// <summary>
    /// The reserved argument is passed as zero.
    /// </summary>
    void SetCurrentMediaType(uint streamIndex, nint reserved, IMFMediaType mediaType);
    void SetCurrentPosition(in Guid timeFormat, in PropVariant position);
    /// <summary>
    /// The sample can be 0, for example at the end of the stream, so streamFlags has to be checked
    /// before the sample is used.
    /// </summary>
    void ReadSample(uint streamIndex, uint controlFlags, out uint actualStreamIndex, out uint streamFlags,
        out long timestamp, out nint sample);
}

/// <summary>IMFVideoSampleAllocator.</summary>
[GeneratedComInterface, Guid("86CBC910-E533-4751-8E3B-F19B5B806A03")]
internal partial interface IMFVideoSampleAllocator
{
    void SetDirectXManager(nint manager);
    void UninitializeSampleAllocator();
    void InitializeSampleAllocator(uint requestedFrames, IMFMediaType mediaType);

    /// <summary>
    /// When no sample is free the call fails, and the caller gets that code back as a value rather
    /// than as an exception.
    /// </summary>
    [PreserveSig]
    int AllocateSample(out nint sample);
}

/// <summary>IMFVideoSampleAllocatorEx.</summary>
[GeneratedComInterface, Guid("545B3A48-3283-4F62-866F-A62D8F598F9F")]
internal partial interface IMFVideoSampleAllocatorEx : IMFVideoSampleAllocator
{
    void InitializeSampleAllocatorEx(uint initialSamples, uint maximumSamples, IMFAttributes attributes,
        IMFMediaType mediaType);
}

/// <summary>ICodecAPI: values are VARIANTs.</summary>
[GeneratedComInterface, Guid("901DB4C7-31CE-41A2-85DC-8FA0BF41B8DA")]
internal partial interface ICodecAPI
{
    /// <summary>
    /// The call returns 0 (S_OK) when the encoder supports the property. Any other code is
    /// returned, not thrown.
    /// </summary>
    [PreserveSig]
    int IsSupported(in Guid api);

    [PreserveSig]
    int IsModifiable(in Guid api);

    /// <summary>
    /// These nint arguments point at VARIANTs the caller supplies and must clear afterwards.
    /// </summary>
    void GetParameterRange(in Guid api, nint minimum, nint maximum, nint step);
    void GetParameterValues(in Guid api, out nint values, out uint count);
    void GetDefaultValue(in Guid api, nint value);
    void GetValue(in Guid api, nint value);
    void SetValue(in Guid api, in PropVariant value);
}
