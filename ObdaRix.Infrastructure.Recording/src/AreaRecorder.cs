/*
 * Keeps at most one RecordingSession. The session is opened on a worker thread and is stored only
 * after it has started, so a failed open leaves the recorder free to try again. Pause and Resume
 * do nothing while no session runs. The session reports its own end through OnEnded, which is
 * passed on as the Stopped event.
 */
using ObdaRix.Application;
using ObdaRix.Infrastructure.Recording.Native;

namespace ObdaRix.Infrastructure.Recording;

/// <summary>
/// Records an area of the screen, one recording at a time, and reports when a
/// recording ends on its own.
/// </summary>
public sealed class AreaRecorder : IAreaRecorder
{
    ILog log;
    RecordingSession? session;

    public AreaRecorder(ILog log) => this.log = log;

    public event Action<string>? Stopped;

    public bool IsMicrophoneAllowed() => SoundCapture.MicrophoneAllowed();

    public async Task StartAsync(RecordingRequest request, CancellationToken cancellation)
    {
        if (session is not null) throw new InvalidOperationException("A recording is already running.");

        try
        {
            var started = await Task.Run(() => RecordingSession.Open(request, OnEnded, log), cancellation);
            started.Start();
            session = started;
        }
        catch (Exception exception) when (SystemFailures.IsSystemFailure(exception))
        {
            // Only exceptions that SystemFailures counts as system failures are wrapped here; any
            // other exception propagates unchanged.
            throw new InvalidOperationException("the recording could not start: " + SystemFailures.ForLog(exception), exception);
        }
    }

    public void Pause() => session?.Pause();

    public void Resume() => session?.Resume();

    public async Task<RecordingResult> StopAsync()
    {
        var running = session ?? throw new InvalidOperationException("No recording is running.");
        // The field is cleared before closing, so a new StartAsync can begin while the old session
        // is still closing.
        session = null;
        return await Task.Run(running.Close);
    }

    void OnEnded(string reason) => Stopped?.Invoke(reason);
}
