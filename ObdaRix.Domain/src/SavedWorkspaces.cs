using System.Text.Json;
using System.Text.Json.Serialization;

namespace ObdaRix.Domain;

/// <summary>
/// The whole of the saved file: every workspace and the wire format. Named rather
/// than a bare list because a list would leave nothing to version the file by, and
/// the day the format changes the old ones have to be readable too.
/// </summary>
public sealed record SavedWorkspaces(int SchemaVersion, IReadOnlyList<Workspace> Workspaces)
{
    /// <summary>
    /// Raise this when the wire format changes; files with the old number then read as None.
    /// </summary>
    public const int CurrentSchema = 1;

    /// <summary>
    /// No nine workspaces. Rather than forcing one into existence, the switcher heads
    /// out empty: the first save asks which key the capture goes behind, and every
    /// other key stays free to take it. A workspace exists when it has something in it.
    /// </summary>
    public static SavedWorkspaces None { get; } = new(CurrentSchema, []);

    /// <summary>None when the file is empty, damaged, or a version this build has not met.</summary>
    public static SavedWorkspaces Read(string json)
    {
        try
        {
            var read = JsonSerializer.Deserialize<SavedWorkspaces>(json, Options);
            // A file from any other schema version reads as None rather than being misread under
            // this one's fields.
            return read is { SchemaVersion: CurrentSchema } ? read : None;
        }
        catch (JsonException)
        {
            // Only malformed JSON is caught; a value that is valid JSON but fails the converter
            // also arrives here, since it throws JsonException.
            return None;
        }
    }

    /// <summary>The string always reads back through Read: both directions allow exactly the surface either one produces.</summary>
    public string ToJson() => JsonSerializer.Serialize(this, Options);

    /// <summary>
    /// Web defaults make property names camelCase and matching case-insensitive; enums are written
    /// as names, so reordering an enum does not shift saved values.
    /// </summary>
    static readonly JsonSerializerOptions Options = new(JsonSerializerDefaults.Web)
    {
        Converters = { new JsonStringEnumConverter() },
        RespectNullableAnnotations = true,
        RespectRequiredConstructorParameters = true,
    };
}

/// <summary>
/// The number is the value rather than a property inside one, so a damaged N in the
/// file fails the read whole: that slot's chords would bind under one number while
/// every window under it restored under another.
/// </summary>
sealed class WorkspaceNumberConverter : JsonConverter<WorkspaceNumber>
{
    /// <summary>
    /// Anything outside 1 to 9 throws, so one bad number discards the whole file through Read's
    /// catch.
    /// </summary>
    public override WorkspaceNumber Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) =>
        WorkspaceNumber.Of(reader.GetInt32()) is { } number
            ? number
            : throw new JsonException("A workspace number is 1 to 9.");

    public override void Write(Utf8JsonWriter writer, WorkspaceNumber value, JsonSerializerOptions options) =>
        writer.WriteNumberValue(value.Value);
}
