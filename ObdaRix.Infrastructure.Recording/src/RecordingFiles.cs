using ObdaRix.Application;
using ObdaRix.Domain;

namespace ObdaRix.Infrastructure.Recording;

/// <summary>
/// The files a recording passes through: takes and copies in a scratch folder of their own,
/// and the moves and copies that save them.
/// </summary>
public sealed class RecordingFiles : IRecordingFiles
{
    private readonly string scratch = Path.Combine(Path.GetTempPath(), "ObdaRix", "Recordings");

    public string Scratch(string name)
    {
        Directory.CreateDirectory(scratch);
        return Path.Combine(scratch, name);
    }

    public bool FolderExists(string folder) => Directory.Exists(folder);

    /// <summary>The first name not yet taken in the folder: the base name, then "name (2)" and on.</summary>
    public string FreePath(string folder, string baseName, string extension)
    {
        Directory.CreateDirectory(folder);
        return Path.Combine(folder,
            ScreenshotFileName.Free(baseName, extension, name => File.Exists(Path.Combine(folder, name))));
    }

    public void Move(string source, string destination) => File.Move(source, destination);

    public void Copy(string source, string destination) => File.Copy(source, destination);

    public void Delete(string file) => File.Delete(file);

    /// <summary>Removes the scratch folder with every take and copy still in it.</summary>
    public void Clear()
    {
        if (Directory.Exists(scratch)) Directory.Delete(scratch, recursive: true);
    }
}
