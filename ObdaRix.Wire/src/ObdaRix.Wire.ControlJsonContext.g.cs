namespace ObdaRix.Wire
{
    internal sealed partial class ControlJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] LevelNotePropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[2];
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ObdaRix.Wire.LevelNote),
                Converter = null,
                Getter = static obj => ((global::ObdaRix.Wire.LevelNote)obj).Level,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Level",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ObdaRix.Wire.LevelNote).GetProperty("Level", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;
            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ObdaRix.Wire.LevelNote),
                Converter = null,
                Getter = static obj => ((global::ObdaRix.Wire.LevelNote)obj).Note,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Note",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ObdaRix.Wire.LevelNote).GetProperty("Note", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;
            
            return properties;
        }

        private void LevelNoteSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::ObdaRix.Wire.LevelNote value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }
            
            writer.WriteStartObject();
            
            {
                string propVal = value.Level;
                if (propVal != null)
                {
                    writer.WriteString(PropName_level, propVal);
                }
                
            }
            
            {
                string propVal = value.Note;
                if (propVal != null)
                {
                    writer.WriteString(PropName_note, propVal);
                }
                
            }
            
            writer.WriteEndObject();
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] LevelNoteCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new()
            {
                Name = "Level",
                ParameterType = typeof(string),
                Position = 0,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
            new()
            {
                Name = "Note",
                ParameterType = typeof(string),
                Position = 1,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
        };

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Wire.LevelNote[]> LevelNoteArray
        {
            get => _LevelNoteArray ?? (_LevelNoteArray = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Wire.LevelNote[]>)Options.GetTypeInfo(typeof(global::ObdaRix.Wire.LevelNote[])));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Wire.LevelNote[]> Create_LevelNoteArray(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::ObdaRix.Wire.LevelNote[]>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Wire.LevelNote[]> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::ObdaRix.Wire.LevelNote[]>
                {
                    ObjectCreator = null,
                    SerializeHandler = LevelNoteArraySerializeHandler,
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateArrayInfo(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private void LevelNoteArraySerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::ObdaRix.Wire.LevelNote[] value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }
            
            writer.WriteStartArray();
            
            for (int i = 0; i < value.Length; i++)
            {
                LevelNoteSerializeHandler(writer, value[i]);
            }
            
            writer.WriteEndArray();
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Wire.LevelRestriction> LevelRestriction
        {
            get => _LevelRestriction ?? (_LevelRestriction = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Wire.LevelRestriction>)Options.GetTypeInfo(typeof(global::ObdaRix.Wire.LevelRestriction)));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Wire.LevelRestriction> Create_LevelRestriction(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::ObdaRix.Wire.LevelRestriction>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Wire.LevelRestriction> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::ObdaRix.Wire.LevelRestriction>
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::ObdaRix.Wire.LevelRestriction((string)args[0], (string)args[1]),
                    PropertyMetadataInitializer = _ => LevelRestrictionPropInit(options),
                    ConstructorParameterMetadataInitializer = LevelRestrictionCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::ObdaRix.Wire.LevelRestriction).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, new global::System.Type[]{typeof(string), typeof(string)}, null),
                    SerializeHandler = LevelRestrictionSerializeHandler,
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] LevelRestrictionPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[2];
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ObdaRix.Wire.LevelRestriction),
                Converter = null,
                Getter = static obj => ((global::ObdaRix.Wire.LevelRestriction)obj).Level,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Level",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ObdaRix.Wire.LevelRestriction).GetProperty("Level", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);
            properties[0].IsGetNullable = false;
            properties[0].IsSetNullable = false;
            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ObdaRix.Wire.LevelRestriction),
                Converter = null,
                Getter = static obj => ((global::ObdaRix.Wire.LevelRestriction)obj).Reason,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Reason",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ObdaRix.Wire.LevelRestriction).GetProperty("Reason", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(string), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);
            properties[1].IsGetNullable = false;
            properties[1].IsSetNullable = false;
            
            return properties;
        }

        private void LevelRestrictionSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::ObdaRix.Wire.LevelRestriction value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }
            
            writer.WriteStartObject();
            
            {
                string propVal = value.Level;
                if (propVal != null)
                {
                    writer.WriteString(PropName_level, propVal);
                }
                
            }
            
            {
                string? propVal = value.Reason;
                if (propVal != null)
                {
                    writer.WriteString(PropName_reason, propVal);
                }
                
            }
            
            writer.WriteEndObject();
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] LevelRestrictionCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new()
            {
                Name = "Level",
                ParameterType = typeof(string),
                Position = 0,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
            new()
            {
                Name = "Reason",
                ParameterType = typeof(string),
                Position = 1,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
        };

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Wire.LevelRestriction[]> LevelRestrictionArray
        {
            get => _LevelRestrictionArray ?? (_LevelRestrictionArray = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Wire.LevelRestriction[]>)Options.GetTypeInfo(typeof(global::ObdaRix.Wire.LevelRestriction[])));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Wire.LevelRestriction[]> Create_LevelRestrictionArray(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::ObdaRix.Wire.LevelRestriction[]>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Wire.LevelRestriction[]> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonCollectionInfoValues<global::ObdaRix.Wire.LevelRestriction[]>
                {
                    ObjectCreator = null,
                    SerializeHandler = LevelRestrictionArraySerializeHandler,
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateArrayInfo(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
        private void LevelRestrictionArraySerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::ObdaRix.Wire.LevelRestriction[] value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }
            
            writer.WriteStartArray();
            
            for (int i = 0; i < value.Length; i++)
            {
                LevelRestrictionSerializeHandler(writer, value[i]);
            }
            
            writer.WriteEndArray();
        }

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Wire.LockState> LockState
        {
            get => _LockState ?? (_LockState = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Wire.LockState>)Options.GetTypeInfo(typeof(global::ObdaRix.Wire.LockState)));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Wire.LockState> Create_LockState(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::ObdaRix.Wire.LockState>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Wire.LockState> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::ObdaRix.Wire.LockState>
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::ObdaRix.Wire.LockState((bool)args[0]),
                    PropertyMetadataInitializer = _ => LockStatePropInit(options),
                    ConstructorParameterMetadataInitializer = LockStateCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::ObdaRix.Wire.LockState).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, new global::System.Type[]{typeof(bool)}, null),
                    SerializeHandler = LockStateSerializeHandler,
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] LockStatePropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[1];
            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ObdaRix.Wire.LockState),
                Converter = null,
                Getter = static obj => ((global::ObdaRix.Wire.LockState)obj).Locked,
                Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Locked",
                JsonPropertyName = null,
                AttributeProviderFactory = static () => typeof(global::ObdaRix.Wire.LockState).GetProperty("Locked", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, returnType: typeof(bool), types: global::System.Array.Empty<global::System.Type>(), modifiers: null),
            };
            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);
            
            return properties;
        }

        private void LockStateSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::ObdaRix.Wire.LockState value)
        {
            if (value is null)
            {
                writer.WriteNullValue();
                return;
            }
            
            writer.WriteStartObject();
            writer.WriteBoolean(PropName_locked, value.Locked);
            writer.WriteEndObject();
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[] LockStateCtorParamInit() => new global::System.Text.Json.Serialization.Metadata.JsonParameterInfoValues[]
        {
            new()
            {
                Name = "Locked",
                ParameterType = typeof(bool),
                Position = 0,
                HasDefaultValue = false,
                DefaultValue = null,
                IsNullable = false,
            },
        };

        /// <summary>
        /// Defines the source generated JSON serialization contract metadata for a given type.
        /// </summary>
        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Wire.Magnify> Magnify
        {
            get => _Magnify ?? (_Magnify = (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Wire.Magnify>)Options.GetTypeInfo(typeof(global::ObdaRix.Wire.Magnify)));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Wire.Magnify> Create_Magnify(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::ObdaRix.Wire.Magnify>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ObdaRix.Wire.Magnify> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::ObdaRix.Wire.Magnify>
                {
                    ObjectCreator = null,
                    ObjectWithParameterizedConstructorCreator = static args => new global::ObdaRix.Wire.Magnify((string)args[0], (long)args[1], (long?)args[2], (long?)args[3], (long)args[4]),
                    PropertyMetadataInitializer = _ => MagnifyPropInit(options),
                    ConstructorParameterMetadataInitializer = MagnifyCtorParamInit,
                    ConstructorAttributeProviderFactory = static () => typeof(global::ObdaRix.Wire.Magnify).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, new global::System.Type[]{typeof(string), typeof(long), typeof(long?), typeof(long?), typeof(long)}, null),
                    SerializeHandler = MagnifySerializeHandler,
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }
    }
}
