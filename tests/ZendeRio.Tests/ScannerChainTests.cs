/*
 * Tests the StiTrigger program and the ScannerWorker relay over their named pipes. RunTrigger
 * loads the trigger assembly and invokes its Main with STI-style arguments. CaptureTriggerAsync
 * stands in for the worker's ZendeRioScannerTrigger pipe to capture what the trigger writes. The
 * relay test connects as a UI client to ZendeRioScannerPipe.
 */
using System.IO.Pipes;
using System.Reflection;
using System.Text;
using Microsoft.Extensions.Logging.Abstractions;
using ZendeRio.ScannerService;

namespace ZendeRio.Tests;

/// <summary>Os nomes dos pipes são fixos: os testes que os usam correm em série.</summary>
[CollectionDefinition("Pipes", DisableParallelization = true)]
public sealed class PipesCollection { }

[Collection("Pipes")]
public class ScannerChainTests
{
    /// <summary>
    /// The event GUID shared with ScannerButtonTests, where it maps to Button1_ScanAndRead.
    /// </summary>
    internal const string Guid = "{A6C5A715-8C6E-11D2-977A-0000F87A926F}";

    /// <summary>Corre o Main do StiTrigger, como o STI o chama.</summary>
    internal static void RunTrigger(params string[] args) =>
        Assembly.Load("ZendeRio.StiTrigger").EntryPoint!.Invoke(null, new object[] { args });

    /// <summary>O que o trigger escreve no pipe ZendeRioScannerTrigger, ou null se não ligar.</summary>
    private static async Task<string?> CaptureTriggerAsync(params string[] args)
    {
        // MaxAllowedServerInstances lets this server open even if another instance of the same
        // name exists.
        using var server = new NamedPipeServerStream("ZendeRioScannerTrigger", PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
            PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        var accept = server.WaitForConnectionAsync();
        // The trigger runs on a pool thread, so its connect and write happen while the accept is
        // pending.
        await Task.Run(() => RunTrigger(args));
        // If no client connected within a second after the trigger returned, the capture gives
        // null.
        if (await Task.WhenAny(accept, Task.Delay(1000)) != accept) return null;
        using var reader = new StreamReader(server, Encoding.UTF8);
        return await reader.ReadToEndAsync();
    }

    /// <summary>
    /// The joined /StiEvent:{guid} form and the split form, with the GUID as the next argument,
    /// must both write just the GUID.
    /// </summary>
    [Theory]
    [InlineData("/StiDevice:x", "/StiEvent:" + Guid)]
    [InlineData("/StiDevice:x", "/StiEvent", Guid)]
    public async Task Trigger_sends_the_event_guid_in_both_argument_forms(params string[] args)
    {
        Assert.Equal(Guid, await CaptureTriggerAsync(args));
    }

    [Fact]
    public async Task Trigger_without_a_guid_does_not_connect()
    {
        // An empty value after /StiEvent: must not connect at all, so the capture times out to
        // null.
        Assert.Null(await CaptureTriggerAsync("/StiDevice:x", "/StiEvent:"));
    }

    [Fact]
    public async Task Service_relays_a_trigger_guid_to_ui_clients_as_one_line_and_keeps_force_config()
    {
        using var cts = new CancellationTokenSource();
        var worker = new ScannerWorker(NullLogger<ScannerWorker>.Instance);
        await worker.StartAsync(cts.Token);
        try
        {
            using var client = new NamedPipeClientStream(".", "ZendeRioScannerPipe", PipeDirection.InOut, PipeOptions.Asynchronous);
            await client.ConnectAsync(5000);
            using var reader = new StreamReader(client, Encoding.UTF8);
            await Task.Delay(200); // o servidor regista o cliente

            // FORCE_CONFIG goes first, so the test also shows that the worker still relays trigger
            // events after handling it.
            await SendToServiceAsync("FORCE_CONFIG");
            await Task.Delay(500); // ligações seguidas no mesmo instante perdem-se nos sockets Unix

            RunTrigger("/StiDevice:x", "/StiEvent:" + Guid);

            // The worker forwards the GUID as one line, ended by a newline, to each connected UI
            // client.
            var line = await reader.ReadLineAsync().WaitAsync(TimeSpan.FromSeconds(5));
            Assert.Equal(Guid, line);
        }
        finally
        {
            cts.Cancel();
            await worker.StopAsync(CancellationToken.None);
        }
    }

    private static async Task SendToServiceAsync(string text)
    {
        // An out-only client; disposing it closes the pipe and ends the message the worker reads.
        using var pipe = new NamedPipeClientStream(".", "ZendeRioScannerTrigger", PipeDirection.Out);
        await pipe.ConnectAsync(5000);
        var bytes = Encoding.UTF8.GetBytes(text);
        await pipe.WriteAsync(bytes);
    }
}
