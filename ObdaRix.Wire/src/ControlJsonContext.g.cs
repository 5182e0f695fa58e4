#pragma warning disable CS8618

namespace ObdaRix.Wire
{
    internal sealed partial class ControlJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] KeySamplePropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[5];

            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ObdaRix.Wire.KeySample),
                Converter = null,
                Getter = static obj => ((global::ObdaRix.Wire.KeySample)obj).Event,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Event",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ObdaRix.Wire.KeySample).GetProperty("Event", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(string), global::System.Type.EmptyTypes, modifiers: null),
            };

            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);

            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;

            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.Nullable<long>>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ObdaRix.Wire.KeySample),
                Converter = null,
                Getter = static obj => ((global::ObdaRix.Wire.KeySample)obj).Usage,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Usage",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ObdaRix.Wire.KeySample).GetProperty("Usage", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::System.Nullable<long>), global::System.Type.EmptyTypes, modifiers: null),
            };

            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);

            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string[]>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ObdaRix.Wire.KeySample),
                Converter = null,
                Getter = static obj => ((global::ObdaRix.Wire.KeySample)obj).Modifiers,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Modifiers",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ObdaRix.Wire.KeySample).GetProperty("Modifiers", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::System.String[]), global::System.Type.EmptyTypes, modifiers: null),
            };

            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info2);

            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ObdaRix.Wire.KeySample),
                Converter = null,
                Getter = static obj => ((global::ObdaRix.Wire.KeySample)obj).Text,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Text",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ObdaRix.Wire.KeySample).GetProperty("Text", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(string), global::System.Type.EmptyTypes, modifiers: null),
            };

            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info3);

            var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<long>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ObdaRix.Wire.KeySample),
                Converter = null,
                Getter = static obj => ((global::ObdaRix.Wire.KeySample)obj).Time,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Time",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ObdaRix.Wire.KeySample).GetProperty("Time", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(long), global::System.Type.EmptyTypes, modifiers: null),
            };

            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info4);

            return properties;
        }

        private void KeySampleSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::ObdaRix.Wire.KeySample? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            global::System.String? __value_Event = value.Event;
            if (__value_Event != null)
            {
                writer.WriteString(PropName_event, __value_Event);
            }

            global::System.Nullable<long> __value_Usage = value.Usage;
            if (__value_Usage.HasValue)
            {
                writer.WritePropertyName(PropName_usage);
                global::System.Text.Json.JsonSerializer.Serialize(writer, __value_Usage, NullableInt64);
            }

            global::System.String[]? __value_Modifiers = value.Modifiers;
            if (__value_Modifiers != null)
            {
                writer.WritePropertyName(PropName_modifiers);
                StringArraySerializeHandler(writer, __value_Modifiers);
            }

            global::System.String? __value_Text = value.Text;
            if (__value_Text != null)
            {
                writer.WriteString(PropName_text, __value_Text);
            }

            writer.WriteNumber(PropName_time, value.Time);

            writer.WriteEndObject();
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] KeySampleCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new()
            {
                Name = "Event",
                ParameterType = typeof(string),
                Position = 0,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
            new()
            {
                Name = "Usage",
                ParameterType = typeof(global::System.Nullable<long>),
                Position = 1,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = true,
            },
            new()
            {
                Name = "Modifiers",
                ParameterType = typeof(string[]),
                Position = 2,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = true,
            },
            new()
            {
                Name = "Text",
                ParameterType = typeof(string),
                Position = 3,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = true,
            },
            new()
            {
                Name = "Time",
                ParameterType = typeof(long),
                Position = 4,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
        };

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Wire.KeySample[]> KeySampleArray => _KeySampleArray ?? (_KeySampleArray = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Wire.KeySample[]>)Options.GetTypeInfo(typeof(global::ObdaRix.Wire.KeySample[])));

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Wire.KeySample[]> Create_KeySampleArray(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::ObdaRix.Wire.KeySample[]>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Wire.KeySample[]> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::ObdaRix.Wire.KeySample[]>
                {
                    ObjectCreator = null,
                    SerializeHandler = KeySampleArraySerializeHandler,
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateArrayInfo(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }


        private void KeySampleArraySerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::ObdaRix.Wire.KeySample[] value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartArray();

            for (int i = 0; i < value.Length; i++)
            {
                KeySampleSerializeHandler(writer, value[i]);
            }

            writer.WriteEndArray();
        }
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Wire.LastTest> LastTest => _LastTest ?? (_LastTest = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Wire.LastTest>)Options.GetTypeInfo(typeof(global::ObdaRix.Wire.LastTest)));

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Wire.LastTest> Create_LastTest(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::ObdaRix.Wire.LastTest>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Wire.LastTest> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::ObdaRix.Wire.LastTest>
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::ObdaRix.Wire.LastTest((long)args[0], (string)args[1], (string)args[2]),
                    PropertyMetadataInitializer = _ => LastTestPropInit(options),
                    ConstructorParameterMetadataInitializer = LastTestCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::ObdaRix.Wire.LastTest).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, new global::System.Type[] { typeof(long), typeof(string), typeof(string) }, modifiers: null),
                    SerializeHandler = LastTestSerializeHandler,
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] LastTestPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[3];

            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<long>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ObdaRix.Wire.LastTest),
                Converter = null,
                Getter = static obj => ((global::ObdaRix.Wire.LastTest)obj).Date,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Date",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ObdaRix.Wire.LastTest).GetProperty("Date", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(long), global::System.Type.EmptyTypes, modifiers: null),
            };

            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);

            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ObdaRix.Wire.LastTest),
                Converter = null,
                Getter = static obj => ((global::ObdaRix.Wire.LastTest)obj).Link,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Link",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ObdaRix.Wire.LastTest).GetProperty("Link", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(string), global::System.Type.EmptyTypes, modifiers: null),
            };

            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);

            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;

            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ObdaRix.Wire.LastTest),
                Converter = null,
                Getter = static obj => ((global::ObdaRix.Wire.LastTest)obj).Level,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Level",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ObdaRix.Wire.LastTest).GetProperty("Level", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(string), global::System.Type.EmptyTypes, modifiers: null),
            };

            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info2);

            properties[2].IsGetNullable = false;
            properties[2].IsSetNullable = false;

            return properties;
        }

        private void LastTestSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::ObdaRix.Wire.LastTest? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();

            writer.WriteNumber(PropName_date, value.Date);

            global::System.String? __value_Link = value.Link;
            if (__value_Link != null)
            {
                writer.WriteString(PropName_link, __value_Link);
            }

            global::System.String? __value_Level = value.Level;
            if (__value_Level != null)
            {
                writer.WriteString(PropName_level, __value_Level);
            }

            writer.WriteEndObject();
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] LastTestCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new()
            {
                Name = "Date",
                ParameterType = typeof(long),
                Position = 0,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
            new()
            {
                Name = "Link",
                ParameterType = typeof(string),
                Position = 1,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
            new()
            {
                Name = "Level",
                ParameterType = typeof(string),
                Position = 2,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
        };

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Wire.LevelNote> LevelNote => _LevelNote ?? (_LevelNote = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Wire.LevelNote>)Options.GetTypeInfo(typeof(global::ObdaRix.Wire.LevelNote)));

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Wire.LevelNote> Create_LevelNote(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::ObdaRix.Wire.LevelNote>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Wire.LevelNote> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::ObdaRix.Wire.LevelNote>
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::ObdaRix.Wire.LevelNote((string)args[0], (string)args[1]),
                    PropertyMetadataInitializer = _ => LevelNotePropInit(options),
                    ConstructorParameterMetadataInitializer = LevelNoteCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::ObdaRix.Wire.LevelNote).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, new global::System.Type[] { typeof(string), typeof(string) }, modifiers: null),
                    SerializeHandler = LevelNoteSerializeHandler,
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
