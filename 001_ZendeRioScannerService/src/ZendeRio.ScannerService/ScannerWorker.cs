using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using Serilog;

namespace ZendeRio.ScannerService
{
    /// <summary>
    /// Windows-only hosted service. It runs three background loops (UI pipe, trigger pipe,
    /// keep-alive) and reconciles the scanner's registry event entries every 30 seconds until the
    /// host stops.
    /// </summary>
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public class ScannerWorker : BackgroundService
    {
        private readonly ILogger<ScannerWorker> _logger;
        private const string ScannerClassGuid = "{6bdd1fc6-810f-11d0-bec7-08002be2092f}"; // WIA Image Device Class
        private const string TargetScannerName = "CanoScan LiDE 400"; // The name to search for
        /// <summary>
        /// Resolved from the service's own directory. The same path is embedded in the Cmdline that
        /// ConfigureScannerEvents compares exactly, so moving the install folder triggers a rewrite
        /// and a stisvc restart on the next pass.
        /// </summary>
        private static readonly string TriggerExePath = Path.Combine(AppContext.BaseDirectory, "ZendeRio.StiTrigger.exe");
        private const string AppName = "ZendeRio";
        /// <summary>
        /// Subkey name used for the STI proxy event, for every device event type, and by
        /// PerformCleanup. Cleanup only deletes the current value, so changing it leaves the
        /// STIProxyEvent entry under the old name in place.
        /// </summary>
        private const string MyEventGuid = "{DA820D3D-1543-46D9-BC19-123456789ABC}";

        // UI Clients currently subscribed to the events pipe
        private readonly List<StreamWriter> _uiClients = new List<StreamWriter>();
        /// <summary>
        /// Guards every Add, Remove and write on _uiClients across the pipe handler tasks.
        /// </summary>
        private readonly object _clientsLock = new object();

        public ScannerWorker(ILogger<ScannerWorker> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Removes the registry keys this service created: the STI application registration,
        /// the STIProxyEvent subkey, and our custom event subkeys under the scanner device class.
        /// Needs elevation (HKLM write).
        /// </summary>
        public static void PerformCleanup()
        {
            // The outer catch covers all three steps, so an exception in an earlier step skips the
            // later ones.
            try
            {
                string? scannerKeyPath;

                // 1. Remove STI application registration
                using (var key = Registry.LocalMachine.OpenSubKey(
                    @"SOFTWARE\Microsoft\Windows\CurrentVersion\StillImage\Registered Applications", writable: true))
                {
                    if (key?.GetValue(AppName) != null)
                    {
                        key.DeleteValue(AppName);
                    }
                }

                // 2. Remove STIProxyEvent registration
                using (var key = Registry.LocalMachine.OpenSubKey(
                    @"SYSTEM\CurrentControlSet\Control\StillImage\Events\STIProxyEvent", writable: true))
                {
                    if (key != null)
                    {
                        // DeleteSubKeyTree with one argument throws when the subkey is absent; the
                        // empty catch makes a missing entry a no-op.
                        try { key.DeleteSubKeyTree(MyEventGuid); } catch { }
                    }
                }

                // 3. Locate the scanner device class key
                scannerKeyPath = FindScannerKeyPathStatic();

                if (scannerKeyPath != null)
                {
                    using (var deviceEventsKey = Registry.LocalMachine.OpenSubKey(scannerKeyPath + @"\Events", writable: true))
                    {
                        if (deviceEventsKey != null)
                        {
                            // Only our subkey is removed from each event type; other handlers
                            // stay.
                            foreach (var eventType in deviceEventsKey.GetSubKeyNames())
                            {
                                using (var eventTypeKey = deviceEventsKey.OpenSubKey(eventType, writable: true))
                                {
                                    if (eventTypeKey != null)
                                    {
                                        try { eventTypeKey.DeleteSubKeyTree(MyEventGuid); } catch { }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SimpleFileLogger.LogWarning($"[Cleanup] Falha ao limpar o registo STI: {ex.Message}");
            }
        }

        /// <summary>
        /// Check if the scanner is currently connected at the hardware level.
        /// </summary>
        public static int CheckHardwareStatus()
        {
            // Only looks for a matching device entry in the registry; the device itself is not
            // queried.
            var keyPath = FindScannerKeyPathStatic();
            // 0 when a matching device key exists, 1 otherwise.
            return keyPath != null ? 0 : 1;
        }

        /// <summary>
        /// Returns a path relative to HKLM for the first device subkey whose DriverDesc contains
        /// TargetScannerName, case-insensitively. Returns null when the class key is missing,
        /// nothing matches, or a registry error occurs (logged).
        /// </summary>
        private static string? FindScannerKeyPathStatic()
        {
            try
            {
                var classPath = $@"SYSTEM\CurrentControlSet\Control\Class\{ScannerClassGuid}";
                using (var classKey = Registry.LocalMachine.OpenSubKey(classPath))
                {
                    if (classKey == null) return null;

                    var deviceKeys = classKey.GetSubKeyNames();
                    foreach (var deviceKeyName in deviceKeys)
                    {
                        // Only all-digit subkey names are treated as device instances; anything
                        // else under the class key is skipped.
                        if (!deviceKeyName.All(char.IsDigit)) continue;

                        using (var deviceKey = classKey.OpenSubKey(deviceKeyName))
                        {
                            var description = deviceKey?.GetValue("DriverDesc")?.ToString();
                            if (description != null && description.Contains(TargetScannerName, StringComparison.OrdinalIgnoreCase))
                            {
                                return $@"{classPath}\{deviceKeyName}";
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SimpleFileLogger.LogWarning($"[Scanner] Falha ao procurar a chave do scanner no registo: {ex.Message}");
            }
            return null;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            _logger.LogInformation("Serviço de Integração ZendeRio iniciado.");
            SimpleFileLogger.Log("=== Serviço Iniciado ===");

            // ---------------------------------------------------------
            // 1. Named pipes
            // ---------------------------------------------------------

            // Pipe: ZendeRioScannerPipe - To Send events to connected UI clients
            _ = Task.Run(() => StartUiPipeServer(stoppingToken), stoppingToken);

            // Pipe: ZendeRioScannerTrigger - To Receive trigger from StiTrigger.exe
            _ = Task.Run(() => StartTriggerPipeServer(stoppingToken), stoppingToken);

            // Keep-Alive Pipe Writer
            _ = Task.Run(() => StartKeepAliveLoop(stoppingToken), stoppingToken);

            // ---------------------------------------------------------
            // 2. STI registration
            // ---------------------------------------------------------
            RegisterStiApplication();
            // Both registrations run once per start; only the device-level event keys are
            // re-checked by the loop below.
            RegisterStiProxyEvent();

            // ---------------------------------------------------------
            // 3. Periodic reconciliation of the scanner event configuration
            // ---------------------------------------------------------
            while (!stoppingToken.IsCancellationRequested)
            {
                try
                {
                    // A pass that finds everything in place returns false, so stisvc is not
                    // restarted every 30 seconds.
                    bool changed = ConfigureScannerEvents();
                    if (changed)
                    {
                        _logger.LogInformation("Alterações aplicadas no Registry. A reiniciar STISVC...");
                        RestartWiaService();
                    }
                    await Task.Delay(TimeSpan.FromSeconds(30), stoppingToken);
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    SimpleFileLogger.LogError("[Loop] Erro no ciclo de configuração do scanner", ex);
                    // Waiting after a failure too keeps a persistent error from spinning;
                    // cancellation during the wait ends the loop.
                    try { await Task.Delay(TimeSpan.FromSeconds(30), stoppingToken); }
                    catch (OperationCanceledException) { break; }
                }
            }
        }

        private string? FindScannerKeyPath() => FindScannerKeyPathStatic();

        /// <summary>
        /// Reconciles <see cref="MyEventGuid"/> under the scanner's device-level Events keys:
        /// <c>Cmdline</c> must match <see cref="TriggerExePath"/> exactly. Other event subkeys
        /// are removed, and a missing or stale subkey is rewritten.
        /// </summary>
        private bool ConfigureScannerEvents()
        {
            bool changed = false;

            try
            {
                string? scannerKeyPath = FindScannerKeyPath();
                if (scannerKeyPath == null) return false;

                using (var deviceEventsKey = Registry.LocalMachine.OpenSubKey(scannerKeyPath + @"\Events", writable: true))
                {
                    if (deviceEventsKey == null) return false;

                    foreach (var eventType in deviceEventsKey.GetSubKeyNames())
                    {
                        using (var eventTypeKey = deviceEventsKey.OpenSubKey(eventType, writable: true))
                        {
                            if (eventTypeKey == null) continue;

                            // Strip out any other event handlers except our own
                            foreach (var subKey in eventTypeKey.GetSubKeyNames())
                            {
                                // Case-insensitive because registry key names are
                                // case-insensitive.
                                if (!subKey.Equals(MyEventGuid, StringComparison.OrdinalIgnoreCase))
                                {
                                    try
                                    {
                                        // A subkey removed between enumeration and delete is not
                                        // an error. Other failures are swallowed and do not set
                                        // changed.
                                        eventTypeKey.DeleteSubKeyTree(subKey, throwOnMissingSubKey: false);
                                        changed = true;
                                    }
                                    catch { }
                                }
                            }

                            // Quoted so spaces in the install path survive. This string must stay
                            // identical to the one in RegisterStiProxyEvent, since each site
                            // builds its own copy.
                            var expectedCmdline = $"\"{TriggerExePath}\" /StiDevice:%1 /StiEvent:%2";

                            // Skip re-writing when the Cmdline already matches
                            using (var existingKey = eventTypeKey.OpenSubKey(MyEventGuid))
                            {
                                if (existingKey != null)
                                {
                                    var currentCmdline = existingKey.GetValue("Cmdline")?.ToString();
                                    // Ordinal equality: any difference in case or quoting causes a
                                    // rewrite.
                                    if (currentCmdline == expectedCmdline)
                                    {
                                        continue;
                                    }
                                }
                            }

                            // Opens the key if it exists, so stale values are overwritten in
                            // place.
                            var myEventKey = eventTypeKey.CreateSubKey(MyEventGuid);
                            try
                            {
                                myEventKey.SetValue("Cmdline", expectedCmdline);
                                myEventKey.SetValue("Name", AppName);
                                myEventKey.SetValue("Desc", "Iniciar ZendeRio");
                                myEventKey.SetValue("Icon", $"{TriggerExePath},0");
                                changed = true;
                            }
                            finally
                            {
                                myEventKey?.Dispose();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SimpleFileLogger.LogError("[Config] Falha ao configurar os eventos do scanner no registo", ex);
            }

            return changed;
        }

        /// <summary>
        /// Stop is skipped unless the service is Running. Each wait is capped at 15 seconds;
        /// timeouts and other errors are logged and swallowed.
        /// </summary>
        private void RestartWiaService()
        {
            try
            {
                using (var sc = new System.ServiceProcess.ServiceController("stisvc"))
                {
                    if (sc.Status == System.ServiceProcess.ServiceControllerStatus.Running)
                    {
                        sc.Stop();
                        sc.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(15));
                    }
                    sc.Start();
                    sc.WaitForStatus(System.ServiceProcess.ServiceControllerStatus.Running, TimeSpan.FromSeconds(15));
                }
            }
            catch (Exception ex)
            {
                SimpleFileLogger.Log($"[RestartWIA] Erro: {ex.Message}");
            }
        }

        // ---------------------------------------------------------------------
        //  Keep-Alive & Multi-Client Named Pipe Server Logic
        // ---------------------------------------------------------------------

        private async Task StartKeepAliveLoop(CancellationToken token)
        {
            // Task.Delay throws on cancellation, which is how this loop ends. A failed PING write
            // removes that client, so this loop also prunes dead connections.
            while (!token.IsCancellationRequested)
            {
                await Task.Delay(5000, token);
                if (_uiClients.Count > 0)
                {
                    BroadcastToUiClients("PING");
                }
            }
        }

        /// <summary>
        /// Creates one server instance per connection. MaxAllowedServerInstances lets any number of
        /// clients stay connected while a fresh instance waits for the next one.
        /// </summary>
        private async Task StartUiPipeServer(CancellationToken token)
        {
            // Security Descriptor: Allow users (UI) to connect
            var ps = OperatingSystem.IsWindows() ? CreatePipeSecurity() : null;

            while (!token.IsCancellationRequested)
            {
                try
                {
                    // Fora do Windows não há ACL: o mesmo pipe, sem PipeSecurity.
                    var server = ps == null
                        ? new NamedPipeServerStream("ZendeRioScannerPipe", PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous)
                        : NamedPipeServerStreamAcl.Create(
                        "ZendeRioScannerPipe",
                        PipeDirection.InOut,
                        NamedPipeServerStream.MaxAllowedServerInstances,
                        PipeTransmissionMode.Byte,
                        PipeOptions.Asynchronous,
                        0, 0, ps
                    );

                    await server.WaitForConnectionAsync(token);

                    // Fire & Forget client handling so multiple clients can connect
                    _ = HandleUiClientAsync(server, token);
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    SimpleFileLogger.LogWarning($"[UiPipe] Erro no accept loop: {ex.Message}");
                    try { await Task.Delay(2000, token); }
                    catch (OperationCanceledException) { break; }
                }
            }
        }

        /// <summary>
        /// Registers a writer for broadcasts for as long as the client keeps the pipe open.
        /// AutoFlush sends each line immediately. leaveOpen defers closing the pipe to the outer
        /// using.
        /// </summary>
        private async Task HandleUiClientAsync(NamedPipeServerStream pipe, CancellationToken token)
        {
            try
            {
                using (pipe)
                using (var writer = new StreamWriter(pipe, Encoding.UTF8, 1024, leaveOpen: true) { AutoFlush = true })
                {
                    // Track client
                    lock (_clientsLock) { _uiClients.Add(writer); }

                    try
                    {
                        // Reading loop to detect disconnection (UI never sends data, but we need to keep the read loop active to detect closed pipe)
                        var buffer = new byte[1];
                        // The one-byte read exists only to observe end-of-stream; any bytes the
                        // client sends are discarded.
                        while (pipe.IsConnected && !token.IsCancellationRequested)
                        {
                            int read = await pipe.ReadAsync(buffer, 0, 1, token);
                            if (read == 0) break; // Client disconnected
                        }
                    }
                    finally
                    {
                        // In finally so a failed read never leaves a stale writer. Remove is
                        // harmless if a broadcast already pruned it.
                        lock (_clientsLock) { _uiClients.Remove(writer); }
                    }
                }
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                SimpleFileLogger.LogWarning($"[UiPipe] Cliente terminou com erro: {ex.Message}");
            }
        }

        private async Task StartTriggerPipeServer(CancellationToken token)
        {
            var ps = OperatingSystem.IsWindows() ? CreatePipeSecurity() : null;

            while (!token.IsCancellationRequested)
            {
                try
                {
                    // Fora do Windows não há ACL: o mesmo pipe, sem PipeSecurity.
                    var server = ps == null
                        ? new NamedPipeServerStream("ZendeRioScannerTrigger", PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous)
                        : NamedPipeServerStreamAcl.Create(
                        "ZendeRioScannerTrigger",
                        PipeDirection.InOut,
                        NamedPipeServerStream.MaxAllowedServerInstances,
                        PipeTransmissionMode.Byte,
                        PipeOptions.Asynchronous,
                        0, 0, ps
                    );

                    await server.WaitForConnectionAsync(token);

                    // Fire & Forget so we don't block the listener pipe creation
                    _ = HandleTriggerClientAsync(server, token);
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    SimpleFileLogger.LogWarning($"[TriggerPipe] Erro no accept loop: {ex.Message}");
                    try { await Task.Delay(2000, token); }
                    catch (OperationCanceledException) { break; }
                }
            }
        }

        /// <summary>
        /// Reads until the client closes its end, so a client that keeps the pipe open holds this
        /// handler until shutdown. An empty payload is ignored. FORCE_CONFIG is matched after
        /// trimming, ignoring case. Any other payload is forwarded untrimmed.
        /// </summary>
        private async Task HandleTriggerClientAsync(NamedPipeServerStream pipe, CancellationToken token)
        {
            try
            {
                using (pipe)
                using (var reader = new StreamReader(pipe, Encoding.UTF8, true, 1024, leaveOpen: true))
                {
                    // Read entire payload (since StiTrigger connects, writes, and closes, it will return full string)
                    var guid = await reader.ReadToEndAsync(token);

                    if (!string.IsNullOrEmpty(guid))
                    {
                        // Handle the force reconfigure command
                        if (guid.Trim().Equals("FORCE_CONFIG", StringComparison.OrdinalIgnoreCase))
                        {
                            bool changed = ConfigureScannerEvents();
                            if (changed)
                            {
                                RestartWiaService();
                            }
                            return;
                        }

                        // Broadcast directly to all connected UI Pipe clients
                        BroadcastToUiClients(guid);
                    }
                }
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                SimpleFileLogger.LogWarning($"[TriggerPipe] Falha a processar evento do scanner (botão): {ex.Message}");
            }
        }

        /// <summary>
        /// Shared by both pipes. Builtin Users and Authenticated Users get ReadWrite; LocalSystem
        /// gets FullControl.
        /// </summary>
        private PipeSecurity CreatePipeSecurity()
        {
            var ps = new PipeSecurity();
            var sddl = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
            var authSid = new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid, null);
            var systemSid = new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);

            ps.AddAccessRule(new PipeAccessRule(sddl, PipeAccessRights.ReadWrite, AccessControlType.Allow));
            ps.AddAccessRule(new PipeAccessRule(authSid, PipeAccessRights.ReadWrite, AccessControlType.Allow));
            ps.AddAccessRule(new PipeAccessRule(systemSid, PipeAccessRights.FullControl, AccessControlType.Allow));

            return ps;
        }

        /// <summary>
        /// Writes happen under the lock over a snapshot. A writer that throws is removed after the
        /// pass. Each message ends with a newline, so a payload containing newlines reaches clients
        /// as several lines.
        /// </summary>
        private void BroadcastToUiClients(string guid)
        {
            lock (_clientsLock)
            {
                var disconnected = new List<StreamWriter>();
                foreach (var client in _uiClients.ToArray())
                {
                    try
                    {
                        client.WriteLine(guid);
                    }
                    catch
                    {
                        disconnected.Add(client);
                    }
                }

                foreach (var client in disconnected)
                {
                    _uiClients.Remove(client);
                }
            }
        }

        // ---------------------------------------------------------------------
        //  STI Setup Integration
        // ---------------------------------------------------------------------

        private void RegisterStiApplication()
        {
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(
                    @"SOFTWARE\Microsoft\Windows\CurrentVersion\StillImage\Registered Applications", writable: true))
                {
                    if (key != null)
                    {
                        // Overwritten on every start with the current TriggerExePath.
                        key.SetValue(AppName, TriggerExePath);
                    }
                }
            }
            catch (Exception ex)
            {
                SimpleFileLogger.LogWarning($"[STI] Falha a registar a aplicação STI: {ex.Message}");
            }
        }

        private void RegisterStiProxyEvent()
        {
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(
                    @"SYSTEM\CurrentControlSet\Control\StillImage\Events\STIProxyEvent", writable: true))
                {
                    if (key != null)
                    {
                        // Opens the existing key if present; all four values are rewritten on
                        // every start.
                        using (var myEventKey = key.CreateSubKey(MyEventGuid))
                        {
                            var cmdline = $"\"{TriggerExePath}\" /StiDevice:%1 /StiEvent:%2";
                            myEventKey.SetValue("Cmdline", cmdline);
                            myEventKey.SetValue("Name", AppName);
                            myEventKey.SetValue("Desc", "Iniciar ZendeRio");
                            myEventKey.SetValue("Icon", $"{TriggerExePath},0");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                SimpleFileLogger.LogWarning($"[STI] Falha a registar o evento STIProxy: {ex.Message}");
            }
        }
    }

    // ---------------------------------------------------------------------
    //  Simple Rolling File Logger
    // ---------------------------------------------------------------------
    public static class SimpleFileLogger
    {
        // Unique per service run.
        private static readonly string SessionId = Guid.NewGuid().ToString("N").Substring(0, 8);
        /// <summary>
        /// Built on first use of the class. If Build fails, the fallback logger has no sinks, so
        /// messages are silently dropped.
        /// </summary>
        private static readonly Serilog.Core.Logger _logger = Build();
        private const string TimestampFormat = "yyyy-MM-dd HH:mm:ss.fff";
        private const string OutputTemplate =
            "{Timestamp:" + TimestampFormat + "} [{Level:u3}] [{Proc}:{Sid}] (t{ThreadId,3}) {Message:lj}{NewLine}{Exception}";

        private static Serilog.Core.Logger Build()
        {
            try
            {
                var dir = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    "ZendeRio", "Logs");
                if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
                // Daily rolling inserts a period stamp before the extension, and size rolls add a
                // sequence suffix. At 5 × 1024 × 1024 = 5,242,880 bytes per file and 14 retained
                // files, logs top out near 70 MB. The limit counts files, not days.
                var path = Path.Combine(dir, "service-.log");

                var logger = new Serilog.LoggerConfiguration()
                    .MinimumLevel.Information()
                    .Enrich.WithThreadId()
                    .Enrich.WithProperty("Proc", "Scanner")
                    .Enrich.WithProperty("Sid", SessionId)
                    .WriteTo.File(
                        path,
                        outputTemplate: OutputTemplate,
                        fileSizeLimitBytes: 5 * 1024 * 1024,
                        rollOnFileSizeLimit: true,
                        flushToDiskInterval: TimeSpan.FromSeconds(1),
                        rollingInterval: Serilog.RollingInterval.Day,
                        retainedFileCountLimit: 14,
                        encoding: Encoding.UTF8)
                    .CreateLogger();
                logger.Information("========== SERVIÇO INICIADO | sid:{Sid} | pid:{Pid} ==========",
                    SessionId, Environment.ProcessId);
                return logger;
            }
            catch
            {
                return new Serilog.LoggerConfiguration().CreateLogger();
            }
        }

        /// <summary>
        /// Logging failures are swallowed so callers never see exceptions from logging.
        /// </summary>
        public static void Log(string message) { try { _logger.Information("{Msg}", message); } catch { } }
        public static void LogWarning(string message) { try { _logger.Warning("{Msg}", message); } catch { } }
        public static void LogError(string message, Exception? ex = null)
        {
            try
            {
                // The text goes in as the {Msg} property, so braces inside messages are not parsed
                // as template holes.
                if (ex != null) _logger.Error(ex, "{Msg}", message);
                else _logger.Error("{Msg}", message);
            }
            catch { }
        }
    }
}
