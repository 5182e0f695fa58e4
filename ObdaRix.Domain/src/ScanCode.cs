namespace ObdaRix.Domain;

/// <summary>A Windows set 1 scan code, and whether it is an extended key.</summary>
public readonly record struct ScanCode (ushort Code, bool IsExtended);
