namespace ObdaRix.Domain;

using System;

/// <summary>
/// A key repeat schedule, taken from the system's keyboard settings: how long a held key waits
/// before it repeats, and how often it repeats after that.
/// </summary>
public sealed record KeyRepeatSchedule
{
	private KeyRepeatSchedule (TimeSpan delay, TimeSpan interval)
	{
		Delay = delay;
		Interval = interval;
	}

	/// <summary>How long a key is held before it starts to repeat, in steps of a quarter of a second.</summary>
	public TimeSpan Delay { get; }

	/// <summary>The time between repeats, for 2.5 to 30 repeats a second.</summary>
	public TimeSpan Interval { get; }

	/// <summary>The schedule that the system's delay and speed steps name. Each step is clamped to its range.</summary>
	public static KeyRepeatSchedule FromSystemSteps (int delayStep, int speedStep)
	{
		// Steps 0 to 31 map linearly to 2.5 to 30 repeats a second; step 31 gives 30, an interval
		// of about 33 ms.
		double repeatsPerSecond = 2.5 + Math.Clamp (speedStep, 0, 31) * 27.5 / 31.0;
		return new KeyRepeatSchedule (
			TimeSpan.FromMilliseconds (250 * (Math.Clamp (delayStep, 0, 3) + 1)),
			TimeSpan.FromSeconds (1 / repeatsPerSecond));
	}

	/// <summary>
	/// When the key pressed at <paramref name="pressedAt"/> next repeats, given that it is now
	/// <paramref name="now"/>. The first repeat comes after the delay and the rest follow one
	/// interval apart. Repeats that are already past are skipped, not caught up.
	/// </summary>
	public MonotonicInstant NextRepeat (MonotonicInstant now, MonotonicInstant pressedAt)
	{
		MonotonicInstant firstRepeat = pressedAt + Delay;
		if (now < firstRepeat) return firstRepeat;

		// Integer division counts whole intervals already passed; with a 100 ms interval and 250
		// ms past the first repeat, two are past and the next is the third.
		long pastRepeats = (now - firstRepeat).Ticks / Interval.Ticks;
		return firstRepeat + Interval * (pastRepeats + 1);
	}
}
