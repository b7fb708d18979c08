using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using ZendeRio.Core.Interfaces;
using ZendeRio.Core.Models;

namespace ZendeRio.Infrastructure.Services;

[JsonSerializable(typeof(UserSettings))]
[JsonSerializable(typeof(List<ColorContrastPreset>))]
[JsonSerializable(typeof(ColorContrastPreset))]
[JsonSerializable(typeof(List<PersistedWordBox>))]
internal partial class SettingsJsonContext : JsonSerializerContext
{
}
