/*
 * Pairs engine events with their recipients using three tables. Session listeners are keyed by
 * session. Media-channel listeners are keyed by media handle and tagged with their owning session.
 * One-shot drain callbacks are keyed by session. Route dispatches each event while holding Gate,
 * so recipient callbacks run inside the lock; any other thread touching the tables waits until
 * they return. Log events skip the tables and the lock entirely. Removing a session also drops its
 * drain watch and every media entry tagged with it.
 */
using System.Collections.Concurrent;
using ObdaRix.Application;

namespace ObdaRix.Infrastructure.Engine;

/// <summary>The one place an engine event is paired with its
/// recipient, shared by every adapter over the engine.
///
/// Recipients are plain callbacks; a host layer registering one is
/// responsible for whatever marshalling its consumers need (dispatching
/// to a UI thread, for instance).</summary>
internal sealed class EngineRouter(ILog log)
{
    /// <summary>Every access to the recipient tables holds this.</summary>
    public object Gate { get; } = new();

    private readonly Dictionary<uint, IConnectionListener> sessions = [];
    /// <summary>
    /// The owning session is stored alongside the listener so RemoveSession can find and drop a
    /// session's media entries.
    /// </summary>
    private readonly Dictionary<uint, (uint Session, IMediaChannelListener Listener)> media = [];
    /// <summary>
    /// At most one watch per session; a later WatchDrain replaces the earlier callback.
    /// </summary>
    private readonly Dictionary<uint, Action> drainWatches = [];

    public void AddSession(uint session, IConnectionListener listener)
    {
        // Registering the same session again replaces its listener.
        lock (Gate) sessions[session] = listener;
    }

    /// <param name="drained">The one-shot completion for a drain;
    /// `null` removes the watch instead.</param>
    public void WatchDrain(uint session, Action? drained)
    {
        lock (Gate)
        {
            if (drained is null) drainWatches.Remove(session);
            else drainWatches[session] = drained;
        }
    }

    public void AddMedia(uint session, uint handle, IMediaChannelListener listener)
    {
        // Re-adding a handle replaces both the listener and its owning session.
        lock (Gate) media[handle] = (session, listener);
    }

    public void RemoveSession(uint session)
    {
        lock (Gate)
        {
            sessions.Remove(session);
            drainWatches.Remove(session);
            // The matching keys are copied to a list first, because removing from the dictionary
            // while enumerating it would throw.
            foreach (var id in media.Where(entry => entry.Value.Session == session)
                                    .Select(entry => entry.Key).ToList())
                media.Remove(id);
        }
    }

    public void RemoveMedia(uint handle)
    {
        lock (Gate) media.Remove(handle);
    }

    public void CloseMedia(uint handle, ConnectionClose close)
    {
        // The entry is removed before Closed is called, so each registration is closed at most
        // once; a later CloseMedia or MediaClosedEvent for the same handle finds nothing.
        lock (Gate)
            if (media.Remove(handle, out var entry)) entry.Listener.Closed(close);
    }

    public void Route(EngineEvent engineEvent)
    {
        if (engineEvent is LogEvent logEvent)
        {
            log.Write(logEvent.Level, "engine", logEvent.Text);
            return;
        }
        lock (Gate)
        {
            // handlers stays null for an unregistered session, and the session-level cases below
            // use ?. so such events are dropped. Media cases look up by media handle instead.
            sessions.TryGetValue(engineEvent.Session, out var handlers);
            switch (engineEvent)
            {
                case MediaClosedEvent mediaClosed:
                    if (media.Remove(mediaClosed.Media, out var closedMedia))
                        closedMedia.Listener.Closed(mediaClosed.Close);
                    break;
                case FilesOpenedEvent opened:
                    if (media.TryGetValue(opened.Files, out var entry) &&
                        entry.Listener is IFilesChannelListener fileListener &&
                        opened.Opened.DisplayIdentity is { } displayIdentity)
                        fileListener.Opened(opened.Opened.SealedInstallation, displayIdentity);
                    break;
                // If the handle is unknown or its listener is not a files listener, the guard
                // fails and the event is not delivered.
                case FilesMessageEvent messages when media.TryGetValue(
                        messages.Files, out var messageEntry) &&
                    messageEntry.Listener is IFilesChannelListener messageListener:
                    messageListener.Received(messages.Kind, messages.Body);
                    break;
                case FileContentEvent file when media.TryGetValue(
                        file.Files, out var contentEntry) &&
                    contentEntry.Listener is IFilesChannelListener contentListener:
                    contentListener.Content(file.Request, file.Offset, file.Chunk);
                    break;
                case CameraPictureNeededEvent needed when media.TryGetValue(
                        needed.Media, out var cameraEntry) &&
                    cameraEntry.Listener is ICameraChannelListener cameraListener:
                    cameraListener.PictureNeeded();
                    break;
                case SessionClosedEvent closed:
                    // handlers was looked up before removal, so the listener still receives Closed
                    // after the session's tables have been cleared. The call re-enters Gate on the
                    // same thread, which the lock permits.
                    RemoveSession(closed.Session);
                    handlers?.Closed(closed.Close);
                    break;
                case ControlOpenedEvent opened:
                    handlers?.Opened(opened.Opened);
                    break;
                case ControlMessageEvent message:
                    handlers?.Received(message.Kind, message.Body, message.ReceivedAt);
                    break;
                case ControlDrainedEvent drained:
                    // Removing the watch before invoking it makes it one-shot; a later drain event
                    // with no new watch does nothing.
                    if (drainWatches.Remove(drained.Session, out var watch)) watch();
                    break;
                case StreamClosedEvent stream:
                    // The raw stream handle is wrapped so the listener receives the same
                    // EngineStream type that Start returned.
                    handlers?.StreamClosed(new EngineStream(stream.Stream), stream.Close);
                    break;
                case SpeedTestDoneEvent sent:
                    handlers?.SpeedTestSent(sent.Sent);
                    break;
                case TilesStoppedEvent tilesStopped:
                    handlers?.TilesStopped(new EngineStream(tilesStopped.Stream));
                    break;
                case CaptureBlockedEvent captureBlocked:
                    handlers?.CaptureBlocked(new EngineStream(captureBlocked.Stream));
                    break;
                case HelperEvent helper:
                    handlers?.HelperChanged(new EngineStream(helper.Stream), helper.Failure);
                    break;
            }
        }
    }
}
