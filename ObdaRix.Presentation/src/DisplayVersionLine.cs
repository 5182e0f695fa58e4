namespace ObdaRix.Presentation;

/// A label and its value, as one version line shows them.
public sealed record DisplayVersionLine(string Label, string Value);
