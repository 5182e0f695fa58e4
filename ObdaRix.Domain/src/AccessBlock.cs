namespace ObdaRix.Domain;

/// <summary> Why the display's access is blocked. </summary>
public enum AccessBlock
{
    /// <summary>
    /// TrialEnded, SignedOut and PictureTimeUsedUp each give a separate reason for the block.
    /// </summary>
    TrialEnded,
    VerificationRequired,
    SignedOut,
    PictureTimeUsedUp,
}
