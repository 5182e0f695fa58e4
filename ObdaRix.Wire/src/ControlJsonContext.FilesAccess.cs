/*
 * Describes how four wire control messages (FilesAsk, FilesChanged, FilesReply and
 * FilesAccessState) are turned into System.Text.Json metadata and written as JSON. Each public
 * type-info property builds its metadata on first read through Options and caches it. Each Create_
 * method either takes metadata from a converter registered at run time or assembles object
 * metadata from a creator delegate, a property list, constructor-parameter data and a direct
 * serialize handler. Except for FilesAsk, these messages are built through their constructors on
 * read, and their handlers leave out null optional members on write.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace ObdaRix.Wire {
	/// <summary>The generated JSON type resolver for the wire's control messages.</summary>
	internal sealed partial class ControlJsonContext : JsonSerializerContext {


		/// <summary>
		/// The FilesAsk type info, fetched from Options on first read and kept in _FilesAsk so
		/// later reads skip the lookup.
		/// </summary>
		public JsonTypeInfo<FilesAsk> FilesAsk
		{
			get => _FilesAsk ?? (_FilesAsk = (JsonTypeInfo<FilesAsk>)Options.GetTypeInfo(typeof(global::ObdaRix.Wire.FilesAsk)));
		}

		/// <summary>
		/// Builds FilesAsk metadata for the given options; the result always has this context set
		/// as its originating resolver.
		/// </summary>
		private JsonTypeInfo<FilesAsk> Create_FilesAsk(JsonSerializerOptions options)
		{
			// When the options carry a converter for FilesAsk, its type info is used as is and
			// none of the object metadata below is built.
			if (!TryGetTypeInfoForRuntimeCustomConverter<global::ObdaRix.Wire.FilesAsk>(options, out JsonTypeInfo<FilesAsk> jsonTypeInfo))
			{
				// FilesAsk is created with its parameterless constructor, so reading needs no
				// constructor parameters and ConstructorParameterMetadataInitializer stays null.
				JsonObjectInfoValues<FilesAsk> objectInfo = new()
				{
					ObjectCreator = static () => new global::ObdaRix.Wire.FilesAsk(),
					ObjectWithParameterizedConstructorCreator = null,
					PropertyMetadataInitializer = _ => FilesAskPropInit(options),
					ConstructorParameterMetadataInitializer = null,
					ConstructorAttributeProviderFactory = static () => typeof(global::ObdaRix.Wire.FilesAsk).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, global::System.Type.EmptyTypes, modifiers: null),
					SerializeHandler = FilesAskSerializeHandler
				};

				jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::ObdaRix.Wire.FilesAsk>(options, objectInfo);
				// Null leaves number handling for this type to the options rather than setting a
				// type-level override.
				jsonTypeInfo.NumberHandling = null;
			}

			// Set on both branches, so metadata from a run-time converter is also tied to this
			// context.
			jsonTypeInfo.OriginatingResolver = this;
			return jsonTypeInfo;
		}

		/// <summary>
		/// Declares no properties, so FilesAsk has nothing to bind on read and writes nothing but
		/// its braces.
		/// </summary>
		private static JsonPropertyInfo[] FilesAskPropInit(JsonSerializerOptions options)
		{
			JsonPropertyInfo[] properties = new JsonPropertyInfo[0];
			return properties;
		}

		/// <summary>
		/// Writes a null message as JSON null and any other FilesAsk as an empty object, {}.
		/// </summary>
		private void FilesAskSerializeHandler(Utf8JsonWriter writer, global::ObdaRix.Wire.FilesAsk? value)
		{
			if (value == null)
			{
				writer.WriteNullValue();
				return;
			}

			writer.WriteStartObject();

			writer.WriteEndObject();
		}

		/// <summary>
		/// Cached FilesChanged type info, filled from Options on first read just like FilesAsk.
		/// </summary>
		public JsonTypeInfo<global::ObdaRix.Wire.FilesChanged> FilesChanged
		{
			get => _FilesChanged ?? (_FilesChanged = (JsonTypeInfo<global::ObdaRix.Wire.FilesChanged>)Options.GetTypeInfo(typeof(global::ObdaRix.Wire.FilesChanged)));
		}

		/// <summary>
		/// Builds FilesChanged metadata; with no ObjectCreator set, reading must gather all values
		/// first and then call the four-argument constructor.
		/// </summary>
		private JsonTypeInfo<global::ObdaRix.Wire.FilesChanged> Create_FilesChanged(JsonSerializerOptions options)
		{
			// A converter registered at run time for FilesChanged takes the place of everything
			// below.
			if (!TryGetTypeInfoForRuntimeCustomConverter<global::ObdaRix.Wire.FilesChanged>(options, out JsonTypeInfo<FilesChanged> jsonTypeInfo))
			{
				// The creator casts args by position (0 Epoch, 1 Counter, 2 Changes, 3 All), so
				// these positions must match FilesChangedCtorParamInit and the constructor
				// signature named in the attribute-provider lookup.
				JsonObjectInfoValues<FilesChanged> objectInfo = new()
				{
					ObjectCreator = null,
					ObjectWithParameterizedConstructorCreator = static args => new global::ObdaRix.Wire.FilesChanged((long)args[0], (ulong)args[1], (FileFolder[])args[2], (bool?)args[3]),
					PropertyMetadataInitializer = _ => FilesChangedPropInit(options),
					ConstructorParameterMetadataInitializer = FilesChangedCtorParamInit,
					ConstructorAttributeProviderFactory = static () => typeof(global::ObdaRix.Wire.FilesChanged).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, new global::System.Type[] { typeof(long), typeof(ulong), typeof(global::ObdaRix.Wire.FileFolder[]), typeof(bool?) }, modifiers: null),
					SerializeHandler = FilesChangedSerializeHandler
				};

				jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::ObdaRix.Wire.FilesChanged>(options, objectInfo);
				jsonTypeInfo.NumberHandling = null;
			}

			jsonTypeInfo.OriginatingResolver = this;
			return jsonTypeInfo;
		}

		/// <summary>
		/// Lists the four FilesChanged properties for the serializer; each setter throws, so values
		/// reach the object only through the constructor arguments.
		/// </summary>
		private static JsonPropertyInfo[] FilesChangedPropInit(JsonSerializerOptions options)
		{
			JsonPropertyInfo[] properties = new JsonPropertyInfo[4];

			// Epoch is read through its getter, and the property is looked up by name and type
			// long for its attributes.
			JsonPropertyInfoValues<long> info0 = new()
			{
				IsProperty = true,
				IsPublic = true,
				IsVirtual = false,
				DeclaringType = typeof(global::ObdaRix.Wire.FilesChanged),
				Converter = null,
				Getter = static obj => ((global::ObdaRix.Wire.FilesChanged)obj).Epoch,
				Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
				IgnoreCondition = null,
				HasJsonInclude = false,
				IsExtensionData = false,
				NumberHandling = null,
				PropertyName = "Epoch",
				JsonPropertyName = null,
				AttributeProviderFactory = static () => typeof(global::ObdaRix.Wire.FilesChanged).GetProperty("Epoch", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(long), global::System.Type.EmptyTypes, modifiers: null),
			};
			// Each CreatePropertyInfo call turns the plain values into a property descriptor bound
			// to these options; the array order matches the constructor positions.
			properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);

			// Counter is an unsigned 64-bit value read through its getter.
			JsonPropertyInfoValues<ulong> info1 = new()
			{
				IsProperty = true,
				IsPublic = true,
				IsVirtual = false,
				DeclaringType = typeof(global::ObdaRix.Wire.FilesChanged),
				Converter = null,
				Getter = static obj => ((global::ObdaRix.Wire.FilesChanged)obj).Counter,
				Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
				IgnoreCondition = null,
				HasJsonInclude = false,
				IsExtensionData = false,
				NumberHandling = null,
				PropertyName = "Counter",
				JsonPropertyName = null,
				AttributeProviderFactory = static () => typeof(global::ObdaRix.Wire.FilesChanged).GetProperty("Counter", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(ulong), global::System.Type.EmptyTypes, modifiers: null),
			};
			properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);

			// Changes is an array of FileFolder and may be null.
			JsonPropertyInfoValues<global::ObdaRix.Wire.FileFolder[]> info2 = new()
			{
				IsProperty = true,
				IsPublic = true,
				IsVirtual = false,
				DeclaringType = typeof(global::ObdaRix.Wire.FilesChanged),
				Converter = null,
				Getter = static obj => ((global::ObdaRix.Wire.FilesChanged)obj).Changes,
				Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
				IgnoreCondition = null,
				HasJsonInclude = false,
				IsExtensionData = false,
				NumberHandling = null,
				PropertyName = "Changes",
				JsonPropertyName = null,
				AttributeProviderFactory = static () => typeof(global::ObdaRix.Wire.FilesChanged).GetProperty("Changes", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::ObdaRix.Wire.FileFolder[]), global::System.Type.EmptyTypes, modifiers: null),
			};
			properties[2] = JsonMetadataServices.CreatePropertyInfo(options, info2);

			// All is a nullable bool, so it has three states: true, false or absent.
			JsonPropertyInfoValues<bool?> info3 = new()
			{
				IsProperty = true,
				IsPublic = true,
				IsVirtual = false,
				DeclaringType = typeof(global::ObdaRix.Wire.FilesChanged),
				Converter = null,
				Getter = static obj => ((global::ObdaRix.Wire.FilesChanged)obj).All,
				Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
				IgnoreCondition = null,
				HasJsonInclude = false,
				IsExtensionData = false,
				NumberHandling = null,
				PropertyName = "All",
				JsonPropertyName = null,
				AttributeProviderFactory = static () => typeof(global::ObdaRix.Wire.FilesChanged).GetProperty("All", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(bool?), global::System.Type.EmptyTypes, modifiers: null),
			};
			properties[3] = JsonMetadataServices.CreatePropertyInfo(options, info3);

			return properties;
		}

		/// <summary>
		/// Writes FilesChanged directly; Epoch and Counter are always written, while Changes and
		/// All appear only when they are not null. For example, Epoch 5, Counter 2, Changes null
		/// and All true gives an object with the Epoch, Counter and All names holding 5, 2 and
		/// true, and no Changes entry.
		/// </summary>
		private void FilesChangedSerializeHandler(Utf8JsonWriter writer, global::ObdaRix.Wire.FilesChanged? value)
		{
			if (value == null)
			{
				writer.WriteNullValue();
				return;
			}

			writer.WriteStartObject();

			// Names come from the PropName_ fields rather than from the PropertyName strings
			// above.
			writer.WriteNumber(PropName_epoch, value.Epoch);
			writer.WriteNumber(PropName_counter, value.Counter);
			// The getter is read once into a local, and that value is both checked and written.
			global::ObdaRix.Wire.FileFolder[] valueChanges = value.Changes;
			if (valueChanges != null)
			{
				writer.WritePropertyName(PropName_changes);
				// The array is written by FileFolderArraySerializeHandler, which this context
				// supplies.
				FileFolderArraySerializeHandler(writer, valueChanges);
			}

			bool? valueAll = value.All;
			if (valueAll != null)
			{
				writer.WritePropertyName(PropName_all);
				// A non-null All is written through the NullableBoolean type info, so it comes out
				// as true or false.
				JsonSerializer.Serialize(writer, valueAll, NullableBoolean);
			}

			writer.WriteEndObject();
		}

		/// <summary>
		/// Describes the FilesChanged constructor parameters in position order for reading.
		/// </summary>
		private static JsonParameterInfoValues[] FilesChangedCtorParamInit() => new JsonParameterInfoValues[]
		{
			new()
			{
				// Epoch and Counter declare no default value and are not nullable.
				Name = "Epoch",
				ParameterType = typeof(long),
				Position = 0,
				HasDefaultValue = false,
				DefaultValue = null,
				IsNullable = false,
			},
			new()
			{
				Name = "Counter",
				ParameterType = typeof(ulong),
				Position = 1,
				HasDefaultValue = false,
				DefaultValue = null,
				IsNullable = false,
			},
			new()
			{
				Name = "Changes",
				ParameterType = typeof(global::ObdaRix.Wire.FileFolder[]),
				Position = 2,
				HasDefaultValue = true,
				DefaultValue = null,
				IsNullable = true,
			},
			new()
			{
				Name = "All",
				ParameterType = typeof(bool?),
				Position = 3,
				HasDefaultValue = true,
				DefaultValue = null,
				IsNullable = true,
			},
		};

		/// <summary>
		/// FilesReply type info, cached on first read from Options like the others.
		/// </summary>
		public JsonTypeInfo<global::ObdaRix.Wire.FilesReply> FilesReply
		{
			get => _FilesReply ?? (_FilesReply = (JsonTypeInfo<global::ObdaRix.Wire.FilesReply>)Options.GetTypeInfo(typeof(global::ObdaRix.Wire.FilesReply)));
		}

		/// <summary>
		/// Builds FilesReply metadata around its six-argument constructor, again with no
		/// parameterless creator.
		/// </summary>
		private JsonTypeInfo<global::ObdaRix.Wire.FilesReply> Create_FilesReply(JsonSerializerOptions options)
		{
			if (!TryGetTypeInfoForRuntimeCustomConverter<global::ObdaRix.Wire.FilesReply>(options, out JsonTypeInfo<FilesReply> jsonTypeInfo))
			{
				// Positions map as 0 long, 1 string, 2 FileItem array, 3 nullable long, 4
				// FileItem, 5 nullable long.
				JsonObjectInfoValues<FilesReply> objectInfo = new()
				{
					ObjectCreator = null,
					ObjectWithParameterizedConstructorCreator = static args => new global::ObdaRix.Wire.FilesReply((long)args[0], (string)args[1], (global::ObdaRix.Wire.FileItem[])args[2], (long?)args[3], (global::ObdaRix.Wire.FileItem?)args[4], (long?)args[5]),
					PropertyMetadataInitializer = _ => FilesReplyPropInit(options),
					ConstructorParameterMetadataInitializer = FilesReplyCtorParamInit,
					ConstructorAttributeProviderFactory = static () => typeof(global::ObdaRix.Wire.FilesReply).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, new global::System.Type[] { typeof(long), typeof(string), typeof(global::ObdaRix.Wire.FileItem[]), typeof(long?), typeof(global::ObdaRix.Wire.FileItem), typeof(long?) }, modifiers: null),
					SerializeHandler = FilesReplySerializeHandler
				};

				// FilesReplyPropInit and FilesReplyCtorParamInit must list members in this same
				// order for the casts to hold.
				jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::ObdaRix.Wire.FilesReply>(options, objectInfo);
				jsonTypeInfo.NumberHandling = null;
			}

			jsonTypeInfo.OriginatingResolver = this;
			return jsonTypeInfo;
		}

		/// <summary>
		/// Lists the three FilesAccessState properties (Access, Epoch, Roots), all init-only and
		/// set only through the constructor.
		/// </summary>
		private static JsonPropertyInfo[] FilesAccessStatePropInit(JsonSerializerOptions options)
		{
			JsonPropertyInfo[] properties = new JsonPropertyInfo[3];

			JsonPropertyInfoValues<string> info0 = new()
			{
				IsProperty = true,
				IsPublic = true,
				IsVirtual = false,
				DeclaringType = typeof(global::ObdaRix.Wire.FilesAccessState),
				Converter = null,
				Getter = static obj => ((global::ObdaRix.Wire.FilesAccessState)obj).Access,
				Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
				IgnoreCondition = null,
				HasJsonInclude = false,
				IsExtensionData = false,
				NumberHandling = null,
				PropertyName = "Access",
				JsonPropertyName = null,
				AttributeProviderFactory = static () => typeof(global::ObdaRix.Wire.FilesAccessState).GetProperty("Access", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(string), global::System.Type.EmptyTypes, modifiers: null),
			};
			// Access is a string property.
			properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);
			// These two flags mark Access as non-nullable for both reading and writing; the
			// serializer enforces this only when the options are set to respect nullable
			// annotations.
			properties[0].IsGetNullable = false;
			properties[0].IsSetNullable = false;

			// Epoch here is a nullable long, unlike the non-nullable Epoch of FilesChanged.
			JsonPropertyInfoValues<long?> info1 = new()
			{
				IsProperty = true,
				IsPublic = true,
				IsVirtual = false,
				DeclaringType = typeof(global::ObdaRix.Wire.FilesAccessState),
				Converter = null,
				Getter = static obj => ((global::ObdaRix.Wire.FilesAccessState)obj).Epoch,
				Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
				IgnoreCondition = null,
				HasJsonInclude = false,
				IsExtensionData = false,
				NumberHandling = null,
				PropertyName = "Epoch",
				JsonPropertyName = null,
				AttributeProviderFactory = static () => typeof(global::ObdaRix.Wire.FilesAccessState).GetProperty("Epoch", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(long?), global::System.Type.EmptyTypes, modifiers: null),
			};
			properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);

			// Roots is an array of FileRoot and may be null.
			JsonPropertyInfoValues<global::ObdaRix.Wire.FileRoot[]> info2 = new()
			{
				IsProperty = true,
				IsPublic = true,
				IsVirtual = false,
				DeclaringType = typeof(global::ObdaRix.Wire.FilesAccessState),
				Converter = null,
				Getter = static obj => ((global::ObdaRix.Wire.FilesAccessState)obj).Roots,
				Setter = static (obj, value) => throw new global::System.InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
				IgnoreCondition = null,
				HasJsonInclude = false,
				IsExtensionData = false,
				NumberHandling = null,
				PropertyName = "Roots",
				JsonPropertyName = null,
				AttributeProviderFactory = static () => typeof(global::ObdaRix.Wire.FilesAccessState).GetProperty("Roots", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, binder: null, typeof(global::ObdaRix.Wire.FileRoot[]), global::System.Type.EmptyTypes, modifiers: null),
			};
			properties[2] = JsonMetadataServices.CreatePropertyInfo(options, info2);

			return properties;
		}

		/// <summary>
		/// Writes FilesAccessState directly, leaving out each of its three members whose value is
		/// null. If all three are null, the result is {}.
		/// </summary>
		private void FilesAccessStateSerializeHandler(Utf8JsonWriter writer, global::ObdaRix.Wire.FilesAccessState? value)
		{
			if (value == null)
			{
				writer.WriteNullValue();
				return;
			}

			writer.WriteStartObject();

			// Although Access is marked non-nullable, this handler checks it anyway and skips it
			// when null instead of writing a JSON null.
			string? valueAccess = value.Access;
			if (valueAccess != null)
			{
				writer.WriteString(PropName_access, valueAccess);
			}

			long? valueEpoch = value.Epoch;
			if (valueEpoch != null)
			{
				writer.WritePropertyName(PropName_epoch);
				// A present Epoch is written through the NullableInt64 type info as a plain
				// number.
				JsonSerializer.Serialize(writer, valueEpoch, NullableInt64);
			}

			global::ObdaRix.Wire.FileRoot[]? valueRoots = value.Roots;
			if (valueRoots != null)
			{
				writer.WritePropertyName(PropName_roots);
				// The array is written by FileRootArraySerializeHandler, which this context
				// supplies.
				FileRootArraySerializeHandler(writer, valueRoots);
			}

			writer.WriteEndObject();
		}

		/// <summary>
		/// Describes the FilesAccessState constructor parameters in position order.
		/// </summary>
		private static JsonParameterInfoValues[] FilesAccessStateCtorParamInit() => new JsonParameterInfoValues[]
		{
			new()
			{
				// Access has no default and is not nullable, while Epoch and Roots both default to
				// null, so a reply that leaves those two out still constructs.
				Name = "Access",
				ParameterType = typeof(string),
				Position = 0,
				HasDefaultValue = false,
				DefaultValue = null,
				IsNullable = false,
			},
			new()
			{
				Name = "Epoch",
				ParameterType = typeof(long?),
				Position = 1,
				HasDefaultValue = true,
				DefaultValue = null,
				IsNullable = true,
			},
			new()
			{
				Name = "Roots",
				ParameterType = typeof(global::ObdaRix.Wire.FileRoot[]),
				Position = 2,
				HasDefaultValue = true,
				DefaultValue = null,
				IsNullable = true,
			},
		};
	}
}
