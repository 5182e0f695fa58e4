using ObdaRix.Application;
using ObdaRix.Domain;
using static ObdaRix.Tests.Application.Fakes;

namespace ObdaRix.Tests.Application;

/// <summary>Recording the screen and keeping the recording, through <see cref="ScreenRecordings"/> with the recorder faked.</summary>
public sealed class RecordingTests
{
    private const string Videos = @"C:\Videos";
    private static readonly DesktopRect Area = new(100, 100, 1280, 720);
    /// <summary>
    /// Microphone and computer sound both on, taking the microphone "mic-1".
    /// </summary>
    private static readonly RecordingOptions WithSound = new(true, true, RecordingFormat.Video, true, null, AfterCapture.OpenEditor, "mic-1");

    private static (ScreenRecordings Recordings, Recorder Recorder) Recordings()
    {
        var recorder = new Recorder();
        return (new ScreenRecordings(recorder, recorder, recorder, recorder, Videos, Null<ILog>()), recorder);
    }

    [Fact]
    public void A_recording_of_an_area_takes_both_sounds_pauses_resumes_and_stops_into_its_scratch_file()
    {
        var (recordings, recorder) = Recordings();

        Assert.True(recordings.StartAsync(Area, WithSound).Result);
        // A second start while recording returns false and starts nothing.
        Assert.False(recordings.StartAsync(Area, WithSound).Result);
        recordings.Pause();
        // A repeated pause is ignored: the steps show a single "pause".
        recordings.Pause();
        recordings.Resume();
        var result = recordings.StopAsync().Result;

        Assert.Equal((Area, true, true, "mic-1"), (recorder.Started!.Area, recorder.Started.Microphone, recorder.Started.ComputerSound, recorder.Started.MicrophoneId));
        Assert.Equal(["pause", "resume"], recorder.Steps);
        Assert.Equal(recorder.Started.File, result.File);
        Assert.False(recordings.IsRecording);
    }

    [Fact]
    public void A_recorder_that_fails_to_start_leaves_no_scratch_file_and_a_later_start_goes_ahead()
    {
        var (recordings, recorder) = Recordings();
        // When the recorder fails to start, its scratch file is deleted and the recordings are not
        // left marked as recording, so the next start returns true.
        recorder.StartFailure = new IOException("the file is locked");

        Assert.Throws<IOException>(() => recordings.StartAsync(Area, WithSound).GetAwaiter().GetResult());
        recorder.StartFailure = null;

        Assert.Equal([recorder.Started!.File], recorder.Deleted);
        Assert.True(recordings.StartAsync(Area, WithSound).Result);
    }

    /// <summary>
    /// A range covering the whole 12-second take is moved, while 2-10 is trimmed. A folder the
    /// recorder does not know falls back to Videos, with fellBack true.
    /// </summary>
    [Theory]
    [InlineData(0, 12, Videos, false, @"move C:\Temp\take.mp4 C:\Videos\Clip.mp4")]
    [InlineData(2, 10, Videos, false, @"trim C:\Temp\take.mp4 2-10 C:\Videos\Clip.mp4")]
    [InlineData(0, 12, @"D:\Gone", true, @"move C:\Temp\take.mp4 C:\Videos\Clip.mp4")]
    public void A_kept_recording_is_moved_whole_or_trimmed_into_its_folder_or_the_default_one(int start, int end, string folder, bool fellBack, string step)
    {
        var (recordings, recorder) = Recordings();
        recorder.Folders.Add(Videos);
        var taken = new RecordingResult(@"C:\Temp\take.mp4", TimeSpan.FromSeconds(12), new ByteCount(1), null);

        var saved = recordings.SaveAsync(taken, new(TimeSpan.FromSeconds(start), TimeSpan.FromSeconds(end)), folder, "Clip").Result;

        Assert.Equal(new SavedRecording(@"C:\Videos\Clip.mp4", fellBack), saved);
        Assert.Equal([step], recorder.Steps);
    }

    [Fact]
    public void A_recording_kept_as_a_gif_is_exported_and_a_discarded_one_deleted()
    {
        var (recordings, recorder) = Recordings();
        var taken = new RecordingResult(@"C:\Temp\take.mp4", TimeSpan.FromSeconds(12), new ByteCount(1), null);

        // ClipRange.Whole over 12 seconds exports 0-12; a null folder means Videos.
        var saved = recordings.SaveGifAsync(taken, ClipRange.Whole(taken.Duration), null, "Clip", null, CancellationToken.None).Result;
        recordings.Discard(taken);

        Assert.Equal(@"C:\Videos\Clip.gif", saved.File);
        Assert.Equal([@"gif C:\Temp\take.mp4 0-12 C:\Videos\Clip.gif"], recorder.Steps);
        Assert.Equal([@"C:\Temp\take.mp4"], recorder.Deleted);
    }

    [Fact]
    public void A_recording_running_at_quit_is_stopped_and_kept()
    {
        var (recordings, recorder) = Recordings();
        recordings.StartAsync(Area, WithSound).Wait();

        var kept = recordings.FinishOnQuitAsync(Videos, "Recording").Result;

        Assert.Equal(@"C:\Videos\Recording.mp4", kept!.File);
        Assert.Equal($@"move {recorder.Started!.File} C:\Videos\Recording.mp4", recorder.Steps.Single());
        // After the first call nothing is recording, so a second quit keeps nothing and returns
        // null.
        Assert.Null(recordings.FinishOnQuitAsync(Videos, "Recording").Result);
    }
}
