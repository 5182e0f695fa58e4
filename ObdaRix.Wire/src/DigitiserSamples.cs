namespace ObdaRix.Wire;

/// <summary>The phase of a pen's or stylus's contact.</summary>
public static class PenPhase
{
    public const string Down = "down";
    public const string Move = "move";
    public const string Up = "up";
    public const string Hover = "hover";
    public const string Cancel = "cancel";
    public const string Enter = "enter";
    public const string Leave = "leave";

    /// <summary>Whether a sample with this phase carries a stylus identity.</summary>
    internal static bool CarriesStylus(string phase) =>
        phase is Down or Move or Up or Hover;

    /// <summary>
    /// Keep in step with the constants above; CarriesStylus is decided separately.
    /// </summary>
    internal static readonly string[] All = [Down, Move, Up, Hover, Cancel, Enter, Leave];
}

/// <summary>Which end of the stylus is in use.</summary>
public static class PenTool
{
    public const string Pen = "pen";
    public const string Eraser = "eraser";

    internal static readonly string[] All = [Pen, Eraser];
}

#if false // declared in Pen.cs
/// <summary>Each pen sample, in the order the host saw them.</summary>
public sealed record PenEvents(PenSample[] Samples) : IControlMessage
{
    /// <inheritdoc />
    public static ushort Kind => 40;

    /// <summary>
    /// Each sample is checked in place by FieldCheck.Samples; the record itself is returned
    /// unchanged.
    /// </summary>
    IControlMessage IControlMessage.Checked(FieldCheck check)
    {
        check.Samples(Samples);
        return this;
    }
}
#endif
