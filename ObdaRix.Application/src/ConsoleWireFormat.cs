using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace ObdaRix.Application;

/// <summary>
/// How the console messages between the users' apps and the Host travel over the pipe, and how the
/// console record is kept on disk: JSON, one message to a line, each message named by its "kind".
/// Both ends speak it: the Host's pipe server and the apps' link to it.
/// </summary>
/// <remarks>
/// Plain values only: computed members (a record's <see cref="Domain.ConsoleRecord.Problem"/>) are left
/// out, and a value that lacks a member its constructor needs, or holds null where none may stand, does
/// not read.
/// </remarks>
public static class ConsoleWireFormat
{
    /// <summary>The Host's pipe, \\.\pipe\ObdaRix.Host, the same for every session.</summary>
    public const string PipeName = "ObdaRix.Host";

    public static JsonSerializerOptions Options { get; } = new()
    {
        Converters = { new JsonStringEnumConverter() },
        IgnoreReadOnlyProperties = true,
        RespectNullableAnnotations = true,
        RespectRequiredConstructorParameters = true,
        TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { NameKinds } },
    };

    /// <summary>One message as the line that carries it, without the line's end.</summary>
    public static string Write(ConsoleMessage message) => JsonSerializer.Serialize(message, Options);

    /// <summary>The message a line carries, or null when it is no message this side knows.</summary>
    public static ConsoleMessage? Read(string line)
    {
        try
        {
            return JsonSerializer.Deserialize<ConsoleMessage>(line, Options);
        }
        catch (Exception failure) when (failure is JsonException or NotSupportedException)
        {
            return null;
        }
    }

    private static void NameKinds(JsonTypeInfo info)
    {
        if (info.Type != typeof(ConsoleMessage))
            return;

        info.PolymorphismOptions = new JsonPolymorphismOptions
        {
            TypeDiscriminatorPropertyName = "kind",
            DerivedTypes =
            {
                new(typeof(ConsoleAttach), "attach"),
                new(typeof(ConsoleAttached), "attached"),
                new(typeof(ConsolePublish), "publish"),
                new(typeof(ConsoleTake), "take"),
                new(typeof(ConsoleReleased), "released"),
                new(typeof(ConsoleHand), "hand"),
                new(typeof(ConsoleShutdown), "shutdown"),
                new(typeof(ConsoleShowing), "showing"),
            },
        };
    }
}
