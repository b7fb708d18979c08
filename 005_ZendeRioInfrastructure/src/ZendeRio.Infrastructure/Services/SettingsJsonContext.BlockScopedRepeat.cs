using System.Text.Json.Serialization;
using ZendeRio.Core.Models;

namespace ZendeRio.Infrastructure.Services
{
    [JsonSerializable(typeof(UserSettings))]
    [JsonSerializable(typeof(System.Collections.Generic.List<ColorContrastPreset>))]
    [JsonSerializable(typeof(ColorContrastPreset))]
    [JsonSerializable(typeof(System.Collections.Generic.List<PersistedWordBox>))]
    internal partial class SettingsJsonContext : JsonSerializerContext { }
}
