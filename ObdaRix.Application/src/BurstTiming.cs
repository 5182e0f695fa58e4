/*
 * Holds one burst's byte count, send start instant, and first and last arrival times in
 * nanoseconds.
 */
using ObdaRix.Domain;

namespace ObdaRix.Application;

internal readonly record struct BurstTiming(int Bytes, MonotonicInstant SendStarted,
    long FirstArrivalNanoseconds, long LastArrivalNanoseconds);
