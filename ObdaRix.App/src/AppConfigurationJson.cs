namespace ObdaRix.App
{
    using System.Text.Json.Serialization;

    [global::System.Text.Json.Serialization.JsonSourceGenerationOptionsAttribute(RespectRequiredConstructorParameters = true, RespectNullableAnnotations = true)]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ObdaRix.App.AppConfiguration))]
    internal sealed partial class AppConfigurationJson : global::System.Text.Json.Serialization.JsonSerializerContext
    {
    }
}
