using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>
/// Records what is on screen and saves the result.
///
/// While one recording is going, `IsRecording`/`IsPaused` say so, so a second one is
/// refused rather than starting over the top. The recorded file stays where the
/// recorder left it until something saves or discards it.
///
/// A chosen folder, a name and a shorter length each cost no more than a move or a cut
/// at that moment. Leaving the folder asked for is said so, where hiding it
/// would put the file somewhere unexpected.
/// </summary>
public sealed class ScreenRecordings
{
    public const string LogCategory = "recording";

    private readonly IAreaRecorder recorder;
    private readonly IRecordingExporter exporter;
    private readonly IRecordingFiles files;
    private readonly IMicrophoneList microphones;
    private readonly string defaultFolder;
    private readonly ILog log;

    public ScreenRecordings(IAreaRecorder recorder, IRecordingExporter exporter, IRecordingFiles files,
        IMicrophoneList microphones, string defaultFolder, ILog log)
    {
        this.recorder = recorder;
        this.exporter = exporter;
        this.files = files;
        this.microphones = microphones;
        this.defaultFolder = defaultFolder;
        this.log = log;

        // The recorder can end a recording before the user pressed stop; the
        // reason is logged and subscribers are told.
        recorder.Stopped += reason =>
        {
            log.Write(LogLevel.Info, LogCategory, "recording ended by itself: " + reason);
            // Subscribers run on the recorder's thread, after the reason has been logged.
            EndedBySystem?.Invoke();
        };
    }

    /// <summary>
    /// A recording that ended on its own rather than being stopped. From the
    /// recorder's own thread, so a subscriber hands the work to the UI thread itself.
    /// </summary>
    public event Action? EndedBySystem;

    /// <summary>Whether a recording may use the microphone.</summary>
    public bool MicrophoneAllowed() => recorder.IsMicrophoneAllowed();

    /// <summary>The microphones there are to choose from.</summary>
    public IReadOnlyList<MicrophoneSource> Microphones() => microphones.Sources();

    /// <summary>Fires when the set of microphones changes.</summary>
    public event Action? MicrophonesChanged
    {
        // Handlers are attached straight to the microphone list, so they fire on whatever thread
        // that list raises Changed.
        add => microphones.Changed += value;
        remove => microphones.Changed -= value;
    }

    public bool IsRecording { get; private set; }
    public bool IsPaused { get; private set; }

    /// <summary>
    /// Starts recording <paramref name="area"/> — or <paramref name="window"/>'s own
    /// surface — at the resolution <see cref="RecordingPlan"/> picks for it.
    /// </summary>
    public async Task<bool> StartAsync(DesktopRect area, RecordingOptions options, nint? window = null)
    {
        if (IsRecording)
        {
            // A second start is refused with false rather than replacing the recording that is
            // running.
            return false;
        }

        // A fresh GUID in "N" form gives 32 hex digits with no dashes. Each take therefore gets
        // its own scratch name, and a leftover file is never overwritten.
        var scratch = files.Scratch($"{Guid.NewGuid():N}.mp4");

        // Which sound goes into the file — the machine's, the user's own, or both.
        var audio = options.Audio;
        var micWanted = audio is RecordingAudio.Microphone or RecordingAudio.Both;
        // A microphone id is passed on only when sound from the microphone is wanted and the id is
        // still among the listed sources. An id for a device that has gone becomes null.
        var microphoneId = micWanted && Microphones().Any(source => source.Id == options.MicrophoneId)
            ? options.MicrophoneId
            : null;

        var request = new RecordingRequest(
            File: scratch,
            Area: area,
            Plan: RecordingPlan.For(new PixelSize(area.Width, area.Height)),
            ComputerSound: audio is RecordingAudio.ComputerSound or RecordingAudio.Both,
            Microphone: audio is RecordingAudio.Microphone or RecordingAudio.Both,
            ShowsPointer: options.ShowsPointer,
            Window: window,
            MicrophoneId: microphoneId);

        // The flag is set before the await, so a second StartAsync made while this one is still
        // starting is refused. The catch below clears it again if the start fails.
        IsRecording = true;
        try
        {
            await recorder.StartAsync(request, CancellationToken.None);
        }
        catch (InvalidOperationException e)
        {
            // An area that has nothing behind it.
            IsRecording = false;
            // A start that failed leaves no recording to save or discard, so its scratch file is
            // removed here rather than left behind.
            files.Delete(scratch);
            log.Write(LogLevel.Warning, LogCategory, "recording did not start: " + e.Message);
            return false;
        }
        catch
        {
            IsRecording = false;
            files.Delete(scratch);
            throw;
        }

        log.Write(LogLevel.Info, LogCategory,
            $"recording {(window.HasValue ? "a window" : "an area")} at {request.Plan.Output.Width}x{request.Plan.Output.Height} up to {request.Plan.Rate.FramesPerSecond} fps, {options.Format}, sound {audio}" + (microphoneId == null ? "" : " from a chosen microphone"));
        return true;
    }

    /// <summary>Stops for a while without ending the recording.</summary>
    public void Pause()
    {
        // Pausing when nothing is recording, or pausing twice, does nothing and writes no log
        // line.
        if (!IsRecording || IsPaused)
        {
            return;
        }
        recorder.Pause();
        // The flag changes only after the recorder call returns. If that call throws, IsPaused
        // keeps its old value.
        IsPaused = true;
        log.Write(LogLevel.Info, LogCategory, "recording paused");
    }

    public void Resume()
    {
        // Resuming is ignored unless a recording is both running and paused.
        if (!IsRecording || !IsPaused)
        {
            return;
        }
        recorder.Resume();
        // This mirrors Pause: the flag follows a successful recorder call.
        IsPaused = false;
        log.Write(LogLevel.Info, LogCategory, "recording resumed");
    }

    /// <summary>
    /// Stops and leaves the file where the recorder wrote it. Whether the recording is
    /// kept, trimmed, renamed or discarded is the caller's choice, made afterwards.
    /// </summary>
    public async Task<RecordingResult> StopAsync()
    {
        var result = await recorder.StopAsync();
        // Both flags are cleared only after the recorder has returned, so a stop of a paused
        // recording leaves neither one set.
        IsRecording = false;
        IsPaused = false;
        log.Write(result.Failure == null ? LogLevel.Info : LogLevel.Warning, LogCategory,
            $"recording stopped after {result.Duration.TotalSeconds:0.0} s, {result.Size.Bytes} bytes" + (result.Failure == null ? "" : ": " + result.Failure));
        return result;
    }

    /// <summary>
    /// Saves the part the user kept, as an MP4.
    /// </summary>
    public async Task<SavedRecording> SaveAsync(RecordingResult recording, ClipRange range, string? folder, string? name)
    {
        var (target, fellBack) = Target(folder, name, ".mp4");

        // The whole recording is moved as it is; only a shorter clip has to be cut.
        if (range.Covers(recording.Duration))
        {
            // After the move, recording.File no longer exists, so the same result cannot be saved
            // or copied again.
            files.Move(recording.File, target);
        }
        else
        {
            await exporter.TrimAsync(recording.File, range, target, CancellationToken.None);
        }

        return new SavedRecording(target, fellBack);
    }

    /// <summary>
    /// Saves the part the user kept, as an animated GIF, with a progress fraction for the
    /// save's own window.
    /// </summary>
    public async Task<SavedRecording> SaveGifAsync(RecordingResult recording, ClipRange range,
        string? folder, string? name, IProgress<double>? progress, CancellationToken cancellation)
    {
        var (target, fellBack) = Target(folder, name, ".gif");
        // Progress and cancellation pass straight to the exporter. A cancelled export ends here
        // with no SavedRecording.
        await exporter.ExportGifAsync(recording.File, range, target, progress, cancellation);
        return new SavedRecording(target, fellBack);
    }

    /// <summary>
    /// Writes the part the user kept to a scratch file in the chosen format, for a
    /// preview or a clipboard copy. <see cref="DeleteCopy"/> throws it away.
    /// </summary>
    public async Task<string> CopyAsync(RecordingResult recording, ClipRange range, RecordingFormat format,
        string name, CancellationToken cancellation)
    {
        // The extension follows the format, so a GIF copy is ".gif" and every other format is
        // ".mp4".
        var copy = files.Scratch(name + (format == RecordingFormat.Gif ? ".gif" : ".mp4"));

        // A GIF always goes through the exporter, even for the whole recording, because the
        // recorded file is an MP4.
        if (format == RecordingFormat.Gif)
        {
            // No progress is reported for a copy; only the cancellation token is passed on.
            await exporter.ExportGifAsync(recording.File, range, copy, null, cancellation);
        }
        else if (range.Covers(recording.Duration))
        {
            // This is a copy, not a move, because the recording must stay in place for a later
            // save or discard.
            files.Copy(recording.File, copy);
        }
        else
        {
            await exporter.TrimAsync(recording.File, range, copy, cancellation);
        }

        return copy;
    }

    /// <summary>
    /// Stops and saves the recording somewhere that outlives the process, for a quit that
    /// does not stop for questions — a shortcut or a close button.
    ///
    /// When nothing was recording this is a no-op. The file lands in the given folder
    /// rather than being left in the scratch directory.
    /// </summary>
    /// <returns>The saved file, or null when nothing was recorded or it could not be saved.</returns>
    public async Task<SavedRecording?> FinishOnQuitAsync(string folder, string name)
    {
        // Returning null here keeps a quit with no recording free of any stop or save work.
        if (!IsRecording)
        {
            return null;
        }

        var recording = await StopAsync();
        try
        {
            // The range covers the whole duration, so SaveAsync takes the move branch and does no
            // cut.
            return await SaveAsync(recording, ClipRange.Whole(recording.Duration), folder: folder, name: name);
        }
        catch (Exception e) when (e is System.IO.IOException or InvalidOperationException or UnauthorizedAccessException)
        {
            // A quit must not be held up or thwarted by the disk filling.
            log.Write(LogLevel.Warning, LogCategory, "the recording was not saved at quit: " + e.Message);
            // Only disk, access and state errors are swallowed, and a null result tells the caller
            // nothing was kept. Any other exception still propagates.
            return null;
        }
    }

    /// <summary>
    /// Throws away a recording that was stopped but not kept.
    /// </summary>
    public void Discard(RecordingResult recording) => files.Delete(recording.File);

    /// <summary>
    /// Throws away the file a preview or a clipboard copy wrote — once it has been
    /// played back, and once it has been placed on the clipboard.
    /// </summary>
    public void DeleteCopy(string file) => files.Delete(file);

    /// <summary>Clears the recording files.</summary>
    public void Clear() => files.Clear();

    /// <summary>
    /// The place to save into, and whether that is somewhere else than was asked for.
    /// </summary>
    private (string path, bool fellBack) Target(string? folder, string? name, string extension)
    {
        // An empty choice, or one equal to the default folder, resolves to the default without
        // counting as a fallback. Only a named folder that does not exist sets fellBack.
        var (resolved, fellBack) = SaveLocation.Resolve(folder, defaultFolder, files.FolderExists);
        // The path is built inside the resolved folder from the name and extension given.
        return (files.FreePath(resolved, name, extension), fellBack);
    }
}

/// <summary>Where a save goes, and whether that is somewhere other than was asked for (ADR 0012).</summary>
public static class SaveLocation
{
    /// <summary>
    /// The folder a save uses, and whether it is not the one that was asked for.
    ///
    /// The save still happens in the fallback folder — abandoning a recording the user
    /// asked for would be the larger failure.
    /// </summary>
    public static (string folder, bool fellBack) Resolve(string? chosen, string fallback, Func<string, bool> exists) =>
        string.IsNullOrEmpty(chosen) || chosen == fallback
            ? (fallback, false)
            : exists(chosen)
                ? (chosen, false)
                : (fallback, true);
}
