namespace ObdaRix.Domain;

/// <summary> The parts of a recording's timeline. </summary>
public enum TimelinePart { Track, Start, End, Playhead }
