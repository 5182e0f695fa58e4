namespace ObdaRix.Application;

/// <summary>
/// Where a screen capture went, the folder it was saved in, and whether the folder that
/// was asked for was missing.
/// </summary>
public sealed record SavedPicture(string Path, string Folder, bool FolderWasMissing);
