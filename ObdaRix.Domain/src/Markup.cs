namespace ObdaRix.Domain;

/// <summary>
/// Values line up by name with RecordingFormat.
/// </summary>
public enum MarkupRecordRequest { Video, Gif }

public enum MarkupTool
{
    /// <summary>No tool: a mark made by none (MarkGeometry leaves it as it is).</summary>
    None,
    Select,
    Arrow,
    Text,
    Rectangle,
    Oval,
    Line,
    Pencil,
    Highlighter,
    Pixelate,
    /// <summary>
    /// Steps is the last tool in declared order.
    /// </summary>
    Steps,
}

public enum PencilMode { Full, Plain }

public enum TextLook { Plain, Outlined, Label }

/// <summary>
/// Both means microphone and computer sound together.
/// </summary>
public enum RecordingAudio { None, Microphone, ComputerSound, Both }

public enum RecordingFormat { Video, Gif }
