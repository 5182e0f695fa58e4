using ObdaRix.Application;
using ObdaRix.Domain;

namespace ObdaRix.Presentation;

/// <summary>The result of a recording selection: exactly what the recorder is asked for.</summary>
public sealed record RecordingPick(FrozenScreen Screen, ScreenRect Area, RecordingFormat? Format,
    WindowFrame? Window, IReadOnlyList<MonitorArea> Monitors);
