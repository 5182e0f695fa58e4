/*
 * Wraps the native engine's media channel calls for sound and camera streams, each routed through
 * the host's Call, which reports failure once the host is disposed. Open pairs a native open with
 * registering the listener in the router, Close undoes both, and ReadStatistics turns the native
 * statistics struct into MediaStatistics.
 */
using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Infrastructure.Engine.Native;

namespace ObdaRix.Infrastructure.Engine;

public sealed class EngineMediaChannels : IMediaChannels
  {
  private EngineHost host;

  public EngineMediaChannels(EngineHost host) => this.host = host;

  public EngineMedia? Open(
    EngineSession session,
    MediaChannel channel,
    InstallationId display,
    IMediaChannelListener listener)
    {
    // Parameters are built before taking the gate, so the lock covers only the native open and
    // registration.
    var native = Parameters(channel, display);
    // Opening and registering under the gate keeps early events from arriving before the listener
    // exists.
    lock (host.Router.Gate)
      {
      uint media = 0;
      // When the native open fails or the host is disposed, null is returned and no listener is
      // registered.
      if (!host.Call(engine => EngineNative.MediaOpen(
        engine,
        session.Value,
        in native,
        out media))) return null;
      host.Router.AddMedia(session.Value, media, listener);
      return new EngineMedia(media);
      }
    }

  public MediaStatistics? ReadStatistics(EngineMedia media)
    {
    SdMediaStats native = new()
      {
      StructSize = EngineNative.SizeOf<SdMediaStats>()
      };
    // Returns null when the native read fails or the host is disposed.
    if (!host.Call(engine => EngineNative.MediaReadStats(
      engine,
      media.Value,
      ref native))) return null;
    return Statistics(in native);
    }

  public void SetSoundLevel(EngineMedia media, SoundLevel level)
    {
    // Silenced becomes 1 when the level is silenced and 0 otherwise.
    SdSoundLevel native = new()
      {
      StructSize = EngineNative.SizeOf<SdSoundLevel>(),
      Silenced = level.IsSilenced ? (uint)1 : 0,
      Gain = (float)level.Gain
      };
    // The native result is discarded, so a failed or post-disposal call goes unreported.
    host.Call(engine => EngineNative.MediaSetSoundLevel(
      engine,
      media.Value,
      in native));
    }

  public void SetCameraClockOffset(
    EngineMedia media,
    long displayToComputerNanoseconds)
    {
    // The offset is signed nanoseconds from display clock to computer clock.
    host.Call(engine => EngineNative.MediaSetCameraClockOffset(
      engine,
      media.Value,
      displayToComputerNanoseconds));
    }

  public void Close(EngineMedia media)
    {
    // The listener is removed whether or not the native close succeeds.
    host.Call(engine => EngineNative.MediaClose(engine, media.Value));
    host.Router.RemoveMedia(media.Value);
    }

  private static unsafe SdMediaParams Parameters(
    MediaChannel channel,
    InstallationId display)
    {
    // Any channel other than Sound is sent as Camera.
    SdMediaParams native = new()
      {
      StructSize = EngineNative.SizeOf<SdMediaParams>(),
      Channel = channel == MediaChannel.Sound
        ? EngineNative.Media.Sound
        : EngineNative.Media.Camera
      };
    // The installation ID goes over in RFC 4122 byte order, filling all 16 bytes.
    display.ToRfc4122Bytes().CopyTo(
      new Span<byte>(native.DisplayInstallationId, 16));
    return native;
    }

  internal static MediaStatistics Statistics(in SdMediaStats native)
    {
    // SilenceUs is capped at TimeSpan.MaxValue.Ticks / TicksPerMicrosecond, the largest
    // microsecond count a TimeSpan holds, so a very large native value saturates rather than
    // overflowing FromMicroseconds.
    return new(
      StreamConfigMapper.Count(native.Packets),
      StreamConfigMapper.Count(native.Dropped),
      TimeSpan.FromMicroseconds(Math.Min(
        native.SilenceUs,
        (ulong)(TimeSpan.MaxValue.Ticks / TimeSpan.TicksPerMicrosecond))),
      StreamConfigMapper.Microseconds(native.LatencyP50Us),
      StreamConfigMapper.Microseconds(native.LatencyP95Us));
    }
  }
