/*
 * Sends one image to a generateContent endpoint and returns the recognized text, or an empty
 * string on any failure other than cancellation. Each call rereads ai_config.json from the parent
 * of the logs folder, so edits take effect without a restart. It returns an empty string when the
 * file or its API key is missing. The request puts the prompt and the base64 image, with a MIME
 * type taken from the file extension, into one message. The text parts of the reply's first
 * candidate are joined and trimmed.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using ZendeRio.Core.Interfaces;
using ZendeRio.Core.Models;

namespace ZendeRio.Infrastructure.Services
{
    /// <summary>
    /// OCR por IA: envia a imagem ao modelo configurado em <c>ai_config.json</c> (<see cref="AiConfig"/>:
    /// endereço, chave, modelo e prompt), na pasta local da app (a das definições e dos registos), e devolve o texto reconhecido.
    /// </summary>
    public class GeminiAiOcrService : IAiOcrService
    {
        private const string ConfigFileName = "ai_config.json";
        private const string DefaultPrompt = "Transcreve todo o texto desta imagem, pela ordem de leitura, sem comentários.";
        /// <summary>
        /// One client is shared by all calls. A request that runs past 90 seconds is cancelled by
        /// HttpClient, which surfaces as a cancellation exception.
        /// </summary>
        private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(90) };

        private readonly ILoggerService _logger;

        public GeminiAiOcrService(ILoggerService logger)
        {
            _logger = logger;
        }

        public async Task<string> RecognizeTextFromImageAsync(string imagePath, CancellationToken ct = default)
        {
            try
            {
                // Pasta da app (empacotada) ou LocalApplicationData/ZendeRio, como a base de dados (LogContext)
                var configPath = Path.Combine(Path.GetDirectoryName(ZendeRio.Core.Diagnostics.LogContext.ResolveLogsFolder())!, ConfigFileName);
                // Uses the source-generated AiConfigJsonContext; a file whose JSON is just null
                // also yields a null config.
                var config = File.Exists(configPath)
                    ? JsonSerializer.Deserialize(await File.ReadAllTextAsync(configPath, ct), AiConfigJsonContext.Default.AiConfig)
                    : null;
                if (config == null || string.IsNullOrEmpty(config.ApiKey))
                {
                    _logger?.LogWarning($"[AI OCR] Sem configuração de IA ({configPath}).");
                    return string.Empty;
                }

                var image = await File.ReadAllBytesAsync(imagePath, ct);
                // Only .jpg, .jpeg and .bmp are recognized, and any other extension is labelled
                // image/png. Example: "scan.JPG" lowercases to ".jpg", giving image/jpeg.
                var mime = Path.GetExtension(imagePath).ToLowerInvariant() switch
                {
                    ".jpg" or ".jpeg" => "image/jpeg",
                    ".bmp" => "image/bmp",
                    _ => "image/png"
                };
                // One content holding two parts: the prompt text first, then the image as
                // inline_data. An empty configured prompt falls back to DefaultPrompt.
                var body = new JsonObject
                {
                    ["contents"] = new JsonArray(new JsonObject
                    {
                        ["parts"] = new JsonArray(
                            new JsonObject { ["text"] = string.IsNullOrEmpty(config.Prompt) ? DefaultPrompt : config.Prompt },
                            new JsonObject { ["inline_data"] = new JsonObject { ["mime_type"] = mime, ["data"] = Convert.ToBase64String(image) } })
                    })
                };

                // TrimEnd keeps a single slash before "models/" even when Endpoint ends with one.
                using var request = new HttpRequestMessage(HttpMethod.Post, $"{config.Endpoint.TrimEnd('/')}/models/{config.Model}:generateContent")
                {
                    Content = new StringContent(body.ToJsonString(), Encoding.UTF8, "application/json")
                };
                // The key travels in the x-goog-api-key header rather than in the URL.
                request.Headers.Add("x-goog-api-key", config.ApiKey);

                using var response = await Http.SendAsync(request, ct);
                var json = await response.Content.ReadAsStringAsync(ct);
                // Non-success responses are logged with their status code and body, and the call
                // returns an empty string.
                if (!response.IsSuccessStatusCode)
                {
                    _logger?.LogError($"[AI OCR] HTTP {(int)response.StatusCode}: {json}");
                    return string.Empty;
                }

                // A missing candidates, content or parts node makes the chain yield null, so the
                // result is an empty string.
                var parts = JsonNode.Parse(json)?["candidates"]?[0]?["content"]?["parts"]?.AsArray();
                // Parts without a text field add nothing, because string.Concat treats null as
                // empty.
                return parts == null ? string.Empty : string.Concat(parts.Select(p => p?["text"]?.GetValue<string>())).Trim();
            }
            catch (OperationCanceledException)
            {
                // Cancellation, including HttpClient's timeout, reaches the caller; every other
                // exception is logged and becomes an empty string.
                throw;
            }
            catch (Exception ex)
            {
                _logger?.LogError("[AI OCR] Falha no reconhecimento por IA.", ex);
                return string.Empty;
            }
        }
    }
}
