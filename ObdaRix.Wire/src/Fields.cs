using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace ObdaRix.Wire;

/// <summary>The checks of one <see cref="IControlMessage.Checked"/> call: clamping, closed
/// sets, absorbed fields, and the fields it had to drop, collected in order.</summary>
internal sealed partial class FieldCheck
{
    /// <summary>
    /// Bounds a batch and sizes the prefix table, so a batch never indexes past the prebuilt
    /// prefixes.
    /// </summary>
    private const int MaximumSamples = 64;

    /// <summary>The fields this check absorbed, in order.</summary>
    public List<string> Listed { get; } = [];

    /// <summary>Checks <paramref name="value"/> against the closed set <paramref
    /// name="closedSet"/>: <see langword="null"/> passes, a member passes, anything else is
    /// <see cref="ControlFault.UnsupportedValue"/>.</summary>
    [return: NotNullIfNotNull(nameof(value))]
    public static string? Token(string? value, string[] closedSet, string key, string prefix = "")
    {
        // The span cast uses ordinal equality on the set; a word differing only in case faults.
        if (value is not null && !((ReadOnlySpan<string>)closedSet).Contains(value))
        {
            throw new FieldFault(ControlFault.UnsupportedValue, prefix + key);
        }

        return value;
    }
    /// <summary>Absorbs <paramref name="value"/> unless it is a member of <paramref
    /// name="closedSet"/>: the field is dropped and listed rather than faulting.</summary>
    public string? Known(string? value, string[] closedSet, string key, string prefix = "")
    {
        // A null field is absent, not unknown, so it passes untouched and is never listed.
        if (value is null || ((ReadOnlySpan<string>)closedSet).Contains(value))
        {
            return value;
        }

        // The key is listed with its prefix, so a nested drop reads for example "samples[3].kind".
        Listed.Add(prefix + key);
        return null;
    }

    /// <summary>Reads <paramref name="value"/> against <paramref name="closedSet"/>: a word
    /// outside it is listed and read as <paramref name="fallback"/>.</summary>
    [return: NotNullIfNotNull(nameof(value))]
    public string? Recognised(string? value, string[] closedSet, string fallback, string key, string prefix = "")
        => value is null ? null : Known(value, closedSet, key, prefix) ?? fallback;

    /// <summary>Absorbs a field that is not delivered: a present value is listed, and the
    /// default is returned.</summary>
    public T? Dropped<T>(T? value, string key, string prefix = "")
    {
        if (value is not null)
        {
            Listed.Add(prefix + key);
        }

        // Returns the default whether or not a value was present; the caller never sees the
        // dropped value.
        return default;
    }

    /// <summary>Every sample of a batch, read in order: a sample read as null is absorbed and
    /// listed, the rest are kept and returned. 1 to 64 samples, <see
    /// cref="ControlFault.OutOfRange"/> outside it.</summary>
    public T[] Skippable<T>(T?[] samples, Func<T, FieldCheck, string, T?> read) where T : class
    {
        // Checked before the loop, so an empty batch or one of 65 faults instead of yielding an
        // empty or unindexable result.
        Within(samples.Length, 1, MaximumSamples, "samples");
        var kept = new List<T>(samples.Length);
        for (var I = 0; I < samples.Length; I++)
        {
            // The null-forgiving read assumes no element of the batch is null; the reader decides
            // what a sample becomes.
            var sample = read(samples[I]!, this, SamplePrefixes[I]);
            if (sample is null)
            {
                // Lists the whole sample by index, beside whatever the reader listed under that
                // sample's prefix.
                Listed.Add($"samples[{I}]");
            }
            else
            {
                kept.Add(sample);
            }
        }

        // Kept samples stay in their order; with 5 samples and sample 2 read as null, 4 come back
        // and "samples[2]" is listed.
        return [.. kept];
    }

    /// <summary>A carrier whose key set is <paramref name="carried"/>: anything outside it is
    /// absorbed into this check and reported, never delivered.</summary>
    public CarriedKeys Carrying(string prefix, string[] carried) => new(this, prefix, carried);

    /// <summary>Checks <paramref name="value"/> against its bounds: a value outside them is
    /// listed and clamped.</summary>
    public long Clamp(long value, long least, long most, string key, string prefix = "")
    {
        // Inclusive on both ends, so a value equal to either bound passes unlisted.
        if (value >= least && value <= most)
        {
            return value;
        }

        Listed.Add(prefix + key);
        // For bounds 0 to 100, a value of 250 is listed and read as 100, and -7 as 0.
        return Math.Clamp(value, least, most);
    }

    /// <summary>One field or none: clamps when present.</summary>
    public long? Clamp(long? value, long least, long most, string key, string prefix = "")
        => value is not { } present ? null : Clamp(present, least, most, key, prefix);

    /// <summary>The value when it lies between the bounds, <see
    /// cref="ControlFault.OutOfRange"/> otherwise.</summary>
    public static long Within(long value, long least, long most, string key, string prefix = "")
        => value >= least && value <= most
            ? value
            : throw new FieldFault(ControlFault.OutOfRange, prefix + key);

    /// <summary>One field or none: must lie between the bounds when present.</summary>
    public static void Within(long? value, long least, long most, string key, string prefix = "")
    {
        // An absent field always passes; only a present one is bound.
        if (value is { } present)
        {
            Within(present, least, most, key, prefix);
        }
    }

    /// <summary>Faults with <see cref="ControlFault.InvalidField"/> when <paramref
    /// name="holds"/> does not hold.</summary>
    public static void Require(bool holds, string key, string prefix = "")
    {
        if (!holds)
        {
            throw new FieldFault(ControlFault.InvalidField, prefix + key);
        }
    }

    /// <summary>The two fields must be present together or not at all.</summary>
    public static void Paired(long? first, long? second, string firstKey, string secondKey, string prefix = "")
    {
        // Faults on the first key when only the second is present, and on the second when only the
        // first is.
        Require(first.HasValue || !second.HasValue, firstKey, prefix);
        Require(second.HasValue || !first.HasValue, secondKey, prefix);
    }

    /// <summary>At most <paramref name="maximum"/> bytes of UTF-8, <see
    /// cref="ControlFault.OutOfRange"/> otherwise.</summary>
    public static void Bytes(string? value, int maximum, string key, string prefix = "")
    {
        // Counts encoded bytes rather than characters: a 10-character name of three-byte
        // characters is 30 bytes.
        if (value is not null && Encoding.UTF8.GetByteCount(value) > maximum)
        {
            throw new FieldFault(ControlFault.OutOfRange, prefix + key);
        }
    }

    /// <summary>Each sample's prefix, built once so reading a batch allocates none.</summary>
    private static readonly string[] SamplePrefixes = [.. Enumerable.Range(0, MaximumSamples).Select(index => $"samples[{index}].")];
}

/// <summary>A value-type grammar for the carriers that absorb unknown keys.</summary>
internal readonly record struct CarriedKeys(FieldCheck Check, string Prefix, string[] Carried)
{
    /// <summary>Absorbs <paramref name="value"/> when <paramref name="key"/> is not one of the
    /// carrier's keys: listed, never delivered.</summary>
    public T? Kept<T>(T? value, string key)
        => Carried.Contains(key) ? value : Check.Dropped(value, key, Prefix);
}
