using ZendeRio.Core.Models;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ZendeRio.Infrastructure.Services;

/// <summary>Contexto de serialização AOT-safe para AiConfig.</summary>
[JsonSerializable(typeof(AiConfig))]
internal partial class AiConfigJsonContext : JsonSerializerContext
{
}
