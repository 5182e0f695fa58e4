namespace ObdaRix.Infrastructure.Account;

[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Text.Json.SourceGeneration", "10.0.13.11305")]
[global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ObdaRix.Infrastructure.Account.EmailCodeRequest))]
[global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ObdaRix.Infrastructure.Account.EmailVerifyRequest))]
[global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ObdaRix.Infrastructure.Account.AppleSignInRequest))]
[global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ObdaRix.Infrastructure.Account.GoogleSignInRequest))]
[global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ObdaRix.Infrastructure.Account.CodeRequestedAnswer))]
[global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ObdaRix.Infrastructure.Account.SignInAnswer))]
[global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ObdaRix.Infrastructure.Account.EntitlementAnswer))]
[global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ObdaRix.Infrastructure.Account.CheckoutLinkAnswer))]
[global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ObdaRix.Infrastructure.Account.ManageLinkAnswer))]
[global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ObdaRix.Infrastructure.Account.ServerTimeAnswer))]
[global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ObdaRix.Infrastructure.Account.ErrorAnswer))]
[global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ObdaRix.Infrastructure.Account.GoogleTokenAnswer))]
[global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ObdaRix.Infrastructure.Account.AppleUser))]
[global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ObdaRix.Infrastructure.Account.SnapshotHeader))]
[global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ObdaRix.Infrastructure.Account.SnapshotClaims))]
[global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ObdaRix.Infrastructure.Account.StoredSession))]
[global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::ObdaRix.Infrastructure.Account.SmoothnessSharePayload))]
[global::System.Text.Json.Serialization.JsonSourceGenerationOptionsAttribute(NumberHandling = global::System.Text.Json.Serialization.JsonNumberHandling.Strict, RespectNullableAnnotations = true, RespectRequiredConstructorParameters = true, PropertyNamingPolicy = global::System.Text.Json.Serialization.JsonKnownNamingPolicy.CamelCase, DefaultIgnoreCondition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull)]
internal sealed partial class AccountJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
{
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<bool>? _Boolean;
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<double>? _Double;
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<double?>? _NullableDouble;
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Infrastructure.Account.AppleSignInRequest>? _AppleSignInRequest;
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Infrastructure.Account.AppleUser>? _AppleUser;
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Infrastructure.Account.AppleUserName>? _AppleUserName;
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Infrastructure.Account.CheckoutLinkAnswer>? _CheckoutLinkAnswer;
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Infrastructure.Account.CodeRequestedAnswer>? _CodeRequestedAnswer;
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Infrastructure.Account.DeviceDescription>? _DeviceDescription;
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Infrastructure.Account.EmailCodeRequest>? _EmailCodeRequest;
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Infrastructure.Account.EmailVerifyRequest>? _EmailVerifyRequest;
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Infrastructure.Account.EntitlementAnswer>? _EntitlementAnswer;
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Infrastructure.Account.ErrorAnswer>? _ErrorAnswer;
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Infrastructure.Account.GoogleSignInRequest>? _GoogleSignInRequest;
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Infrastructure.Account.GoogleTokenAnswer>? _GoogleTokenAnswer;
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Infrastructure.Account.ManageLinkAnswer>? _ManageLinkAnswer;
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Infrastructure.Account.ServerTimeAnswer>? _ServerTimeAnswer;
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Infrastructure.Account.SignInAnswer>? _SignInAnswer;
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Infrastructure.Account.SmoothnessSharePayload>? _SmoothnessSharePayload;
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Infrastructure.Account.SmoothnessSharePayload.ComputerPart>? _ComputerPart;
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Infrastructure.Account.SmoothnessSharePayload.DisplayPart>? _DisplayPart;
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Infrastructure.Account.SmoothnessSharePayload.MeasurementPart>? _MeasurementPart;
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Infrastructure.Account.SmoothnessSharePayload.PanelPart>? _PanelPart;
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Infrastructure.Account.SmoothnessSharePayload.StreamPart>? _StreamPart;
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Infrastructure.Account.SnapshotClaims>? _SnapshotClaims;
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Infrastructure.Account.SnapshotHeader>? _SnapshotHeader;
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Infrastructure.Account.StoredSession>? _StoredSession;
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.DateTimeOffset>? _DateTimeOffset;
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.DateTimeOffset?>? _NullableDateTimeOffset;
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Guid>? _Guid;
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Text.Json.JsonElement>? _JsonElement;
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Text.Json.JsonElement?>? _NullableJsonElement;
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<int>? _Int32;
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<int?>? _NullableInt32;
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<string>? _String;

    private const global::System.Reflection.BindingFlags InstanceMemberBindingFlags = global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic;

    /// <summary>
    /// Defines the source generated JSON serialization contract metadata for a given type.
    /// </summary>
#pragma warning disable SYSLIB1220 // Suppress analyzer warning from optimized code paths
#pragma warning disable SYSLIB1222 // https://github.com/dotnet/runtime/issues/110310
    public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<bool> Boolean
    {
        get => _Boolean ?? (_Boolean = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<bool>)Options.GetTypeInfo(typeof(bool)));
    }
#pragma warning restore SYSLIB1220
#pragma warning restore SYSLIB1222

    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<bool> Create_Boolean(global::System.Text.Json.JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<bool>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<bool> jsonTypeInfo))
        {
            jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<bool>(options, global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.BooleanConverter);
        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// Defines the source generated JSON serialization contract metadata for a given type.
    /// </summary>
#pragma warning disable SYSLIB1220 // Suppress analyzer warning from optimized code paths
#pragma warning disable SYSLIB1222 // https://github.com/dotnet/runtime/issues/110310
    public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<double> Double
    {
        get => _Double ?? (_Double = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<double>)Options.GetTypeInfo(typeof(double)));
    }
#pragma warning restore SYSLIB1220
#pragma warning restore SYSLIB1222

    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<double> Create_Double(global::System.Text.Json.JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<double>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<double> jsonTypeInfo))
        {
            jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<double>(options, global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.DoubleConverter);
        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// Defines the source generated JSON serialization contract metadata for a given type.
    /// </summary>
#pragma warning disable SYSLIB1220 // Suppress analyzer warning from optimized code paths
#pragma warning disable SYSLIB1222 // https://github.com/dotnet/runtime/issues/110310
    public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<double?> NullableDouble
    {
        get => _NullableDouble ?? (_NullableDouble = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<double?>)Options.GetTypeInfo(typeof(double?)));
    }
#pragma warning restore SYSLIB1220
#pragma warning restore SYSLIB1222

    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<double?> Create_NullableDouble(global::System.Text.Json.JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<double?>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<double?> jsonTypeInfo))
        {
            global::System.Text.Json.Serialization.JsonConverter converter = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.GetNullableConverter<double>(options);
            jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<double?>(options, converter);
        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// Defines the source generated JSON serialization contract metadata for a given type.
    /// </summary>
#pragma warning disable SYSLIB1220 // Suppress analyzer warning from optimized code paths
#pragma warning disable SYSLIB1222 // https://github.com/dotnet/runtime/issues/110310
    public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Infrastructure.Account.AppleSignInRequest> AppleSignInRequest
    {
        get => _AppleSignInRequest ?? (_AppleSignInRequest = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Infrastructure.Account.AppleSignInRequest>)Options.GetTypeInfo(typeof(global::ObdaRix.Infrastructure.Account.AppleSignInRequest)));
    }
#pragma warning restore SYSLIB1220
#pragma warning restore SYSLIB1222

    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Infrastructure.Account.AppleSignInRequest> Create_AppleSignInRequest(global::System.Text.Json.JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::ObdaRix.Infrastructure.Account.AppleSignInRequest>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Infrastructure.Account.AppleSignInRequest> jsonTypeInfo))
        {
            global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::ObdaRix.Infrastructure.Account.AppleSignInRequest> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::ObdaRix.Infrastructure.Account.AppleSignInRequest>
            {
                ObjectCreator = null,
                ObjectWithParameterizedConstructorCreator = static args => new global::ObdaRix.Infrastructure.Account.AppleSignInRequest((string)args[0], (string)args[1], (string)args[2], (global::ObdaRix.Infrastructure.Account.DeviceDescription)args[3]),
                PropertyMetadataInitializer = _ => AppleSignInRequestPropInit(options),
                ConstructorParameterMetadataInitializer = AppleSignInRequestCtorParamInit,
                ConstructorAttributeProviderFactory = static () => typeof(global::ObdaRix.Infrastructure.Account.AppleSignInRequest).GetConstructor(InstanceMemberBindingFlags, binder: null, [typeof(string), typeof(string), typeof(string), typeof(global::ObdaRix.Infrastructure.Account.DeviceDescription)], modifiers: null),
                SerializeHandler = AppleSignInRequestSerializeHandler
            };

            jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::ObdaRix.Infrastructure.Account.AppleSignInRequest>(options, objectInfo);
            jsonTypeInfo.NumberHandling = null;

        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }
    private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] AppleSignInRequestPropInit(global::System.Text.Json.JsonSerializerOptions options)
    {
        var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[4];

        var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::ObdaRix.Infrastructure.Account.AppleSignInRequest),
            Converter = null,
            Getter = static obj => ((global::ObdaRix.Infrastructure.Account.AppleSignInRequest)obj).IdentityToken,
            Setter = static (obj, value) => { throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."); },
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "IdentityToken",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::ObdaRix.Infrastructure.Account.AppleSignInRequest).GetProperty("IdentityToken", InstanceMemberBindingFlags, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
        };
        properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);
        properties[0].IsGetNullable = false;
        properties[0].IsSetNullable = false;


        var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::ObdaRix.Infrastructure.Account.AppleSignInRequest),
            Converter = null,
            Getter = static obj => ((global::ObdaRix.Infrastructure.Account.AppleSignInRequest)obj).Nonce,
            Setter = static (obj, value) => { throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."); },
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Nonce",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::ObdaRix.Infrastructure.Account.AppleSignInRequest).GetProperty("Nonce", InstanceMemberBindingFlags, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
        };
        properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);
        properties[1].IsGetNullable = false;
        properties[1].IsSetNullable = false;


        var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::ObdaRix.Infrastructure.Account.AppleSignInRequest),
            Converter = null,
            Getter = static obj => ((global::ObdaRix.Infrastructure.Account.AppleSignInRequest)obj).Name,
            Setter = static (obj, value) => { throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."); },
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Name",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::ObdaRix.Infrastructure.Account.AppleSignInRequest).GetProperty("Name", InstanceMemberBindingFlags, null, typeof(string), global::System.Array.Empty<global::System.Type>(), null),
        };
        properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info2);

        var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::ObdaRix.Infrastructure.Account.DeviceDescription?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::ObdaRix.Infrastructure.Account.AppleSignInRequest),
            Converter = null,
            Getter = static obj => ((global::ObdaRix.Infrastructure.Account.AppleSignInRequest)obj).Device,
            Setter = static (obj, value) => { throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."); },
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Device",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::ObdaRix.Infrastructure.Account.AppleSignInRequest).GetProperty("Device", InstanceMemberBindingFlags, null, typeof(global::ObdaRix.Infrastructure.Account.DeviceDescription), global::System.Array.Empty<global::System.Type>(), null),
        };
        properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info3);
        properties[3].IsGetNullable = false;
        properties[3].IsSetNullable = false;

        return properties;
    }

    private void AppleSignInRequestSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::ObdaRix.Infrastructure.Account.AppleSignInRequest? value)
    {
        if (value is null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartObject();

        var __value_IdentityToken = value.IdentityToken;
        if (__value_IdentityToken != null)
        {
            writer.WriteString(PropName_identityToken, __value_IdentityToken);
        }
        var __value_Nonce = value.Nonce;
        if (__value_Nonce != null)
        {
            writer.WriteString(PropName_nonce, __value_Nonce);
        }
        var __value_Name = value.Name;
        if (__value_Name != null)
        {
            writer.WriteString(PropName_name, __value_Name);
        }
        var __value_Device = value.Device;
        if (__value_Device is not null)
        {
            writer.WritePropertyName(PropName_device);
            DeviceDescriptionSerializeHandler(writer, __value_Device); // DeviceDescription?
        }

        writer.WriteEndObject();
    }

    private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] AppleSignInRequestCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
    {
        new()
        {
            Name = "IdentityToken",
            ParameterType = typeof(string),
            Position = 0,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = false
        },
        new()
        {
            Name = "Nonce",
            ParameterType = typeof(string),
            Position = 1,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = false
        },
        new()
        {
            Name = "Name",
            ParameterType = typeof(string),
            Position = 2,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = true
        },
        new()
        {
            Name = "Device",
            ParameterType = typeof(global::ObdaRix.Infrastructure.Account.DeviceDescription),
            Position = 3,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = false
        }
    };

    /// <summary>
    /// Defines the source generated JSON serialization contract metadata for a given type.
    /// </summary>
#pragma warning disable SYSLIB1220 // Suppress analyzer warning from optimized code paths
#pragma warning disable SYSLIB1222 // https://github.com/dotnet/runtime/issues/110310
    public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Infrastructure.Account.AppleUser> AppleUser
    {
        get => _AppleUser ?? (_AppleUser = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Infrastructure.Account.AppleUser>)Options.GetTypeInfo(typeof(global::ObdaRix.Infrastructure.Account.AppleUser)));
    }
#pragma warning restore SYSLIB1220
#pragma warning restore SYSLIB1222

    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Infrastructure.Account.AppleUser> Create_AppleUser(global::System.Text.Json.JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::ObdaRix.Infrastructure.Account.AppleUser>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Infrastructure.Account.AppleUser> jsonTypeInfo))
        {
            global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::ObdaRix.Infrastructure.Account.AppleUser> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::ObdaRix.Infrastructure.Account.AppleUser>
            {
                ObjectCreator = null,
                ObjectWithParameterizedConstructorCreator = static args => new global::ObdaRix.Infrastructure.Account.AppleUser((global::ObdaRix.Infrastructure.Account.AppleUserName?)args[0]),
                PropertyMetadataInitializer = _ => AppleUserPropInit(options),
                ConstructorParameterMetadataInitializer = AppleUserCtorParamInit,
                ConstructorAttributeProviderFactory = static () => typeof(global::ObdaRix.Infrastructure.Account.AppleUser).GetConstructor(InstanceMemberBindingFlags, binder: null, [typeof(global::ObdaRix.Infrastructure.Account.AppleUserName)], modifiers: null),
                SerializeHandler = AppleUserSerializeHandler
            };

            jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::ObdaRix.Infrastructure.Account.AppleUser>(options, objectInfo);
            jsonTypeInfo.NumberHandling = null;

        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }
    private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] AppleUserPropInit(global::System.Text.Json.JsonSerializerOptions options)
    {
        var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[1];

        var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::ObdaRix.Infrastructure.Account.AppleUserName?>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::ObdaRix.Infrastructure.Account.AppleUser),
            Converter = null,
            Getter = static obj => ((global::ObdaRix.Infrastructure.Account.AppleUser)obj).Name,
            Setter = static (obj, value) => { throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."); },
            IgnoreCondition = null,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = null,
            PropertyName = "Name",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::ObdaRix.Infrastructure.Account.AppleUser).GetProperty("Name", InstanceMemberBindingFlags, null, typeof(global::ObdaRix.Infrastructure.Account.AppleUserName), global::System.Array.Empty<global::System.Type>(), null),
        };
        properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);

        return properties;
    }

    private void AppleUserSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::ObdaRix.Infrastructure.Account.AppleUser? value)
    {
        if (value is null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartObject();

        var __value_Name = value.Name;
        if (__value_Name is not null)
        {
            writer.WritePropertyName(PropName_name);
            AppleUserNameSerializeHandler(writer, __value_Name); // AppleUserName?
        }

        writer.WriteEndObject();
    }

    private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] AppleUserCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
    {
        new()
        {
            Name = "Name",
            ParameterType = typeof(global::ObdaRix.Infrastructure.Account.AppleUserName),
            Position = 0,
            HasDefaultValue = true,
            DefaultValue = null,
            IsNullable = true
        }
    };

    /// <summary>
    /// Defines the source generated JSON serialization contract metadata for a given type.
    /// </summary>
#pragma warning disable SYSLIB1220 // Suppress analyzer warning from optimized code paths
#pragma warning disable SYSLIB1222 // https://github.com/dotnet/runtime/issues/110310
    public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Infrastructure.Account.AppleUserName> AppleUserName
    {
        get => _AppleUserName ?? (_AppleUserName = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Infrastructure.Account.AppleUserName>)Options.GetTypeInfo(typeof(global::ObdaRix.Infrastructure.Account.AppleUserName)));
    }
#pragma warning restore SYSLIB1220
#pragma warning restore SYSLIB1222

    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Infrastructure.Account.AppleUserName> Create_AppleUserName(global::System.Text.Json.JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::ObdaRix.Infrastructure.Account.AppleUserName>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Infrastructure.Account.AppleUserName> jsonTypeInfo))
        {
            global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::ObdaRix.Infrastructure.Account.AppleUserName> objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::ObdaRix.Infrastructure.Account.AppleUserName>
            {
                ObjectCreator = null,
                ObjectWithParameterizedConstructorCreator = static args => new global::ObdaRix.Infrastructure.Account.AppleUserName((string?)args[0], (string?)args[1]),
                PropertyMetadataInitializer = _ => AppleUserNamePropInit(options),
                ConstructorParameterMetadataInitializer = AppleUserNameCtorParamInit,
                ConstructorAttributeProviderFactory = static () => typeof(global::ObdaRix.Infrastructure.Account.AppleUserName).GetConstructor(InstanceMemberBindingFlags, binder: null, [typeof(string), typeof(string)], modifiers: null),
                SerializeHandler = AppleUserNameSerializeHandler
            };

            jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::ObdaRix.Infrastructure.Account.AppleUserName>(options, objectInfo);
            jsonTypeInfo.NumberHandling = null;

        }

        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }
}
