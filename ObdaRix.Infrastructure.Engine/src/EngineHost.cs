/*
 * Owns one native engine instance and its lifetime. The constructor passes a GC handle to this
 * host as the callback context. OnEvent uses it to find the host, decodes each event and queues
 * its routing on the pump. A reader-writer lock lets any number of calls run together, while
 * Dispose takes the write lock to destroy the engine. Calls that arrive after that get -6 instead
 * of touching the freed handle. ReadConsole and Now are static and bypass the lifetime lock.
 */
using System.Runtime.InteropServices;
using ObdaRix.Domain;
using ObdaRix.Application;
using ObdaRix.Infrastructure.Engine.Native;

namespace ObdaRix.Infrastructure.Engine;

public sealed unsafe class EngineHost : IDisposable
  {
  private readonly EventPump pump;
  private readonly ReaderWriterLockSlim lifetime = new();
  private readonly nint handle;
  private bool isDisposed;
  /// <summary>
  /// Keeps this host reachable through the native Context pointer; freed on a failed start and in
  /// Dispose.
  /// </summary>
  private GCHandle<EngineHost> self;

  internal EngineRouter Router { get; }
  internal CaptureSource Capture { get; }

  /// <summary>
  /// Starts the engine. Its events are decoded on the engine's thread, while their payloads are
  /// valid, and handed to the router on the pump's thread in arrival order.
  /// </summary>
  public EngineHost(ILog log, CaptureSource capture)
    {
    Capture = capture;
    Router = new EngineRouter(log);
    pump = new EventPump(failure =>
      log.Write(LogLevel.Error, "engine", $"An engine event's recipient failed: {failure.Message}"));
    self = new GCHandle<EngineHost>(this);
    var config = new SdEngineConfig
      {
      StructSize = EngineNative.SizeOf<SdEngineConfig>(),
      AbiVersion = EngineNative.AbiVersion,
      OnEvent = &OnEvent,
      Context = GCHandle<EngineHost>.ToIntPtr(self)
      };
    var result = EngineNative.EngineCreate(in config, out handle);
    if (result < 0)
      {
      // On a failed create nothing else owns the pump or the handle, so they are released here
      // before throwing.
      pump.Dispose();
      self.Dispose();
      throw new InvalidOperationException(
        $"The engine did not start (result {result}; it speaks ABI {EngineNative.EngineAbiVersion()}, this build {EngineNative.AbiVersion})");
      }
    }

  [UnmanagedCallersOnly(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
  private static void OnEvent(nint context, SdEvent* engineEvent)
    {
    var host = GCHandle<EngineHost>.FromIntPtr(context).Target;
    if (EventDecoder.Decode(in *engineEvent) is { } decoded)
      host.pump.Post(() => host.Router.Route(decoded));
    }
  /// <summary>
  /// Any non-negative result counts as success, including the -6 that Result returns once the host
  /// is disposed counting as failure.
  /// </summary>
  internal bool Call(Func<nint, int> call) => Result(call) >= 0;

  internal int Result(Func<nint, int> call)
    {
    lifetime.EnterReadLock();
    try
      {
      // Because of the read lock, Dispose cannot destroy the handle while a call is running.
      return isDisposed ? -6 : call(handle);
      }
    finally
      {
      lifetime.ExitReadLock();
      }
    }

  public static MonotonicInstant Now =>
    new((long)EngineNative.EngineClockNs());

  public static ConsoleFacts ReadConsole()
    {
    SdConsoleFacts facts = new()
      {
      StructSize = (uint)sizeof(SdConsoleFacts)
      };
    var result = EngineNative.QueryConsole(
      ref facts,
      out var privilegeErrno);
    if (result != 0)
      throw new System.ComponentModel.Win32Exception(
        (int)privilegeErrno);
    // A null Session means the engine reported uint.MaxValue, and a null SID means the reported
    // string was empty.
    var sid = new string(facts.UserSid);
    return new(
      facts.Session == uint.MaxValue ? null : facts.Session,
      facts.Locked != 0,
      sid.Length == 0 ? null : sid,
      DateTimeOffset.FromFileTime(facts.LogonTime));
    }

  public void Dispose()
    {
    lifetime.EnterWriteLock();
    try
      {
      // A second Dispose returns here, before the pump and the handle would be released twice.
      if (isDisposed) return;
      isDisposed = true;
      EngineNative.EngineDestroy(handle);
      }
    finally
      {
      lifetime.ExitWriteLock();
      }

    // Released outside the write lock, only after EngineDestroy has returned.
    pump.Dispose();
    self.Dispose();
    }
  }
