#pragma warning disable CS0162 // Unreachable code
#pragma warning disable CS0219 // Variable is assigned but its value is never used
#pragma warning disable CS8625 // Cannot convert null literal to non-nullable reference type.

namespace ZendeRio.Infrastructure.Services
{
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ZendeRio.Core.Models.UserSettings))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::System.Collections.Generic.List<global::ZendeRio.Core.Models.ColorContrastPreset>))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::ZendeRio.Core.Models.ColorContrastPreset))]
    [global::System.Text.Json.Serialization.JsonSerializable(typeof(global::System.Collections.Generic.List<global::ZendeRio.Core.Models.PersistedWordBox>))]
    [global::System.CodeDom.Compiler.GeneratedCode("System.Text.Json.SourceGeneration", "8.0.14.32403")]
    internal partial class SettingsJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<bool>? _Boolean;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<double>? _Double;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ZendeRio.Core.Enums.BrailleDotMode>? _BrailleDotMode;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ZendeRio.Core.Enums.BrailleLanguage>? _BrailleLanguage;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ZendeRio.Core.Enums.BraillePagingMode>? _BraillePagingMode;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ZendeRio.Core.Enums.NavigationUnit>? _NavigationUnit;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ZendeRio.Core.Models.ColorContrastPreset>? _ColorContrastPreset;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ZendeRio.Core.Models.PersistedWordBox>? _PersistedWordBox;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ZendeRio.Core.Models.UserSettings>? _UserSettings;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::ZendeRio.Core.Models.ColorContrastPreset>>? _ListColorContrastPreset;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::System.Collections.Generic.List<global::ZendeRio.Core.Models.PersistedWordBox>>? _ListPersistedWordBox;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<int>? _Int32;
        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<string>? _String;

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<bool> Boolean
        {
            get => _Boolean ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<bool>)Options.GetTypeInfo(typeof(bool));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<bool> Create_Boolean(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<bool>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<bool> jsonTypeInfo))
            {
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<bool>(options, global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.BooleanConverter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<double> Double
        {
            get => _Double ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<double>)Options.GetTypeInfo(typeof(double));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<double> Create_Double(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<double>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<double> jsonTypeInfo))
            {
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<double>(options, global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.DoubleConverter);
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ZendeRio.Core.Enums.BrailleDotMode> BrailleDotMode
        {
            get => _BrailleDotMode ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ZendeRio.Core.Enums.BrailleDotMode>)Options.GetTypeInfo(typeof(global::ZendeRio.Core.Enums.BrailleDotMode));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ZendeRio.Core.Enums.BrailleDotMode> Create_BrailleDotMode(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::ZendeRio.Core.Enums.BrailleDotMode>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ZendeRio.Core.Enums.BrailleDotMode> jsonTypeInfo))
            {
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::ZendeRio.Core.Enums.BrailleDotMode>(options, global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.GetEnumConverter<global::ZendeRio.Core.Enums.BrailleDotMode>(options));
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ZendeRio.Core.Enums.BrailleLanguage> BrailleLanguage
        {
            get => _BrailleLanguage ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ZendeRio.Core.Enums.BrailleLanguage>)Options.GetTypeInfo(typeof(global::ZendeRio.Core.Enums.BrailleLanguage));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ZendeRio.Core.Enums.BrailleLanguage> Create_BrailleLanguage(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::ZendeRio.Core.Enums.BrailleLanguage>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ZendeRio.Core.Enums.BrailleLanguage> jsonTypeInfo))
            {
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::ZendeRio.Core.Enums.BrailleLanguage>(options, global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.GetEnumConverter<global::ZendeRio.Core.Enums.BrailleLanguage>(options));
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ZendeRio.Core.Enums.BraillePagingMode> BraillePagingMode
        {
            get => _BraillePagingMode ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ZendeRio.Core.Enums.BraillePagingMode>)Options.GetTypeInfo(typeof(global::ZendeRio.Core.Enums.BraillePagingMode));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ZendeRio.Core.Enums.BraillePagingMode> Create_BraillePagingMode(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::ZendeRio.Core.Enums.BraillePagingMode>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ZendeRio.Core.Enums.BraillePagingMode> jsonTypeInfo))
            {
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::ZendeRio.Core.Enums.BraillePagingMode>(options, global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.GetEnumConverter<global::ZendeRio.Core.Enums.BraillePagingMode>(options));
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ZendeRio.Core.Enums.NavigationUnit> NavigationUnit
        {
            get => _NavigationUnit ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ZendeRio.Core.Enums.NavigationUnit>)Options.GetTypeInfo(typeof(global::ZendeRio.Core.Enums.NavigationUnit));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ZendeRio.Core.Enums.NavigationUnit> Create_NavigationUnit(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::ZendeRio.Core.Enums.NavigationUnit>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ZendeRio.Core.Enums.NavigationUnit> jsonTypeInfo))
            {
                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateValueInfo<global::ZendeRio.Core.Enums.NavigationUnit>(options, global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.GetEnumConverter<global::ZendeRio.Core.Enums.NavigationUnit>(options));
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ZendeRio.Core.Models.ColorContrastPreset> ColorContrastPreset
        {
            get => _ColorContrastPreset ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ZendeRio.Core.Models.ColorContrastPreset>)Options.GetTypeInfo(typeof(global::ZendeRio.Core.Models.ColorContrastPreset));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ZendeRio.Core.Models.ColorContrastPreset> Create_ColorContrastPreset(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::ZendeRio.Core.Models.ColorContrastPreset>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ZendeRio.Core.Models.ColorContrastPreset> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::ZendeRio.Core.Models.ColorContrastPreset>
                {
                    ObjectCreator = static () => new global::ZendeRio.Core.Models.ColorContrastPreset(),
                    PropertyMetadataInitializer = _ => ColorContrastPresetPropInit(options),
                    SerializeHandler = ColorContrastPresetSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::ZendeRio.Core.Models.ColorContrastPreset>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] ColorContrastPresetPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[6];

            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ZendeRio.Core.Models.ColorContrastPreset),
                Converter = null,
                Getter = static obj => ((global::ZendeRio.Core.Models.ColorContrastPreset)obj).BackgroundColor,
                Setter = static (obj, value) => ((global::ZendeRio.Core.Models.ColorContrastPreset)obj).BackgroundColor = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "BackgroundColor",
                JsonPropertyName = null
            };

            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);

            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ZendeRio.Core.Models.ColorContrastPreset),
                Converter = null,
                Getter = static obj => ((global::ZendeRio.Core.Models.ColorContrastPreset)obj).TextColor,
                Setter = static (obj, value) => ((global::ZendeRio.Core.Models.ColorContrastPreset)obj).TextColor = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "TextColor",
                JsonPropertyName = null
            };

            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);

            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ZendeRio.Core.Models.ColorContrastPreset),
                Converter = null,
                Getter = static obj => ((global::ZendeRio.Core.Models.ColorContrastPreset)obj).IsHighlightEnabled,
                Setter = static (obj, value) => ((global::ZendeRio.Core.Models.ColorContrastPreset)obj).IsHighlightEnabled = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "IsHighlightEnabled",
                JsonPropertyName = null
            };

            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info2);

            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ZendeRio.Core.Models.ColorContrastPreset),
                Converter = null,
                Getter = static obj => ((global::ZendeRio.Core.Models.ColorContrastPreset)obj).HighlightOutlineColor,
                Setter = static (obj, value) => ((global::ZendeRio.Core.Models.ColorContrastPreset)obj).HighlightOutlineColor = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "HighlightOutlineColor",
                JsonPropertyName = null
            };

            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info3);

            var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<string>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ZendeRio.Core.Models.ColorContrastPreset),
                Converter = null,
                Getter = static obj => ((global::ZendeRio.Core.Models.ColorContrastPreset)obj).HighlightTextColor,
                Setter = static (obj, value) => ((global::ZendeRio.Core.Models.ColorContrastPreset)obj).HighlightTextColor = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "HighlightTextColor",
                JsonPropertyName = null
            };

            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info4);

            var info5 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ZendeRio.Core.Models.ColorContrastPreset),
                Converter = null,
                Getter = static obj => ((global::ZendeRio.Core.Models.ColorContrastPreset)obj).IsEnabledInCycle,
                Setter = static (obj, value) => ((global::ZendeRio.Core.Models.ColorContrastPreset)obj).IsEnabledInCycle = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "IsEnabledInCycle",
                JsonPropertyName = null
            };

            properties[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info5);

            return properties;
        }

        private void ColorContrastPresetSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::ZendeRio.Core.Models.ColorContrastPreset? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WriteString(PropName_BackgroundColor, value.BackgroundColor);
            writer.WriteString(PropName_TextColor, value.TextColor);
            writer.WriteBoolean(PropName_IsHighlightEnabled, value.IsHighlightEnabled);
            writer.WriteString(PropName_HighlightOutlineColor, value.HighlightOutlineColor);
            writer.WriteString(PropName_HighlightTextColor, value.HighlightTextColor);
            writer.WriteBoolean(PropName_IsEnabledInCycle, value.IsEnabledInCycle);
            writer.WriteEndObject();
        }

        public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ZendeRio.Core.Models.PersistedWordBox> PersistedWordBox
        {
            get => _PersistedWordBox ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ZendeRio.Core.Models.PersistedWordBox>)Options.GetTypeInfo(typeof(global::ZendeRio.Core.Models.PersistedWordBox));
        }

        private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ZendeRio.Core.Models.PersistedWordBox> Create_PersistedWordBox(global::System.Text.Json.JsonSerializerOptions options)
        {
            if (!TryGetTypeInfoForRuntimeCustomConverter<global::ZendeRio.Core.Models.PersistedWordBox>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::ZendeRio.Core.Models.PersistedWordBox> jsonTypeInfo))
            {
                var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::ZendeRio.Core.Models.PersistedWordBox>
                {
                    ObjectCreator = static () => new global::ZendeRio.Core.Models.PersistedWordBox(),
                    PropertyMetadataInitializer = _ => PersistedWordBoxPropInit(options),
                    SerializeHandler = PersistedWordBoxSerializeHandler
                };

                jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::ZendeRio.Core.Models.PersistedWordBox>(options, objectInfo);
                jsonTypeInfo.NumberHandling = null;
            }

            jsonTypeInfo.OriginatingResolver = this;
            return jsonTypeInfo;
        }

        private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] PersistedWordBoxPropInit(global::System.Text.Json.JsonSerializerOptions options)
        {
            var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[6];

            var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ZendeRio.Core.Models.PersistedWordBox),
                Converter = null,
                Getter = static obj => ((global::ZendeRio.Core.Models.PersistedWordBox)obj).S,
                Setter = static (obj, value) => ((global::ZendeRio.Core.Models.PersistedWordBox)obj).S = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "S",
                JsonPropertyName = null
            };

            properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info0);

            var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<int>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ZendeRio.Core.Models.PersistedWordBox),
                Converter = null,
                Getter = static obj => ((global::ZendeRio.Core.Models.PersistedWordBox)obj).L,
                Setter = static (obj, value) => ((global::ZendeRio.Core.Models.PersistedWordBox)obj).L = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "L",
                JsonPropertyName = null
            };

            properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info1);

            var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ZendeRio.Core.Models.PersistedWordBox),
                Converter = null,
                Getter = static obj => ((global::ZendeRio.Core.Models.PersistedWordBox)obj).X,
                Setter = static (obj, value) => ((global::ZendeRio.Core.Models.PersistedWordBox)obj).X = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "X",
                JsonPropertyName = null
            };

            properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info2);

            var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ZendeRio.Core.Models.PersistedWordBox),
                Converter = null,
                Getter = static obj => ((global::ZendeRio.Core.Models.PersistedWordBox)obj).Y,
                Setter = static (obj, value) => ((global::ZendeRio.Core.Models.PersistedWordBox)obj).Y = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "Y",
                JsonPropertyName = null
            };

            properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info3);

            var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ZendeRio.Core.Models.PersistedWordBox),
                Converter = null,
                Getter = static obj => ((global::ZendeRio.Core.Models.PersistedWordBox)obj).W,
                Setter = static (obj, value) => ((global::ZendeRio.Core.Models.PersistedWordBox)obj).W = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "W",
                JsonPropertyName = null
            };

            properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info4);

            var info5 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<double>
            {
                IsProperty = true,
                IsPublic = true,
                IsVirtual = false,
                DeclaringType = typeof(global::ZendeRio.Core.Models.PersistedWordBox),
                Converter = null,
                Getter = static obj => ((global::ZendeRio.Core.Models.PersistedWordBox)obj).H,
                Setter = static (obj, value) => ((global::ZendeRio.Core.Models.PersistedWordBox)obj).H = value!,
                IgnoreCondition = null,
                HasJsonInclude = false,
                IsExtensionData = false,
                NumberHandling = null,
                PropertyName = "H",
                JsonPropertyName = null
            };

            properties[5] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo(options, info5);

            return properties;
        }

        private void PersistedWordBoxSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::ZendeRio.Core.Models.PersistedWordBox? value)
        {
            if (value == null)
            {
                writer.WriteNullValue();
                return;
            }

            writer.WriteStartObject();
            writer.WriteNumber(PropName_S, value.S);
            writer.WriteNumber(PropName_L, value.L);
            writer.WriteNumber(PropName_X, value.X);
            writer.WriteNumber(PropName_Y, value.Y);
            writer.WriteNumber(PropName_W, value.W);
            writer.WriteNumber(PropName_H, value.H);
            writer.WriteEndObject();
        }
    }
}
