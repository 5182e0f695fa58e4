using ObdaRix.Application;
using ObdaRix.Domain;

namespace ObdaRix.Tests.Application;

public sealed class RecordingClockTests
{
    /// <summary>
    /// A gif is capped at 30 seconds: the shown time stops at 30, and it counts as full from 30 on.
    /// A video of an hour is neither capped nor full.
    /// </summary>
    [Theory]
    [InlineData(RecordingFormat.Gif, 29, 29, false)]
    [InlineData(RecordingFormat.Gif, 30, 30, true)]
    [InlineData(RecordingFormat.Gif, 31, 30, true)]
    [InlineData(RecordingFormat.Video, 3600, 3600, false)]
    public void Only_a_gif_has_a_longest_length(RecordingFormat format, int seconds, int shownSeconds, bool full)
    {
        var elapsed = TimeSpan.FromSeconds(seconds);

        Assert.Equal(TimeSpan.FromSeconds(shownSeconds), RecordingClock.Shown(format, elapsed));
        Assert.Equal(full, RecordingClock.IsFull(format, elapsed));
    }

    [Fact]
    public void A_gif_records_no_sound_whatever_the_sources()
    {
        // Both sound sources are on in both cases; only the gif format drops them.
        Assert.Equal(RecordingAudio.None, new RecordingOptions(true, true, RecordingFormat.Gif, false, null, default).Audio);
        Assert.Equal(RecordingAudio.Both, new RecordingOptions(true, true, RecordingFormat.Video, false, null, default).Audio);
    }
}
