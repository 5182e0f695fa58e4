using ObdaRix.Domain;
using ObdaRix.Wire;

namespace ObdaRix.Application;

// The wire half of the keyboard domain: what a reading said to what Domain knows,
// and the millionths conversion at the edge. Both directions live here so the
// view payload and the focus report compose one way instead of twice.
internal static class KeyboardWire
{
    private const double Millionths = 1_000_000;

    // A key plus how it carries: the device's usage code and the modifiers that
    // ride with the key instead of standing as samples of their own. The caps
    // lock's phase is its state, not the event itself: the wire says where to
    // land, so a dropped message cannot strand it half on.
    public static IEnumerable<KeyboardEvent> Events(KeyEvents message) =>
        message.Samples.Select(Event).OfType<KeyboardEvent>();

    public static KeyboardEvent? Event(KeyboardMouseSample sample) => sample switch
    {
        { Event: "keyDown", Usage: { } usage } => Key(down: true, usage, sample.Modifiers),
        { Event: "keyUp", Usage: { } usage } => Key(down: false, usage, sample.Modifiers),
        _ => null,
    };

    /// <summary>
    /// A null report becomes all-null focus; the secure and reveals flags are sent only when true
    /// and are otherwise left null.
    /// </summary>
    public static TextFocus Focus(TextFocusReport? report) => report is null
        ? new TextFocus(null, null, null, null)
        : new TextFocus(
            Rect(report.Frame),
            report.Caret is { } caret ? Rect(caret) : null,
            report.IsSecure ? true : null,
            report.Reveals ? true : null);

    public static PicturePoint Point(long x, long y) => new(Fraction(x), Fraction(y));

    /// <summary>
    /// Text samples become Text events; samples with neither a known phase and usage nor text are
    /// skipped by OfType.
    /// </summary>
    private static KeyboardEvent? Event(KeySample sample) => sample switch
    {
        { Event: "down", Usage: { } usage } => Key(down: true, usage, sample.Modifiers),
        { Event: "up", Usage: { } usage } => Key(down: false, usage, sample.Modifiers),
        { Text: { } text } => new KeyboardEvent.Text(text),
        _ => null,
    };

    /// <summary>
    /// The usage is truncated to ushort; only a key-down carries the caps-lock flag, read from the
    /// modifiers list.
    /// </summary>
    private static KeyboardEvent Key(bool down, long usage,
        IReadOnlyList<string>? modifiers) => down
            ? new KeyboardEvent.KeyDown((ushort)usage,
                modifiers?.Contains("capsLock") is true)
            : new KeyboardEvent.KeyUp((ushort)usage);

    private static MillionthsRect Rect(PictureRect rect) => new(
        Millionth(rect.X), Millionth(rect.Y), Millionth(rect.Width), Millionth(rect.Height));

    /// <summary>
    /// Out-of-range fractions are clamped first, so for example 0.25 becomes 250000 and 1.3 becomes
    /// 1000000.
    /// </summary>
    private static long Millionth(double fraction) =>
        (long)Math.Round(Math.Clamp(fraction, 0, 1) * Millionths);

    /// <summary>
    /// The inverse direction: 500000 millionths become 0.5, without clamping.
    /// </summary>
    private static double Fraction(long millionths) => millionths / Millionths;
}
