using ObdaRix.Application;

namespace ObdaRix.Tests.Infrastructure;

/// <summary>Keeps what was logged, for tests that go through code which logs.</summary>
internal sealed class TestLog : ILog
{
    public List<string> Lines { get; } = [];

    public void Write(LogLevel level, string category, string message)
    {
        lock (Lines)
        {
            Lines.Add($"{level} {category} {message}");
        }
    }
}

/// <summary>A folder of its own under the temporary folder, deleted with everything in it.</summary>
internal sealed class TempFolder : IDisposable
{
    public string Path { get; } = Directory.CreateTempSubdirectory("obdarix-").FullName;

    public string File(string name) => System.IO.Path.Combine(Path, name);

    public void Dispose() => Directory.Delete(Path, recursive: true);
}
