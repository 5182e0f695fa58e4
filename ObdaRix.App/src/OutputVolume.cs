using System.Runtime.InteropServices;
using System.Runtime.InteropServices.Marshalling;
using ObdaRix.Application;
using ObdaRix.Infrastructure.Interop;
using ObdaRix.Infrastructure.Recording.Native;

namespace ObdaRix.App;

/// <summary>
/// The volume of the speakers Windows plays on by default (Core Audio's endpoint volume): read,
/// written, and followed as it changes or as another device becomes the default.
/// </summary>
internal sealed partial class OutputVolume(ILog log) : IOutputVolume
{
    /// <summary>ENDPOINT_HARDWARE_SUPPORT_VOLUME: the device itself applies the volume.</summary>
    private const uint HardwareVolume = 0x1;

    private static readonly Guid EndpointVolumeId = typeof(IAudioEndpointVolume).GUID;

    private readonly IMMDeviceEnumerator devices = ComObjects.Create<IMMDeviceEnumerator>(in CoreAudio.DeviceEnumeratorClass);

    /// <summary>
    /// Null without a default output. The loopback gain is how much the volume scales what a
    /// loopback capture records: the level in amplitude when Windows applies the volume, none when
    /// the device applies it after the capture.
    /// </summary>
    public VolumeReading? Read()
    {
        try
        {
            using var endpoint = Default();
            endpoint.Value.GetMasterVolumeLevelScalar(out var level);
            endpoint.Value.GetMasterVolumeLevel(out var decibels);
            endpoint.Value.GetMute(out var muted);
            endpoint.Value.QueryHardwareSupport(out var hardware);

            return new VolumeReading(
                new VolumeState(level, muted),
                (hardware & HardwareVolume) != 0 ? 1d : Math.Pow(10, decibels / 20d));
        }
        catch (COMException failure)
        {
            log.Write(LogLevel.Debug, "sound", $"The output volume could not be read (0x{failure.HResult:X8})");

            return null;
        }
    }

    public bool Write(VolumeState state)
    {
        try
        {
            using var endpoint = Default();
            endpoint.Value.SetMasterVolumeLevelScalar((float)Math.Clamp(state.Level, 0d, 1d), Guid.Empty);
            endpoint.Value.SetMute(state.IsMuted, Guid.Empty);

            return true;
        }
        catch (COMException failure)
        {
            log.Write(LogLevel.Warning, "sound", $"The output volume could not be set (0x{failure.HResult:X8})");

            return false;
        }
    }

    public IDisposable Watch(IOutputVolumeListener listener) => new Watcher(this, listener);

    /// <summary>The default output's volume control; throws when there is no default output.</summary>
    private Owned<IAudioEndpointVolume> Default()
    {
        devices.GetDefaultAudioEndpoint(CoreAudio.Render, CoreAudio.Console, out var raw);
        using var device = ComObjects.Take<IMMDevice>(raw);
        device.Value.Activate(in EndpointVolumeId, CoreAudio.AllContexts, 0, out var volume);

        return ComObjects.Take<IAudioEndpointVolume>(volume);
    }

    /// <summary>
    /// Follows the default output's volume, and moves to the new default output when it changes.
    /// Core Audio calls it on threads of its own.
    /// </summary>
    [GeneratedComClass]
    private sealed partial class Watcher : IAudioEndpointVolumeCallback, IMMNotificationClient, IDisposable
    {
        private readonly OutputVolume owner;
        private readonly IOutputVolumeListener listener;
        private readonly Lock gate = new();
        private Owned<IAudioEndpointVolume> followed;
        private bool isDisposed;

        public Watcher(OutputVolume owner, IOutputVolumeListener listener)
        {
            this.owner = owner;
            this.listener = listener;
            Follow();
            owner.devices.RegisterEndpointNotificationCallback(this);
        }

        public void OnNotify(nint notifyData) => listener.Changed(owner.Read());

        public void OnDefaultDeviceChanged(int flow, int role, string? defaultDeviceId)
        {
            if (flow != CoreAudio.Render || role != CoreAudio.Console)
            {
                return;
            }

            Follow();
            listener.Changed(owner.Read());
        }

        public void OnDeviceStateChanged(string deviceId, uint newState)
        {
        }

        public void OnDeviceAdded(string deviceId)
        {
        }

        public void OnDeviceRemoved(string deviceId)
        {
        }

        public void OnPropertyValueChanged(string deviceId, PropertyKey key)
        {
        }

        public void Dispose()
        {
            owner.devices.UnregisterEndpointNotificationCallback(this);
            using (gate.EnterScope())
            {
                isDisposed = true;
                Drop();
            }
        }

        private void Follow()
        {
            using (gate.EnterScope())
            {
                if (isDisposed)
                {
                    return;
                }

                Drop();
                try
                {
                    followed = owner.Default();
                    followed.Value.RegisterControlChangeNotify(this);
                }
                catch (COMException)
                {
                    // No default output for now: the next default that comes is followed.
                    followed.Dispose();
                    followed = default;
                }
            }
        }

        private void Drop()
        {
            if (followed.Value is { } volume)
            {
                volume.UnregisterControlChangeNotify(this);
            }

            followed.Dispose();
            followed = default;
        }
    }
}

/// <summary>IAudioEndpointVolume (endpointvolume.h).</summary>
[GeneratedComInterface, Guid("5CDF2C82-841E-4546-9722-0CF74078229A")]
internal partial interface IAudioEndpointVolume
{
    void RegisterControlChangeNotify(IAudioEndpointVolumeCallback notify);
    void UnregisterControlChangeNotify(IAudioEndpointVolumeCallback notify);
    void GetChannelCount(out uint channelCount);
    void SetMasterVolumeLevel(float levelDecibels, in Guid eventContext);
    void SetMasterVolumeLevelScalar(float level, in Guid eventContext);
    void GetMasterVolumeLevel(out float levelDecibels);
    void GetMasterVolumeLevelScalar(out float level);
    void SetChannelVolumeLevel(uint channel, float levelDecibels, in Guid eventContext);
    void SetChannelVolumeLevelScalar(uint channel, float level, in Guid eventContext);
    void GetChannelVolumeLevel(uint channel, out float levelDecibels);
    void GetChannelVolumeLevelScalar(uint channel, out float level);
    void SetMute([MarshalAs(UnmanagedType.Bool)] bool mute, in Guid eventContext);
    void GetMute([MarshalAs(UnmanagedType.Bool)] out bool mute);
    void GetVolumeStepInfo(out uint step, out uint stepCount);
    void VolumeStepUp(in Guid eventContext);
    void VolumeStepDown(in Guid eventContext);
    void QueryHardwareSupport(out uint hardwareSupportMask);
    void GetVolumeRange(out float minDecibels, out float maxDecibels, out float incrementDecibels);
}

/// <summary>IAudioEndpointVolumeCallback (endpointvolume.h).</summary>
[GeneratedComInterface, Guid("657804FA-D6AD-4496-8A60-352752AF4F89")]
internal partial interface IAudioEndpointVolumeCallback
{
    void OnNotify(nint notifyData);
}
