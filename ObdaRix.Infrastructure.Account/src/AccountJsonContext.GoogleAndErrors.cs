/*
 * Describes to System.Text.Json how to read and write ErrorAnswer, GoogleSignInRequest and
 * EntitlementAnswer, and exposes a cached metadata accessor for GoogleTokenAnswer. Each public
 * accessor caches whatever Options.GetTypeInfo returns for its type. Each Create_ method either
 * takes metadata built around a converter found in the options, or assembles object metadata from
 * four parts: a constructor delegate, a property initializer, a constructor-parameter initializer
 * and a direct write handler. Reading goes through the parameterized constructors because every
 * setter throws. Writing leaves out members whose value is null.
 */
#nullable disable warnings

using System;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using ObdaRix.Domain;

namespace ObdaRix.Infrastructure.Account;

internal sealed partial class AccountJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
{
    /// <summary>
    /// Fills _ErrorAnswer on first read and reuses it afterwards; ??= is not atomic, so two threads
    /// reading at once may both call GetTypeInfo, and the later assignment wins. The cast assumes
    /// the options resolve ErrorAnswer to a JsonTypeInfo&lt;ErrorAnswer&gt;.
    /// </summary>
    public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Domain.ErrorAnswer> ErrorAnswer
    {
        get => _ErrorAnswer ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Domain.ErrorAnswer>)Options.GetTypeInfo(typeof(global::ObdaRix.Domain.ErrorAnswer));
    }

    /// <summary>
    /// Builds the metadata for ErrorAnswer from the given options. When the options hold a
    /// converter for ErrorAnswer, TryGetTypeInfoForRuntimeCustomConverter returns metadata built
    /// around that converter, and the object description below is skipped.
    /// </summary>
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Domain.ErrorAnswer> Create_ErrorAnswer(global::System.Text.Json.JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::ObdaRix.Domain.ErrorAnswer>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Domain.ErrorAnswer> jsonTypeInfo))
        {
            // ObjectCreator is null, so no instance is made without arguments; reading collects
            // the JSON values and hands them to the five-argument constructor.
            var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::ObdaRix.Domain.ErrorAnswer>
            {
                // The args array follows the Position values in ErrorAnswerCtorParamInit, so
                // args[1] is RetryAfterSeconds and args[4] is AttemptsLeft; reordering one list
                // without the other makes these casts pick the wrong values.
                ObjectCreator = null,
                ObjectWithParameterizedConstructorCreator = static args => new global::ObdaRix.Domain.ErrorAnswer(
                    (string)args[0],
                    (global::System.Nullable<int>)args[1],
                    (string)args[2],
                    (global::System.Nullable<int>)args[3],
                    (global::System.Nullable<int>)args[4]),
                PropertyMetadataInitializer = _ => ErrorAnswerPropInit(options),
                ConstructorParameterMetadataInitializer = ErrorAnswerCtorParamInit,
                ConstructorAttributeProviderFactory = static () => typeof(global::ObdaRix.Domain.ErrorAnswer).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, [typeof(string), typeof(global::System.Nullable<int>), typeof(string), typeof(global::System.Nullable<int>), typeof(global::System.Nullable<int>)], modifiers: null),
                SerializeHandler = ErrorAnswerSerializeHandler
            };

            // CreateObjectInfo binds the description to these options; the property and parameter
            // initializers are passed as delegates rather than run here.
            jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo(options, objectInfo);
            // A null NumberHandling sets no type-level override, so number handling falls back to
            // the options.
            jsonTypeInfo.NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?);
        }

        // Runs on both branches, so even converter-backed metadata records this context as the
        // resolver it came from.
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }
    /// <summary>
    /// Returns one descriptor for each of the five ErrorAnswer properties. Each getter reads the
    /// property from the boxed instance. Each setter throws InvalidOperationException, because the
    /// properties are init-only and values reach an instance only through the constructor. Unlike
    /// the GoogleSignInRequest properties, none of these is marked non-nullable after creation.
    /// </summary>
    private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] ErrorAnswerPropInit(global::System.Text.Json.JsonSerializerOptions options)
    {
        // The array size must equal the number of slots filled below; an unfilled slot would stay
        // null.
        var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[5];
        var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
        {
            // A null IgnoreCondition defers to the options' default ignore rule, and a null
            // JsonPropertyName means no attribute overrides the name, so the JSON name comes from
            // PropertyName and the options.
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::ObdaRix.Domain.ErrorAnswer),
            Converter = null,
            Getter = static obj => ((global::ObdaRix.Domain.ErrorAnswer)obj).Error,
            Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = default(global::System.Text.Json.Serialization.JsonIgnoreCondition?),
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
            PropertyName = "Error",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::ObdaRix.Domain.ErrorAnswer).GetProperty("Error", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(string), global::System.Array.Empty<global::System.Type>(), modifiers: null)
        };
        // CreatePropertyInfo turns the plain values into a JsonPropertyInfo tied to the options.
        var property0 = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);
        properties[0] = property0;
        // RetryAfterSeconds is an int?, so a JSON null or an absent member leaves it without a
        // value.
        var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Nullable<int>>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::ObdaRix.Domain.ErrorAnswer),
            Converter = null,
            Getter = static obj => ((global::ObdaRix.Domain.ErrorAnswer)obj).RetryAfterSeconds,
            Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = default(global::System.Text.Json.Serialization.JsonIgnoreCondition?),
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
            PropertyName = "RetryAfterSeconds",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::ObdaRix.Domain.ErrorAnswer).GetProperty("RetryAfterSeconds", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::System.Nullable<int>), global::System.Array.Empty<global::System.Type>(), modifiers: null)
        };
        // Slot 1 matches constructor position 1, keeping both lists in the same order.
        var property1 = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);
        properties[1] = property1;
        // Reason is a string that may be null, configured the same way as Error.
        var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::ObdaRix.Domain.ErrorAnswer),
            Converter = null,
            Getter = static obj => ((global::ObdaRix.Domain.ErrorAnswer)obj).Reason,
            Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = default(global::System.Text.Json.Serialization.JsonIgnoreCondition?),
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
            PropertyName = "Reason",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::ObdaRix.Domain.ErrorAnswer).GetProperty("Reason", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(string), global::System.Array.Empty<global::System.Type>(), modifiers: null)
        };
        // Slot 2 holds Reason.
        var property2 = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info2);
        properties[2] = property2;
        // Limit is an int?, described the same way as RetryAfterSeconds.
        var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Nullable<int>>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::ObdaRix.Domain.ErrorAnswer),
            Converter = null,
            Getter = static obj => ((global::ObdaRix.Domain.ErrorAnswer)obj).Limit,
            Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = default(global::System.Text.Json.Serialization.JsonIgnoreCondition?),
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
            PropertyName = "Limit",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::ObdaRix.Domain.ErrorAnswer).GetProperty("Limit", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::System.Nullable<int>), global::System.Array.Empty<global::System.Type>(), modifiers: null)
        };
        // Slot 3 holds Limit.
        var property3 = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info3);
        properties[3] = property3;
        // AttemptsLeft is the last int? member and fills the final slot.
        var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Nullable<int>>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::ObdaRix.Domain.ErrorAnswer),
            Converter = null,
            Getter = static obj => ((global::ObdaRix.Domain.ErrorAnswer)obj).AttemptsLeft,
            Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = default(global::System.Text.Json.Serialization.JsonIgnoreCondition?),
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
            PropertyName = "AttemptsLeft",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::ObdaRix.Domain.ErrorAnswer).GetProperty("AttemptsLeft", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::System.Nullable<int>), global::System.Array.Empty<global::System.Type>(), modifiers: null)
        };
        // Slot 4 is the last index of the five-element array.
        var property4 = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info4);
        properties[4] = property4;
        // The returned array sets the property order the serializer uses for this type.
        return properties;
    }

    /// <summary>
    /// Writes an ErrorAnswer straight to the writer without going through per-property metadata. A
    /// null instance becomes a JSON null, and each member is written only when its value is not
    /// null. For example, Error "busy" with RetryAfterSeconds 30 and the rest null gives an object
    /// with just those two members, in the fixed order Error, RetryAfterSeconds, Reason, Limit,
    /// AttemptsLeft.
    /// </summary>
    private void ErrorAnswerSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::ObdaRix.Domain.ErrorAnswer value)
    {
        if (value is null)
        {
            writer.WriteNullValue();
            return;
        }

        // The closing WriteEndObject below must pair with this call, or the writer rejects later
        // tokens.
        writer.WriteStartObject();

        // The getter is read once into a local, so the null test and the write use the same value.
        string __value_Error = value.Error;
        if (__value_Error != null)
        {
            // PropName_error supplies the member name, so the JSON name here comes from that field
            // and not from PropertyName.
            writer.WriteString(PropName_error, __value_Error);
        }

        // A null int? is skipped entirely, so the member is left out rather than written as null.
        global::System.Nullable<int> __value_RetryAfterSeconds = value.RetryAfterSeconds;
        if (__value_RetryAfterSeconds != null)
        {
            writer.WritePropertyName(PropName_retryAfterSeconds);
            // After the null check, serializing through the NullableInt32 metadata writes a plain
            // number, for example 30.
            global::System.Text.Json.JsonSerializer.Serialize(writer, __value_RetryAfterSeconds, NullableInt32);
        }

        // Reason follows the same skip-when-null rule as Error.
        string __value_Reason = value.Reason;
        if (__value_Reason != null)
        {
            writer.WriteString(PropName_reason, __value_Reason);
        }

        // Limit is written by name first, then its number through NullableInt32.
        global::System.Nullable<int> __value_Limit = value.Limit;
        if (__value_Limit != null)
        {
            writer.WritePropertyName(PropName_limit);
            global::System.Text.Json.JsonSerializer.Serialize(writer, __value_Limit, NullableInt32);
        }

        // AttemptsLeft is the last optional member and is written the same way.
        global::System.Nullable<int> __value_AttemptsLeft = value.AttemptsLeft;
        if (__value_AttemptsLeft != null)
        {
            writer.WritePropertyName(PropName_attemptsLeft);
            global::System.Text.Json.JsonSerializer.Serialize(writer, __value_AttemptsLeft, NullableInt32);
        }

        // Closes the object even when every member was skipped, which leaves an empty object.
        writer.WriteEndObject();
    }

    /// <summary>
    /// Describes the five constructor parameters in argument order. Each declares a default of null
    /// and is nullable, so JSON that lacks any member still builds an ErrorAnswer, with null in
    /// that slot. An input holding only an error string gives an instance whose four other values
    /// are null.
    /// </summary>
    private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] ErrorAnswerCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
    {
        new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
        {
            // Name is matched to the property of the same name, which links JSON members to
            // constructor arguments.
            Name = "Error",
            ParameterType = typeof(string),
            Position = 0,
            HasDefaultValue = true,
            DefaultValue = null,
            IsNullable = true
        },
        new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
        {
            // Position 1 must match the args[1] cast to int? in the constructor delegate.
            Name = "RetryAfterSeconds",
            ParameterType = typeof(global::System.Nullable<int>),
            Position = 1,
            HasDefaultValue = true,
            DefaultValue = null,
            IsNullable = true
        },
        new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
        {
            // Position 2 is Reason, cast to string in the constructor delegate.
            Name = "Reason",
            ParameterType = typeof(string),
            Position = 2,
            HasDefaultValue = true,
            DefaultValue = null,
            IsNullable = true
        },
        new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
        {
            // Position 3 is Limit.
            Name = "Limit",
            ParameterType = typeof(global::System.Nullable<int>),
            Position = 3,
            HasDefaultValue = true,
            DefaultValue = null,
            IsNullable = true
        },
        new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
        {
            // Position 4 is AttemptsLeft, the last constructor argument.
            Name = "AttemptsLeft",
            ParameterType = typeof(global::System.Nullable<int>),
            Position = 4,
            HasDefaultValue = true,
            DefaultValue = null,
            IsNullable = true
        },
    };

    /// <summary>
    /// Caches the GoogleSignInRequest metadata on first read, with the same non-atomic ??= as the
    /// ErrorAnswer accessor.
    /// </summary>
    public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Infrastructure.Account.GoogleSignInRequest> GoogleSignInRequest
    {
        get => _GoogleSignInRequest ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Infrastructure.Account.GoogleSignInRequest>)Options.GetTypeInfo(typeof(global::ObdaRix.Infrastructure.Account.GoogleSignInRequest));
    }

    /// <summary>
    /// Same pattern as Create_ErrorAnswer: metadata built around a converter from the options wins;
    /// otherwise object metadata is built around the three-argument constructor.
    /// </summary>
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Infrastructure.Account.GoogleSignInRequest> Create_GoogleSignInRequest(global::System.Text.Json.JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::ObdaRix.Infrastructure.Account.GoogleSignInRequest>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Infrastructure.Account.GoogleSignInRequest> jsonTypeInfo))
        {
            var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::ObdaRix.Infrastructure.Account.GoogleSignInRequest>
            {
                // There is no parameterless creation; args arrive in the order IdToken, Nonce,
                // Device, as set by GoogleSignInRequestCtorParamInit.
                ObjectCreator = null,
                ObjectWithParameterizedConstructorCreator = static args => new global::ObdaRix.Infrastructure.Account.GoogleSignInRequest(
                    (string)args[0],
                    (string)args[1],
                    (global::ObdaRix.Domain.DeviceDescription)args[2]),
                PropertyMetadataInitializer = _ => GoogleSignInRequestPropInit(options),
                ConstructorParameterMetadataInitializer = GoogleSignInRequestCtorParamInit,
                ConstructorAttributeProviderFactory = static () => typeof(global::ObdaRix.Infrastructure.Account.GoogleSignInRequest).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, [typeof(string), typeof(string), typeof(global::ObdaRix.Domain.DeviceDescription)], modifiers: null),
                SerializeHandler = GoogleSignInRequestSerializeHandler
            };

            // Binds the GoogleSignInRequest description to the options.
            jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo(options, objectInfo);
            jsonTypeInfo.NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?);
        }

        // Set on both branches, as for ErrorAnswer.
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }
    /// <summary>
    /// Builds three descriptors. After each JsonPropertyInfo is created, it is marked as
    /// non-nullable for both reading and writing, which the serializer can enforce when the options
    /// ask it to respect nullable annotations. The setters throw, as for ErrorAnswer.
    /// </summary>
    private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] GoogleSignInRequestPropInit(global::System.Text.Json.JsonSerializerOptions options)
    {
        // Three slots, one for each constructor parameter.
        var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[3];
        var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::ObdaRix.Infrastructure.Account.GoogleSignInRequest),
            Converter = null,
            Getter = static obj => ((global::ObdaRix.Infrastructure.Account.GoogleSignInRequest)obj).IdToken,
            Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = default(global::System.Text.Json.Serialization.JsonIgnoreCondition?),
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
            PropertyName = "IdToken",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::ObdaRix.Infrastructure.Account.GoogleSignInRequest).GetProperty("IdToken", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(string), global::System.Array.Empty<global::System.Type>(), modifiers: null)
        };
        // IsGetNullable and IsSetNullable can only be set on the created JsonPropertyInfo, so they
        // follow CreatePropertyInfo.
        var property0 = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);
        property0.IsGetNullable = false;
        property0.IsSetNullable = false;
        properties[0] = property0;
        // Nonce is a string marked non-nullable, like IdToken.
        var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::ObdaRix.Infrastructure.Account.GoogleSignInRequest),
            Converter = null,
            Getter = static obj => ((global::ObdaRix.Infrastructure.Account.GoogleSignInRequest)obj).Nonce,
            Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = default(global::System.Text.Json.Serialization.JsonIgnoreCondition?),
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
            PropertyName = "Nonce",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::ObdaRix.Infrastructure.Account.GoogleSignInRequest).GetProperty("Nonce", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(string), global::System.Array.Empty<global::System.Type>(), modifiers: null)
        };
        // Marks Nonce non-nullable after creation, as for IdToken.
        var property1 = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);
        property1.IsGetNullable = false;
        property1.IsSetNullable = false;
        properties[1] = property1;
        // Device is a nested DeviceDescription object, not a string.
        var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::ObdaRix.Domain.DeviceDescription>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::ObdaRix.Infrastructure.Account.GoogleSignInRequest),
            Converter = null,
            Getter = static obj => ((global::ObdaRix.Infrastructure.Account.GoogleSignInRequest)obj).Device,
            Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = default(global::System.Text.Json.Serialization.JsonIgnoreCondition?),
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
            PropertyName = "Device",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::ObdaRix.Infrastructure.Account.GoogleSignInRequest).GetProperty("Device", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::ObdaRix.Domain.DeviceDescription), global::System.Array.Empty<global::System.Type>(), modifiers: null)
        };
        // Device is marked non-nullable like the other two members.
        var property2 = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info2);
        property2.IsGetNullable = false;
        property2.IsSetNullable = false;
        properties[2] = property2;
        // Returns the three descriptors in constructor order.
        return properties;
    }

    /// <summary>
    /// Writes a GoogleSignInRequest directly. A null instance becomes JSON null, and each member is
    /// left out when null, even though the metadata marks all three as non-nullable.
    /// </summary>
    private void GoogleSignInRequestSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::ObdaRix.Infrastructure.Account.GoogleSignInRequest value)
    {
        if (value is null)
        {
            writer.WriteNullValue();
            return;
        }

        // Opens the object that WriteEndObject closes below.
        writer.WriteStartObject();

        string __value_IdToken = value.IdToken;
        if (__value_IdToken != null)
        {
            // The IdToken string is written under the pre-encoded PropName_idToken name.
            writer.WriteString(PropName_idToken, __value_IdToken);
        }

        string __value_Nonce = value.Nonce;
        if (__value_Nonce != null)
        {
            // Nonce is written under PropName_nonce when present.
            writer.WriteString(PropName_nonce, __value_Nonce);
        }

        // A null Device leaves out both its name and its value.
        global::ObdaRix.Domain.DeviceDescription __value_Device = value.Device;
        if (__value_Device != null)
        {
            writer.WritePropertyName(PropName_device);
            // Calls this context's DeviceDescription handler directly, so the nested object goes
            // to the same writer right after its property name.
            DeviceDescriptionSerializeHandler(writer, __value_Device);
        }

        // Ends the request object after the nested Device object has been closed.
        writer.WriteEndObject();
    }

    /// <summary>
    /// Unlike the ErrorAnswer parameters, none of the three declares a default, and each is marked
    /// non-nullable. The Positions 0 to 2 match the args indexes in the constructor delegate.
    /// </summary>
    private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] GoogleSignInRequestCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
    {
        new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
        {
            // IdToken is position 0.
            Name = "IdToken",
            ParameterType = typeof(string),
            Position = 0,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = false
        },
        new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
        {
            // Nonce is position 1.
            Name = "Nonce",
            ParameterType = typeof(string),
            Position = 1,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = false
        },
        new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
        {
            // Device is position 2, cast to DeviceDescription in the delegate.
            Name = "Device",
            ParameterType = typeof(global::ObdaRix.Domain.DeviceDescription),
            Position = 2,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = false
        },
    };

    /// <summary>
    /// Caches the GoogleTokenAnswer metadata returned by Options.GetTypeInfo; it follows the same
    /// lazy, non-atomic ??= pattern as the other accessors.
    /// </summary>
    public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Infrastructure.Account.GoogleTokenAnswer> GoogleTokenAnswer
    {
        get => _GoogleTokenAnswer ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Infrastructure.Account.GoogleTokenAnswer>)Options.GetTypeInfo(typeof(global::ObdaRix.Infrastructure.Account.GoogleTokenAnswer));
    }

    /// <summary>
    /// Builds EntitlementAnswer metadata around its single-string constructor, unless the options
    /// supply a converter for it.
    /// </summary>
    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Domain.EntitlementAnswer> Create_EntitlementAnswer(global::System.Text.Json.JsonSerializerOptions options)
    {
        // A converter found in the options takes precedence over the object description.
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::ObdaRix.Domain.EntitlementAnswer>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Domain.EntitlementAnswer> jsonTypeInfo))
        {
            // The description has a single constructor argument and a single property.
            var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::ObdaRix.Domain.EntitlementAnswer>
            {
                // args[0] is Snapshot, the only constructor argument.
                ObjectCreator = null,
                ObjectWithParameterizedConstructorCreator = static args => new global::ObdaRix.Domain.EntitlementAnswer(
                    (string)args[0]),
                PropertyMetadataInitializer = _ => EntitlementAnswerPropInit(options),
                ConstructorParameterMetadataInitializer = EntitlementAnswerCtorParamInit,
                ConstructorAttributeProviderFactory = static () => typeof(global::ObdaRix.Domain.EntitlementAnswer).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, [typeof(string)], modifiers: null),
                SerializeHandler = EntitlementAnswerSerializeHandler
            };

            // Binds the EntitlementAnswer description to the options.
            jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo(options, objectInfo);
            jsonTypeInfo.NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?);
        }

        // Both branches record this context as the resolver.
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }
    /// <summary>
    /// Builds the single Snapshot descriptor, marked non-nullable after creation, with a setter
    /// that throws because the value is set only through the constructor.
    /// </summary>
    private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] EntitlementAnswerPropInit(global::System.Text.Json.JsonSerializerOptions options)
    {
        // One slot, matching the single constructor parameter.
        var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[1];
        var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::ObdaRix.Domain.EntitlementAnswer),
            Converter = null,
            Getter = static obj => ((global::ObdaRix.Domain.EntitlementAnswer)obj).Snapshot,
            Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = default(global::System.Text.Json.Serialization.JsonIgnoreCondition?),
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default(global::System.Text.Json.Serialization.JsonNumberHandling?),
            PropertyName = "Snapshot",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::ObdaRix.Domain.EntitlementAnswer).GetProperty("Snapshot", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(string), global::System.Array.Empty<global::System.Type>(), modifiers: null)
        };
        // Creates the Snapshot property info before the nullability flags are set on it.
        var property0 = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);
        // Marks Snapshot non-nullable for reading and writing.
        property0.IsGetNullable = false;
        property0.IsSetNullable = false;
        properties[0] = property0;
        // Returns the one-element array.
        return properties;
    }

    /// <summary>
    /// Writes an EntitlementAnswer: JSON null for a null instance. Otherwise an object whose
    /// Snapshot member appears only when it is not null, so a null Snapshot yields an empty object.
    /// </summary>
    private void EntitlementAnswerSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::ObdaRix.Domain.EntitlementAnswer value)
    {
        if (value is null)
        {
            writer.WriteNullValue();
            return;
        }

        // Opens the object even if Snapshot turns out to be null.
        writer.WriteStartObject();

        string __value_Snapshot = value.Snapshot;
        if (__value_Snapshot != null)
        {
            // Snapshot is written under the pre-encoded PropName_snapshot name.
            writer.WriteString(PropName_snapshot, __value_Snapshot);
        }

        // Closes the object opened above.
        writer.WriteEndObject();
    }

    /// <summary>
    /// Describes the one constructor parameter: it has no default and is marked non-nullable, and
    /// Position 0 matches args[0] in the constructor delegate.
    /// </summary>
    private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] EntitlementAnswerCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
    {
        new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues
        {
            // Name links the JSON member to the Snapshot constructor argument.
            Name = "Snapshot",
            ParameterType = typeof(string),
            Position = 0,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = false
        },
    };
}
