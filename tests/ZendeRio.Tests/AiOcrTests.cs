/*
 * Checks that GeminiAiOcrService reads its key and endpoint from ai_config.json in the parent of
 * the logs folder. It points the endpoint at a one-shot local HTTP listener that returns a fixed
 * reply, then expects the text inside that reply. Any existing config file is restored afterwards,
 * or deleted if there was none.
 */
using System.Net;
using System.Net.Sockets;
using ZendeRio.Core.Diagnostics;
using ZendeRio.Infrastructure.Services;

namespace ZendeRio.Tests;

public class AiOcrTests
{
    [Fact]
    public async Task Ai_ocr_reads_ai_config_json_from_the_local_data_folder()
    {
        // Binding to port 0 picks a free port, which is released for the HttpListener to take.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        using var server = new HttpListener();
        server.Prefixes.Add($"http://127.0.0.1:{port}/");
        server.Start();
        _ = Task.Run(async () =>
        {
            var context = await server.GetContextAsync();
            var reply = """{"candidates":[{"content":{"parts":[{"text":"Texto da página"}]}}]}"""u8.ToArray();
            await context.Response.OutputStream.WriteAsync(reply);
            context.Response.Close();
        });

        var configPath = Path.Combine(Path.GetDirectoryName(LogContext.ResolveLogsFolder())!, "ai_config.json");
        var saved = File.Exists(configPath) ? await File.ReadAllTextAsync(configPath) : null;
        var image = Path.GetTempFileName();
        try
        {
            await File.WriteAllTextAsync(configPath, $$"""{"ApiKey":"k","Endpoint":"http://127.0.0.1:{{port}}"}""");
            var text = await new GeminiAiOcrService(new MemoryLogger()).RecognizeTextFromImageAsync(image);
            Assert.Equal("Texto da página", text);
        }
        finally
        {
            if (saved == null) File.Delete(configPath); else await File.WriteAllTextAsync(configPath, saved);
            File.Delete(image);
        }
    }
}
