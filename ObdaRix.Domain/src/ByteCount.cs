namespace ObdaRix.Domain;

/// <summary>An amount of data, in bytes.</summary>
public readonly record struct ByteCount(long Bytes)
{
    /// <summary>No data at all.</summary>
    public static readonly ByteCount Zero = new(0);
}
