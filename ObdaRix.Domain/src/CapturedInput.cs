/*
 * Models captured desktop input as a closed set of record kinds and tracks which key presses were
 * kept. CapturedKeys.Keeps is called per key event in arrival order, keeping every press and only
 * releases whose press it recorded, apart from an End key already down when capture began.
 */
namespace ObdaRix.Domain;

public abstract record CapturedInput
{
    /// <summary>
    /// The private constructor means only the nested records can derive from CapturedInput.
    /// </summary>
    private CapturedInput() { }

    public abstract CapturedInput Duplicate();

    public sealed record Key(ScanCode Code, bool IsUp, bool IsSwallowed = true) : CapturedInput
    {
        public override Key Duplicate() => new(this);
    }

    public sealed record PointerAt(DesktopPoint Point) : CapturedInput
    {
        public override PointerAt Duplicate() => new(this);
    }

    public sealed record Button(DesktopButton Which, bool IsUp) : CapturedInput
    {
        public override Button Duplicate() => new(this);
    }

    public sealed record Wheel(int Delta, bool IsHorizontal) : CapturedInput
    {
        public override Wheel Duplicate() => new(this);
    }

    public sealed record Touchpad(IReadOnlyList<TouchpadContact> Contacts) : CapturedInput
    {
        /// <summary>
        /// The record copy constructor copies the reference, so the duplicate shares the same
        /// Contacts list.
        /// </summary>
        public override Touchpad Duplicate() => new(this);
    }
}

// Remembers which key presses were kept, so that their releases are kept as well.
public sealed class CapturedKeys
{
    private readonly HashSet<ScanCode> kept;
    private bool isEndKeyHeldByWindows;

    public CapturedKeys(bool isEndKeyDown) =>
        (kept, isEndKeyHeldByWindows) = (new HashSet<ScanCode>(), isEndKeyDown);

    public bool Keeps(ScanCode code, bool isUp)
    {
        if (code == DesktopInputRouter.EndKey && isEndKeyHeldByWindows)
        {
            // The End key was already down when capture began: its release is not kept.
            isEndKeyHeldByWindows = !isUp;
            // A repeated End press while the flag is set returns true without entering kept, so
            // the later release still returns false and clears the flag.
            return !isUp;
        }

        if (isUp)
            return kept.Remove(code);

        kept.Add(code);
        return true;
    }
}
