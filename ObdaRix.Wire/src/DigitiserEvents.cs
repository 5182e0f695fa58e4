namespace ObdaRix.Wire;

/// <summary>The phase of a touch, by the host's own tracking.</summary>
public static class PointerPhase
{
    /// <summary>
    /// These strings are the wire values; renaming one changes what the host must send, and
    /// anything else is reported as unknown.
    /// </summary>
    public const string Move = "move";
    public const string Press = "press";
    public const string Release = "release";
    public const string Cancel = "cancel";

    /// <summary>
    /// The list recognised values are checked against; a constant left out of it is treated as
    /// unknown.
    /// </summary>
    internal static readonly string[] All = [Move, Press, Release, Cancel];
}

/// <summary>A mouse button. The trackpad's press is its primary button.</summary>
public static class PointerButton
{
    public const string Primary = "primary";
    public const string Secondary = "secondary";

    /// <summary>
    /// A button not listed here is reported and dropped, so adding one means adding it here too.
    /// </summary>
    internal static readonly string[] All = [Primary, Secondary];
}

/// <summary>The phase of a gesture, by the host's own recognition of it.</summary>
public static class GesturePhase
{
    public const string Began = "began";
    public const string Changed = "changed";
    public const string Ended = "ended";
    public const string Cancelled = "cancelled";

    /// <summary>
    /// Matching is ordinal and case-sensitive, so "Began" is not "began".
    /// </summary>
    internal static readonly string[] All = [Began, Changed, Ended, Cancelled];
}

/// <summary>A scroll's inertia, by the host's own account of the scroll.</summary>
public static class MomentumPhase
{
    /// <summary>
    /// "none" is a real phase here, unlike in DesktopMomentum, which omits it.
    /// </summary>
    public const string None = "none";
    public const string Began = "began";
    public const string Changed = "changed";
    public const string Ended = "ended";

    internal static readonly string[] All = [None, Began, Changed, Ended];
}
