using System.Text.Json;
using ObdaRix.Application;
using ObdaRix.Domain;
using ObdaRix.Infrastructure.Platform;

namespace ObdaRix.Host;

/// <summary>
/// The console record the Host keeps between runs: one JSON file, replaced whole on every save. A
/// record that fails its own check (<see cref="ConsoleRecord.Problem"/>) is neither written nor adopted.
/// </summary>
internal sealed class ConsoleRecordStore(string path, ILog log) : IConsoleRecords
{
    private const string Category = "console";

    public ConsoleRecord? Load()
    {
        ConsoleRecord? record;
        try
        {
            if (!File.Exists(path))
                return null;
            record = JsonSerializer.Deserialize<ConsoleRecord>(File.ReadAllBytes(path), ConsoleWireFormat.Options);
        }
        catch (Exception failure) when (failure is IOException or UnauthorizedAccessException or JsonException or NotSupportedException)
        {
            log.Write(LogLevel.Warning, Category, $"The console record could not be read: {failure.Message}");
            return null;
        }

        if (record?.Problem is { } problem)
        {
            log.Write(LogLevel.Warning, Category, $"The console record is refused: {problem}");
            return null;
        }

        return record;
    }

    public bool Save(ConsoleRecord record)
    {
        if (record.Problem is { } problem)
        {
            log.Write(LogLevel.Warning, Category, $"A console record is not written: {problem}");
            return false;
        }

        try
        {
            // Written beside the record and moved over it, so a crash leaves the old record or the
            // new one, never half of one.
            AtomicFile.Write(path, JsonSerializer.SerializeToUtf8Bytes(record, ConsoleWireFormat.Options));
            return true;
        }
        catch (Exception failure) when (failure is IOException or UnauthorizedAccessException or JsonException or NotSupportedException)
        {
            log.Write(LogLevel.Warning, Category, $"The console record could not be written: {failure.Message}");
            return false;
        }
    }
}
