namespace ObdaRix.Application;

/// <summary>One touch contact.</summary>
public sealed record TouchContact(int Id, int X, int Y, bool InContact, bool Cancelled = false);
