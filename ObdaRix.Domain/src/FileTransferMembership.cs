namespace ObdaRix.Domain;

/// <summary>The file transfer batch a frame belongs to, if any, and whether it was refused.</summary>
public readonly record struct FileTransferMembership(int? Batch, bool IsRefused);
