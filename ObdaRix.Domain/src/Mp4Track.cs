/*
 * Records an MP4 track as a video flag plus each sample's time, size and sync flag.
 */
using System.Collections.Immutable;

namespace ObdaRix.Domain;

public readonly record struct Mp4Sample(TimeSpan Time, long Size, bool IsSync);

public sealed record Mp4Track(bool IsVideo, ImmutableArray<Mp4Sample> Samples);
