namespace ObdaRix.Domain;

/// <summary>The link a file picture is fitted against: its kind, the measured rate if any, the picture's rate and the size of a raw frame.</summary>
public readonly record struct FilesLinkBudget(LinkKind Link, BitRate? Measured, BitRate Picture, long RawFrameBits)
{
    /// <summary>Whether raw frames are sent.</summary>
    public bool IsRaw => RawFrameBits > 0;
}
