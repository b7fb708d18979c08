#pragma warning disable CS0618
namespace ZendeRio.Infrastructure.Services
{
    /// <summary>
    /// JSON source generator context for Dorinateca API DTOs.
    /// Eliminates reflection-based serialization for AOT compatibility.
    /// </summary>
    [System.Text.Json.Serialization.JsonSerializable(typeof(DorinatecaLoginResponse))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(DorinatecaErrorResponse))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(DorinatecaDownloadResponse))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(DorinatecaSearchResponse))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(DorinatecaBookDto))]
    [System.Text.Json.Serialization.JsonSerializable(typeof(DorinatecaFileDto))]
    internal partial class DorinatecaApiJsonContext : System.Text.Json.Serialization.JsonSerializerContext
    {
    }
}
#pragma warning restore CS0618
