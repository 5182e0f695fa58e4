namespace ObdaRix.Presentation;

/// <summary>The shape of a connection's line in the link diagram.</summary>
public enum LinkLine { Solid, Dashed, Dotted }
