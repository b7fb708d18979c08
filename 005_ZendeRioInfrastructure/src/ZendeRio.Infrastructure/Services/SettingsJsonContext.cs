using System.Collections.Generic;
using System.Text.Json.Serialization;
using ZendeRio.Core.Models;

namespace ZendeRio.Infrastructure.Services;

[JsonSerializable(typeof(UserSettings))]
[JsonSerializable(typeof(List<ColorContrastPreset>))]
[JsonSerializable(typeof(ColorContrastPreset))]
[JsonSerializable(typeof(List<PersistedWordBox>))]
internal partial class SettingsJsonContext : JsonSerializerContext
{
}
