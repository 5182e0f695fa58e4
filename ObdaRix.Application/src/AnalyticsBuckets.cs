/*
 * Maps raw measurements (durations, bit rates, counts, frame rates and ratios) onto coarse enum
 * ranges, so analytics records a category rather than an exact value. Each method is a stateless
 * chain of comparisons checked from the lowest threshold upward, and the final branch catches
 * everything past the top threshold.
 */
using ObdaRix.Domain;

namespace ObdaRix.Application;

/// <summary>The thresholded buckets analytics segments events by.</summary>
public static class AnalyticsBuckets
{
    /// <summary>
    /// Lower bounds are inclusive and upper bounds exclusive, so exactly 5 minutes is
    /// FiveToThirtyMinutes, and a negative length is UnderOneMinute.
    /// </summary>
    public static SessionLengthBucket Length(TimeSpan length) =>
        length < TimeSpan.FromMinutes(1) ? SessionLengthBucket.UnderOneMinute
        : length < TimeSpan.FromMinutes(5) ? SessionLengthBucket.OneToFiveMinutes
        : length < TimeSpan.FromMinutes(30) ? SessionLengthBucket.FiveToThirtyMinutes
        : length < TimeSpan.FromHours(2) ? SessionLengthBucket.ThirtyMinutesToTwoHours
        : length < TimeSpan.FromHours(8) ? SessionLengthBucket.TwoToEightHours
        : SessionLengthBucket.OverEightHours;

    /// <summary>
    /// Same pattern as Length: exactly 3 seconds is ThreeToFiveSeconds.
    /// </summary>
    public static WaitBucket Wait(TimeSpan wait) =>
        wait < TimeSpan.FromSeconds(1) ? WaitBucket.UnderOneSecond
        : wait < TimeSpan.FromSeconds(3) ? WaitBucket.OneToThreeSeconds
        : wait < TimeSpan.FromSeconds(5) ? WaitBucket.ThreeToFiveSeconds
        : wait < TimeSpan.FromSeconds(10) ? WaitBucket.FiveToTenSeconds
        : wait < TimeSpan.FromSeconds(30) ? WaitBucket.TenToThirtySeconds
        : WaitBucket.OverThirtySeconds;

    /// <summary>
    /// A rate equal to a threshold moves up a bucket, so exactly 100 megabits is
    /// From100To300Megabits.
    /// </summary>
    public static LinkSpeedBucket Speed(BitRate rate) =>
        rate < BitRate.MegabitsPerSecond(25) ? LinkSpeedBucket.Under25Megabits
        : rate < BitRate.MegabitsPerSecond(100) ? LinkSpeedBucket.From25To100Megabits
        : rate < BitRate.MegabitsPerSecond(300) ? LinkSpeedBucket.From100To300Megabits
        : rate < BitRate.GigabitsPerSecond(1) ? LinkSpeedBucket.From300MegabitsTo1Gigabit
        : rate < BitRate.GigabitsPerSecond(10) ? LinkSpeedBucket.From1To10Gigabits
        : LinkSpeedBucket.AtLeast10Gigabits;

    /// <summary>
    /// Exactly 8 ms is From8To15Milliseconds.
    /// </summary>
    public static LatencyBucket Latency(TimeSpan latency) =>
        latency < TimeSpan.FromMilliseconds(8) ? LatencyBucket.Under8Milliseconds
        : latency < TimeSpan.FromMilliseconds(15) ? LatencyBucket.From8To15Milliseconds
        : latency < TimeSpan.FromMilliseconds(30) ? LatencyBucket.From15To30Milliseconds
        : latency < TimeSpan.FromMilliseconds(60) ? LatencyBucket.From30To60Milliseconds
        : latency < TimeSpan.FromMilliseconds(120) ? LatencyBucket.From60To120Milliseconds
        : LatencyBucket.AtLeast120Milliseconds;

    /// <summary>
    /// Here the upper bounds are inclusive: 10 frames is UpToTen and 11 is UpToHundred, while zero
    /// or negative counts are None.
    /// </summary>
    public static FrameCountBucket Frames(long count) =>
        count <= 0 ? FrameCountBucket.None
        : count <= 10 ? FrameCountBucket.UpToTen
        : count <= 100 ? FrameCountBucket.UpToHundred
        : count <= 1000 ? FrameCountBucket.UpToThousand
        : FrameCountBucket.OverThousand;

    /// <summary>
    /// Exactly 30 frames per second is From30To45.
    /// </summary>
    public static FrameRateBucket FrameRate(int framesPerSecond) =>
        framesPerSecond < 20 ? FrameRateBucket.Under20
        : framesPerSecond < 30 ? FrameRateBucket.From20To30
        : framesPerSecond < 45 ? FrameRateBucket.From30To45
        : framesPerSecond < 55 ? FrameRateBucket.From45To55
        : FrameRateBucket.AtLeast55;

    /// <summary>The bucket of <paramref name="part"/> out of <paramref name="whole"/>; none
    /// with no whole to measure against.</summary>
    public static ShareBucket Share(double part, double whole)
    {
        // A non-positive or NaN whole, or a non-finite part, yields 0 instead of dividing. For
        // example, part 3 with whole 0 gives None.
        var share = whole > 0 && double.IsFinite(part) ? part / whole : 0;
        // Both 0.1 and 0.5 fall in TenToFiftyPercent (2 of 4 is 0.5), while negative shares are
        // None and shares above 1 are OverFiftyPercent.
        return share <= 0 ? ShareBucket.None
            : share < 0.1 ? ShareBucket.UnderTenPercent
            : share <= 0.5 ? ShareBucket.TenToFiftyPercent
            : ShareBucket.OverFiftyPercent;
    }

    /// <summary>
    /// Only one and two peers get their own bucket.
    /// </summary>
    public static PeerCountBucket Peers(int count) =>
        count <= 0 ? PeerCountBucket.None
        : count == 1 ? PeerCountBucket.One
        : count == 2 ? PeerCountBucket.Two
        : PeerCountBucket.ThreeOrMore;

    /// <summary>
    /// 5 windows is UpToFive, 6 is UpToTwenty, and 21 is MoreThanTwenty.
    /// </summary>
    public static WindowCountBucket Windows(int count) =>
        count <= 0 ? WindowCountBucket.None
        : count == 1 ? WindowCountBucket.One
        : count <= 5 ? WindowCountBucket.UpToFive
        : count <= 20 ? WindowCountBucket.UpToTwenty
        : WindowCountBucket.MoreThanTwenty;
}
