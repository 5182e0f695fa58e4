using System.Runtime.InteropServices;
using ObdaRix.Application;
using ObdaRix.Infrastructure.Interop;
using ObdaRix.Infrastructure.Recording.Native;
using Windows.Security.Authorization.AppCapabilityAccess;

namespace ObdaRix.Infrastructure.Recording;

/// <summary>
/// The take's sound: the microphone, the computer's own output (captured as loopback), or
/// both mixed, read off Core Audio every few milliseconds and handed to the writer in order,
/// on the take's clock.
/// </summary>
internal sealed class SoundCapture : IDisposable
{
    private static readonly TimeSpan Poll = TimeSpan.FromMilliseconds(10);
    /// <summary>The buffer asked of Windows for each endpoint.</summary>
    private static readonly long BufferLength = TimeSpan.FromMilliseconds(200).Ticks;
    /// <summary>
    /// The mix is handed on only up to this long ago, so that a packet still on its way lands
    /// in it rather than after it.
    /// </summary>
    private static readonly long Slack = TimeSpan.FromMilliseconds(100).Ticks;

    private readonly RecordingWriter writer;
    private readonly long start;
    private readonly ILog log;
    private readonly List<Endpoint> endpoints = [];
    private readonly SoundMix mix;
    private readonly Lock gate = new();
    private readonly ManualResetEventSlim stopping = new();
    private readonly Thread thread;

    /// <param name="microphoneId">The capture endpoint's id; empty takes the default microphone.</param>
    /// <param name="start">The take's start on the performance counter, in 100 ns ticks.</param>
    public SoundCapture(bool microphone, string? microphoneId, bool computerSound,
        RecordingWriter writer, long start, ILog log)
    {
        this.writer = writer;
        this.start = start;
        this.log = log;
        try
        {
            var devices = ComObjects.Create<IMMDeviceEnumerator>(in CoreAudio.DeviceEnumeratorClass);
            if (microphone)
            {
                nint device;
                if (string.IsNullOrEmpty(microphoneId))
                    devices.GetDefaultAudioEndpoint(CoreAudio.Capture, CoreAudio.Console, out device);
                else
                    devices.GetDevice(microphoneId, out device);
                endpoints.Add(Endpoint.Open(device, loopback: false, "the microphone"));
            }

            if (computerSound)
            {
                devices.GetDefaultAudioEndpoint(CoreAudio.Render, CoreAudio.Console, out nint device);
                endpoints.Add(Endpoint.Open(device, loopback: true, "the computer's sound"));
            }
        }
        catch
        {
            foreach (Endpoint endpoint in endpoints) endpoint.Dispose();
            throw;
        }

        mix = new SoundMix(endpoints.Count);
        thread = new Thread(Run) { IsBackground = true, Name = "Recording sound" };
        thread.Start();
    }

    /// <summary>Whether Windows lets this app use the microphone.</summary>
    public static bool MicrophoneAllowed() =>
        AppCapability.Create("microphone").CheckAccess() == AppCapabilityAccessStatus.Allowed;

    /// <summary>Takes in what is left and hands the mix on up to <paramref name="now"/>, on the take's clock.</summary>
    public void Stop(long now)
    {
        stopping.Set();
        thread.Join();
        using (gate.EnterScope())
        {
            Drain();
            HandOn(now);
            foreach (Endpoint endpoint in endpoints) endpoint.Stop();
        }
    }

    public void Dispose()
    {
        stopping.Set();
        if (thread.IsAlive) thread.Join();
        foreach (Endpoint endpoint in endpoints) endpoint.Dispose();
        stopping.Dispose();
    }

    private void Run()
    {
        while (!stopping.Wait(Poll))
        {
            using (gate.EnterScope())
            {
                Drain();
                HandOn(QpcClock.Now - start - Slack);
            }
        }
    }

    /// <summary>Every packet waiting at each endpoint, into the mix at the frame its stamp says.</summary>
    private unsafe void Drain()
    {
        for (int source = 0; source < endpoints.Count; source++)
        {
            Endpoint endpoint = endpoints[source];
            if (endpoint.Lost) continue;
            while (true)
            {
                nint data = 0;
                uint frames = 0, flags = 0;
                ulong stamp = 0;
                int result = endpoint.Capture.GetNextPacketSize(out uint waiting);
                if (result >= 0 && waiting == 0) break;
                if (result >= 0)
                    result = endpoint.Capture.GetBuffer(out data, out frames, out flags, out _, out stamp);
                if (result == CoreAudio.BufferEmpty) break;
                if (result < 0)
                {
                    // An endpoint that went away (unplugged, or its format changed) leaves silence
                    // behind; the take goes on with the rest.
                    endpoint.Lost = true;
                    log.Write(LogLevel.Warning, ScreenRecordings.LogCategory,
                        $"{endpoint.Name} stopped giving sound: 0x{result:X8}");
                    break;
                }

                long at = SoundMix.FrameAt(TimeSpan.FromTicks((long)stamp - start));
                int samples = (int)frames * SoundMix.Channels;
                if ((flags & CoreAudio.Silent) != 0)
                    mix.Add(source, new short[samples], at);
                else
                    mix.Add(source, new ReadOnlySpan<short>((void*)data, samples), at);
                endpoint.Capture.ReleaseBuffer(frames);
            }
        }
    }

    /// <summary>The mix up to <paramref name="until"/> (take's clock, 100 ns ticks), to the writer.</summary>
    private void HandOn(long until)
    {
        long frame = SoundMix.FrameAt(TimeSpan.FromTicks(until));
        if (frame <= mix.Taken) return;
        long at = SoundMix.TimeOf(mix.Taken).Ticks;
        writer.WriteSound(mix.Take(frame), at);
    }

    /// <summary>One endpoint's shared-mode client, converting to the recording's format.</summary>
    private sealed class Endpoint : IDisposable
    {
        private readonly Owned<IAudioClient> client;
        private readonly Owned<IAudioCaptureClient> capture;

        private Endpoint(Owned<IAudioClient> client, Owned<IAudioCaptureClient> capture, string name)
        {
            this.client = client;
            this.capture = capture;
            Name = name;
        }

        public string Name { get; }

        public IAudioCaptureClient Capture => capture.Value;

        public bool Lost { get; set; }

        /// <summary>Activates, sets up and starts the endpoint; takes over <paramref name="device"/>.</summary>
        public static Endpoint Open(nint device, bool loopback, string name)
        {
            using Owned<IMMDevice> endpoint = ComObjects.Take<IMMDevice>(device);
            endpoint.Value.Activate(typeof(IAudioClient).GUID, CoreAudio.AllContexts, 0, out nint raw);
            Owned<IAudioClient> client = ComObjects.Take<IAudioClient>(raw);
            Owned<IAudioCaptureClient> capture = default;
            try
            {
                var format = new WaveFormatEx
                {
                    FormatTag = CoreAudio.Pcm,
                    Channels = SoundMix.Channels,
                    SamplesPerSec = SoundMix.Rate,
                    BitsPerSample = SoundMix.BitsPerSample,
                    BlockAlign = SoundMix.Channels * SoundMix.BitsPerSample / 8,
                    AvgBytesPerSec = SoundMix.Rate * SoundMix.Channels * SoundMix.BitsPerSample / 8,
                };
                // Windows converts whatever the endpoint runs at into the recording's own format.
                uint flags = CoreAudio.AutoConvertPcm | CoreAudio.DefaultQuality | (loopback ? CoreAudio.Loopback : 0);
                client.Value.Initialize(CoreAudio.Shared, flags, BufferLength, 0, in format, 0);
                client.Value.GetService(typeof(IAudioCaptureClient).GUID, out nint service);
                capture = ComObjects.Take<IAudioCaptureClient>(service);
                client.Value.Start();
                return new Endpoint(client, capture, name);
            }
            catch
            {
                capture.Dispose();
                client.Dispose();
                throw;
            }
        }

        public void Stop()
        {
            if (!Lost) client.Value.Stop();
        }

        public void Dispose()
        {
            capture.Dispose();
            client.Dispose();
        }
    }
}
