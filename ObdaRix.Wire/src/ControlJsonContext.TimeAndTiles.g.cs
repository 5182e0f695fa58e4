#nullable disable annotations

namespace ObdaRix.Wire;

internal sealed partial class ControlJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
{
    public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Wire.TilesReceived> TilesReceived
    {
        get => _TilesReceived ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Wire.TilesReceived>)Options.GetTypeInfo(typeof(global::ObdaRix.Wire.TilesReceived));
    }
    static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] TileLayoutCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]{
        new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
        {
            Name = "Tile",
            ParameterType = typeof(long),
            Position = 0,
            HasDefaultValue = false,
            DefaultValue = default,
            IsNullable = false,
        },
        new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
        {
            Name = "Columns",
            ParameterType = typeof(long),
            Position = 1,
            HasDefaultValue = false,
            DefaultValue = default,
            IsNullable = false,
        },
        new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
        {
            Name = "Rows",
            ParameterType = typeof(long),
            Position = 2,
            HasDefaultValue = false,
            DefaultValue = default,
            IsNullable = false,
        },
        new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
        {
            Name = "Width",
            ParameterType = typeof(long),
            Position = 3,
            HasDefaultValue = false,
            DefaultValue = default,
            IsNullable = false,
        },
        new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
        {
            Name = "Height",
            ParameterType = typeof(long),
            Position = 4,
            HasDefaultValue = false,
            DefaultValue = default,
            IsNullable = false,
        },
        new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
        {
            Name = "Compression",
            ParameterType = typeof(string),
            Position = 5,
            HasDefaultValue = false,
            DefaultValue = default,
            IsNullable = false,
        },
        new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
        {
            Name = "Skip",
            ParameterType = typeof(bool),
            Position = 6,
            HasDefaultValue = false,
            DefaultValue = default,
            IsNullable = false,
        },
        new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
        {
            Name = "Overlay",
            ParameterType = typeof(bool),
            Position = 7,
            HasDefaultValue = false,
            DefaultValue = default,
            IsNullable = false,
        },
    };
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Wire.TilesReceived> Create_TilesReceived(global::System.Text.Json.JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::ObdaRix.Wire.TilesReceived>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Wire.TilesReceived> jsonTypeInfo))
        {
            var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::ObdaRix.Wire.TilesReceived>
            {
                ObjectCreator = null,
                ObjectWithParameterizedConstructorCreator = static args => new global::ObdaRix.Wire.TilesReceived((long)args[0]!, (long)args[1]!),
                PropertyMetadataInitializer = _ => TilesReceivedPropInit(options),
                ConstructorParameterMetadataInitializer = TilesReceivedCtorParamInit,
                ConstructorAttributeProviderFactory = static () => typeof(global::ObdaRix.Wire.TilesReceived).GetConstructor(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, new global::System.Type[]{typeof(long), typeof(long)}),
                SerializeHandler = TilesReceivedSerializeHandler
            };

            jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::ObdaRix.Wire.TilesReceived>(options, objectInfo);
            jsonTypeInfo.NumberHandling = null;
        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }
    private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] TilesReceivedPropInit(global::System.Text.Json.JsonSerializerOptions options)
    {
        var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[2];

        var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<long>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::ObdaRix.Wire.TilesReceived),
            Converter = null,
            Getter = static obj => ((global::ObdaRix.Wire.TilesReceived)obj).Generation,
            Setter = static (obj, value) => throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Generation",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::ObdaRix.Wire.TilesReceived).GetProperty("Generation", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(long), global::System.Array.Empty<global::System.Type>(), null),
        };
        properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);

        var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<long>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::ObdaRix.Wire.TilesReceived),
            Converter = null,
            Getter = static obj => ((global::ObdaRix.Wire.TilesReceived)obj).Sequence,
            Setter = static (obj, value) => throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Sequence",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::ObdaRix.Wire.TilesReceived).GetProperty("Sequence", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(long), global::System.Array.Empty<global::System.Type>(), null),
        };
        properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);

        return properties;
    }

    private void TilesReceivedSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::ObdaRix.Wire.TilesReceived value)
    {
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }
        writer.WriteStartObject();
        writer.WriteNumber(PropName_generation, value.Generation);
        writer.WriteNumber(PropName_sequence, value.Sequence);
        writer.WriteEndObject();
    }
    static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] TilesReceivedCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]{
        new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
        {
            Name = "Generation",
            ParameterType = typeof(long),
            Position = 0,
            HasDefaultValue = false,
            DefaultValue = default,
            IsNullable = false,
        },
        new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
        {
            Name = "Sequence",
            ParameterType = typeof(long),
            Position = 1,
            HasDefaultValue = false,
            DefaultValue = default,
            IsNullable = false,
        },
    };
    public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Wire.TimeProbe> TimeProbe
    {
        get => _TimeProbe ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Wire.TimeProbe>)Options.GetTypeInfo(typeof(global::ObdaRix.Wire.TimeProbe));
    }
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Wire.TimeProbe> Create_TimeProbe(global::System.Text.Json.JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::ObdaRix.Wire.TimeProbe>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Wire.TimeProbe> jsonTypeInfo))
        {
            var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::ObdaRix.Wire.TimeProbe>
            {
                ObjectCreator = null,
                ObjectWithParameterizedConstructorCreator = static args => new global::ObdaRix.Wire.TimeProbe((long)args[0]!, (long)args[1]!),
                PropertyMetadataInitializer = _ => TimeProbePropInit(options),
                ConstructorParameterMetadataInitializer = TimeProbeCtorParamInit,
                ConstructorAttributeProviderFactory = static () => typeof(global::ObdaRix.Wire.TimeProbe).GetConstructor(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, new global::System.Type[]{typeof(long), typeof(long)}),
                SerializeHandler = TimeProbeSerializeHandler
            };

            jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::ObdaRix.Wire.TimeProbe>(options, objectInfo);
            jsonTypeInfo.NumberHandling = null;
        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }
    private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] TimeProbePropInit(global::System.Text.Json.JsonSerializerOptions options)
    {
        var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[2];

        var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<long>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::ObdaRix.Wire.TimeProbe),
            Converter = null,
            Getter = static obj => ((global::ObdaRix.Wire.TimeProbe)obj).Probe,
            Setter = static (obj, value) => throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Probe",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::ObdaRix.Wire.TimeProbe).GetProperty("Probe", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(long), global::System.Array.Empty<global::System.Type>(), null),
        };
        properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);

        var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<long>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::ObdaRix.Wire.TimeProbe),
            Converter = null,
            Getter = static obj => ((global::ObdaRix.Wire.TimeProbe)obj).Sent,
            Setter = static (obj, value) => throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Sent",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::ObdaRix.Wire.TimeProbe).GetProperty("Sent", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(long), global::System.Array.Empty<global::System.Type>(), null),
        };
        properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);

        return properties;
    }

    private void TimeProbeSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::ObdaRix.Wire.TimeProbe value)
    {
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }
        writer.WriteStartObject();
        writer.WriteNumber(PropName_probe, value.Probe);
        writer.WriteNumber(PropName_sent, value.Sent);
        writer.WriteEndObject();
    }
    static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] TimeProbeCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]{
        new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
        {
            Name = "Probe",
            ParameterType = typeof(long),
            Position = 0,
            HasDefaultValue = false,
            DefaultValue = default,
            IsNullable = false,
        },
        new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
        {
            Name = "Sent",
            ParameterType = typeof(long),
            Position = 1,
            HasDefaultValue = false,
            DefaultValue = default,
            IsNullable = false,
        },
    };
    public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Wire.TimeReply> TimeReply
    {
        get => _TimeReply ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Wire.TimeReply>)Options.GetTypeInfo(typeof(global::ObdaRix.Wire.TimeReply));
    }
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Wire.TimeReply> Create_TimeReply(global::System.Text.Json.JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::ObdaRix.Wire.TimeReply>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Wire.TimeReply> jsonTypeInfo))
        {
            var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::ObdaRix.Wire.TimeReply>
            {
                ObjectCreator = null,
                ObjectWithParameterizedConstructorCreator = static args => new global::ObdaRix.Wire.TimeReply((long)args[0]!, (long)args[1]!, (long)args[2]!, (long)args[3]!),
                PropertyMetadataInitializer = _ => TimeReplyPropInit(options),
                ConstructorParameterMetadataInitializer = TimeReplyCtorParamInit,
                ConstructorAttributeProviderFactory = static () => typeof(global::ObdaRix.Wire.TimeReply).GetConstructor(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, new global::System.Type[]{typeof(long), typeof(long), typeof(long), typeof(long)}),
                SerializeHandler = TimeReplySerializeHandler
            };

            jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::ObdaRix.Wire.TimeReply>(options, objectInfo);
            jsonTypeInfo.NumberHandling = null;
        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }
    private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] TimeReplyPropInit(global::System.Text.Json.JsonSerializerOptions options)
    {
        var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[4];

        var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<long>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::ObdaRix.Wire.TimeReply),
            Converter = null,
            Getter = static obj => ((global::ObdaRix.Wire.TimeReply)obj).Probe,
            Setter = static (obj, value) => throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Probe",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::ObdaRix.Wire.TimeReply).GetProperty("Probe", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(long), global::System.Array.Empty<global::System.Type>(), null),
        };
        properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);

        var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<long>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::ObdaRix.Wire.TimeReply),
            Converter = null,
            Getter = static obj => ((global::ObdaRix.Wire.TimeReply)obj).ProbeSent,
            Setter = static (obj, value) => throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "ProbeSent",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::ObdaRix.Wire.TimeReply).GetProperty("ProbeSent", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(long), global::System.Array.Empty<global::System.Type>(), null),
        };
        properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);

        var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<long>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::ObdaRix.Wire.TimeReply),
            Converter = null,
            Getter = static obj => ((global::ObdaRix.Wire.TimeReply)obj).Received,
            Setter = static (obj, value) => throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Received",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::ObdaRix.Wire.TimeReply).GetProperty("Received", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(long), global::System.Array.Empty<global::System.Type>(), null),
        };
        properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info2);

        var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<long>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::ObdaRix.Wire.TimeReply),
            Converter = null,
            Getter = static obj => ((global::ObdaRix.Wire.TimeReply)obj).Sent,
            Setter = static (obj, value) => throw new System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Sent",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::ObdaRix.Wire.TimeReply).GetProperty("Sent", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, typeof(long), global::System.Array.Empty<global::System.Type>(), null),
        };
        properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info3);

        return properties;
    }

    private void TimeReplySerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::ObdaRix.Wire.TimeReply value)
    {
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }
        writer.WriteStartObject();
        writer.WriteNumber(PropName_probe, value.Probe);
        writer.WriteNumber(PropName_probeSent, value.ProbeSent);
        writer.WriteNumber(PropName_received, value.Received);
        writer.WriteNumber(PropName_sent, value.Sent);
        writer.WriteEndObject();
    }
    static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] TimeReplyCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]{
        new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
        {
            Name = "Probe",
            ParameterType = typeof(long),
            Position = 0,
            HasDefaultValue = false,
            DefaultValue = default,
            IsNullable = false,
        },
        new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
        {
            Name = "ProbeSent",
            ParameterType = typeof(long),
            Position = 1,
            HasDefaultValue = false,
            DefaultValue = default,
            IsNullable = false,
        },
        new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
        {
            Name = "Received",
            ParameterType = typeof(long),
            Position = 2,
            HasDefaultValue = false,
            DefaultValue = default,
            IsNullable = false,
        },
        new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
        {
            Name = "Sent",
            ParameterType = typeof(long),
            Position = 3,
            HasDefaultValue = false,
            DefaultValue = default,
            IsNullable = false,
        },
    };
}
