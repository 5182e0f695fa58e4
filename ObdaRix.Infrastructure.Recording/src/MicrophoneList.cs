using System.Runtime.InteropServices;
using System.Runtime.InteropServices.Marshalling;
using ObdaRix.Application;
using ObdaRix.Infrastructure.Interop;
using ObdaRix.Infrastructure.Recording.Native;

namespace ObdaRix.Infrastructure.Recording;

/// <summary>
/// The microphones a recording can take its sound from: the active capture endpoints, by
/// their Core Audio id and the name Windows shows. Says when one comes or goes.
/// </summary>
public sealed partial class MicrophoneList : IMicrophoneList, IDisposable
{
    /// <summary>STGM_READ.</summary>
    private const uint ReadOnly = 0;
    /// <summary>VT_LPWSTR.</summary>
    private const ushort WideString = 31;

    private readonly IMMDeviceEnumerator devices = ComObjects.Create<IMMDeviceEnumerator>(in CoreAudio.DeviceEnumeratorClass);
    private readonly Watcher watcher;

    public MicrophoneList()
    {
        watcher = new Watcher(() => Changed?.Invoke());
        devices.RegisterEndpointNotificationCallback(watcher);
    }

    /// <summary>Raised on a Core Audio thread.</summary>
    public event Action? Changed;

    public IReadOnlyList<MicrophoneSource> Sources()
    {
        devices.EnumAudioEndpoints(CoreAudio.Capture, CoreAudio.DeviceStateActive, out nint found);
        using Owned<IMMDeviceCollection> collection = ComObjects.Take<IMMDeviceCollection>(found);
        collection.Value.GetCount(out uint count);
        var sources = new List<MicrophoneSource>();
        for (uint index = 0; index < count; index++)
        {
            collection.Value.Item(index, out nint item);
            using Owned<IMMDevice> device = ComObjects.Take<IMMDevice>(item);
            string id = Id(device.Value);
            // A device with no name of its own is listed under its id.
            sources.Add(new MicrophoneSource(id, Name(device.Value) ?? id));
        }

        return sources;
    }

    public void Dispose() => devices.UnregisterEndpointNotificationCallback(watcher);

    private static string Id(IMMDevice device)
    {
        device.GetId(out nint text);
        try
        {
            return Marshal.PtrToStringUni(text) ?? "";
        }
        finally
        {
            Marshal.FreeCoTaskMem(text);
        }
    }

    private static string? Name(IMMDevice device)
    {
        device.OpenPropertyStore(ReadOnly, out nint raw);
        using Owned<IPropertyStore> store = ComObjects.Take<IPropertyStore>(raw);
        store.Value.GetValue(in CoreAudio.FriendlyName, out PropVariant value);
        try
        {
            return value.Type == WideString && Marshal.PtrToStringUni(value.Value) is { Length: > 0 } name ? name : null;
        }
        finally
        {
            PropVariantClear(ref value);
        }
    }

    [LibraryImport("ole32.dll")]
    private static partial int PropVariantClear(ref PropVariant value);

    /// <summary>Core Audio's callback: a capture device added, removed or switched on or off.</summary>
    [GeneratedComClass]
    private sealed partial class Watcher(Action changed) : IMMNotificationClient
    {
        public void OnDeviceStateChanged(string deviceId, uint newState) => changed();

        public void OnDeviceAdded(string deviceId) => changed();

        public void OnDeviceRemoved(string deviceId) => changed();

        public void OnDefaultDeviceChanged(int flow, int role, string? defaultDeviceId)
        {
        }

        public void OnPropertyValueChanged(string deviceId, PropertyKey key)
        {
        }
    }
}
