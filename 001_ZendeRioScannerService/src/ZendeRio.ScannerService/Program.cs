/*
 * Either runs a one-off command and exits, or hosts ScannerWorker as a Windows service. Command
 * flags are checked before any host is built, so those runs start no service. Otherwise the
 * generic host starts the worker and keeps running until it is stopped.
 */
using System;
using System.Linq;
using System.ServiceProcess;
using ZendeRio.ScannerService;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

internal class Program
{
    private static void Main(string[] args)
    {
        // Cleanup is tested first, so it wins when both cleanup and check flags are passed.
        if (args.Contains("--cleanup") || args.Contains("/uninstall"))
        {
            ZendeRio.ScannerService.ScannerWorker.PerformCleanup();
            return;
        }

        if (args.Contains("--check"))
        {
            int status = ScannerWorker.CheckHardwareStatus();
            Environment.Exit(status); // 0 = Hardware Found, 1 = Not Found
            return;
        }

        var builder = Host.CreateApplicationBuilder(args);
        builder.Services.AddWindowsService(options =>
        {
            options.ServiceName = "ZendeRio Scanner Service";
        });
        builder.Services.AddHostedService<ScannerWorker>();

        var host = builder.Build();
        // Blocks until the host shuts down.
        host.Run();
    }
}
