/*
 * Adapts the engine's native files-channel calls to the application's IFilesChannels interface.
 * Every native call goes through EngineHost.Call or Result, so calls made after the host is
 * disposed fail instead of reaching the engine. Open registers the listener with the host's
 * router, and Close and protocol failures remove it again. Send results come back as raw ints, and
 * Outcome maps them to FilesSendResult.
 */
using System.Runtime.InteropServices;
using ObdaRix.Application;
using ObdaRix.Infrastructure.Engine.Native;

namespace ObdaRix.Infrastructure.Engine;

public sealed unsafe class EngineFilesChannels : IFilesChannels
  {
  private EngineHost host;
  private ILog log;

  public EngineFilesChannels(EngineHost host, ILog log)
    {
    this.host = host;
    this.log = log;
    }

  /// <summary>
  /// Returns null when the seed is not exactly 32 bytes or when the native derivation returns a
  /// nonzero result. Otherwise it copies the 32 stack bytes into a ConnectionIdentity.
  /// </summary>
  public unsafe ConnectionIdentity? IdentityKey(ReadOnlySpan<byte> seed)
    {
    if (seed.Length != 32) return null;
    var key = stackalloc byte[32];
    fixed (byte* input = seed) fixed (byte* output = new Span<byte>(key, 32))
      if (EngineNative.IdentityKey(input, output) != 0) return null;
    return new ConnectionIdentity(new ReadOnlySpan<byte>(key, 32));
    }

  public EngineFiles? Open(
    EngineSession session,
    FilesDial dial,
    IFilesChannelListener listener)
    {
    var native = Parameters(dial);
    // The router's gate is held from the native open until AddMedia, so the new id and its
    // listener are registered as one step under that lock.
    lock (host.Router.Gate)
      {
      uint files = 0;
      if (!host.Call(engine => EngineNative.FilesOpen(
        engine,
        session.Value,
        in native,
        out files))) return null;
      // Reached only when the native open succeeded; a host that is already disposed yields null
      // before this point.
      host.Router.AddMedia(session.Value, files, listener);
      return new EngineFiles(files);
      }
    }

  public void Close(EngineFiles files)
    {
    // The route is removed even when the native close fails, for example after disposal.
    host.Call(engine => EngineNative.MediaClose(engine, files.Value));
    host.Router.RemoveMedia(files.Value);
    }

  private static unsafe SdFilesParams Parameters(FilesDial dial)
    {
    // StructSize is filled in for the native side; the rest of the struct starts zeroed, so
    // HasPinnedIdentity stays 0 unless a key is given.
    var native = new SdFilesParams
      {
      StructSize = EngineNative.SizeOf<SdFilesParams>()
      };
    var seed = new Span<byte>(native.IdentitySeed, 32);
    // CopyTo throws if the dial's seed is longer than the 32-byte native buffer; a shorter seed
    // leaves the remaining bytes zero.
    dial.IdentitySeed.Span.CopyTo(seed);
    var pinned = dial.PinnedIdentity;
    if (pinned is not null)
      {
      native.HasPinnedIdentity = 1;
      var identity = new Span<byte>(native.PinnedIdentity, 32);
      pinned.Key.CopyTo(identity);
      }

    return native;
    }

  public FilesSendResult Send(EngineFiles files, ushort kind, ReadOnlySpan<byte> body)
    {
    // Pinned for the call only; the pointer travels as an nint because a lambda cannot capture it.
    fixed (byte* bytes = body)
      {
      var address = (nint)bytes;
      var length = (uint)body.Length;
      return Outcome(files, host.Result(engine => EngineNative.FilesSend(
        engine, files.Value, kind, (byte*)address, length)));
      }
    }

  public FilesSendResult SendContent(EngineFiles files, uint request, ulong offset, ReadOnlySpan<byte> chunk)
    {
    fixed (byte* bytes = chunk)
      {
      var address = (nint)bytes;
      var length = (uint)chunk.Length;
      return Outcome(files, host.Result(engine => EngineNative.FilesSendContent(
        engine, files.Value, request, offset, (byte*)address, length)));
      }
    }

  private FilesSendResult Outcome(EngineFiles files, int result)
    {
    // A -1 result closes the connection on both sides: natively, and in the router with
    // ProtocolError. The caller still gets Failed back.
    if (result == -1)
      {
      log.Write(LogLevel.Info, "engine", $"Files connection {files.Value} refused a message as invalid and closes");
      host.Call(engine => EngineNative.MediaClose(engine, files.Value));
      host.Router.CloseMedia(files.Value, new ConnectionClose(
        ConnectionCloseReason.ProtocolError,
        false));
      }

    // For example, 0 gives Sent, -5 gives TooLarge, and -6 (the host is disposed) gives Failed.
    return result switch
      {
      >= 0 => FilesSendResult.Sent,
      -5 => FilesSendResult.TooLarge,
      _ => FilesSendResult.Failed
      };
    }
  }
