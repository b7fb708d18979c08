/*
 * Runs the scanner button chain in process. The StiTrigger entry point sends an event GUID,
 * ScannerWorker relays it, and PipeScannerEventService maps it to a ScannerButton and raises
 * ButtonPressed. The second test stands in for the service on the ZendeRioScannerTrigger pipe to
 * see what RequestConfigFixAsync sends.
 */
using System.IO.Pipes;
using System.Text;
using Microsoft.Extensions.Logging.Abstractions;
using ZendeRio.Core.Enums;
using ZendeRio.Infrastructure.Services;
using ZendeRio.ScannerService;

namespace ZendeRio.Tests;

[Collection("Pipes")]
public class ScannerButtonTests
{
    [Theory]
    [InlineData(ScannerChainTests.Guid, ScannerButton.Button1_ScanAndRead)]
    [InlineData("{FC4767C1-C8B3-48A2-9CFA-2E90CB3D3590}", ScannerButton.Button2_PausePlay)] // WIA_EVENT_SCAN_IMAGE2
    [InlineData("{C00EB793-8C6E-11D2-977A-0000F87A926F}", ScannerButton.Unknown)] // SCAN_FAX_IMAGE: sem botão conhecido
    public async Task A_scanner_button_goes_from_the_trigger_through_the_service_to_the_app(string eventGuid, ScannerButton expected)
    {
        using var cts = new CancellationTokenSource();
        var worker = new ScannerWorker(NullLogger<ScannerWorker>.Instance);
        await worker.StartAsync(cts.Token);
        var events = new PipeScannerEventService(new MemoryLogger());
        // TrySetResult keeps a second event from throwing; the first button received is what gets
        // checked.
        var pressed = new TaskCompletionSource<ScannerButton>();
        events.ButtonPressed += (_, button) => pressed.TrySetResult(button);
        try
        {
            events.StartListening();
            await Task.Delay(500); // ligações seguidas no mesmo instante perdem-se nos sockets Unix

            ScannerChainTests.RunTrigger("/StiDevice:x", "/StiEvent:" + eventGuid);

            // A bounded wait, so a lost message fails after five seconds instead of hanging.
            Assert.Equal(expected, await pressed.Task.WaitAsync(TimeSpan.FromSeconds(5)));
        }
        finally
        {
            events.StopListening();
            cts.Cancel();
            await worker.StopAsync(CancellationToken.None);
        }
    }

    [Fact]
    public async Task Config_fix_asks_the_service_for_force_config()
    {
        // No worker runs here, so this single-instance server is the only listener on the trigger
        // pipe.
        using var server = new NamedPipeServerStream("ZendeRioScannerTrigger", PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        var accept = server.WaitForConnectionAsync();

        await new PipeScannerEventService(new MemoryLogger()).RequestConfigFixAsync();

        await accept.WaitAsync(TimeSpan.FromSeconds(1));
        using var reader = new StreamReader(server, Encoding.UTF8);
        // ReadToEndAsync ends when the client closes, so the message must be exactly FORCE_CONFIG
        // with no newline.
        Assert.Equal("FORCE_CONFIG", await reader.ReadToEndAsync());
    }
}
