/*
 * Scans one page from the first WIA scanner into a 300 dpi PNG in a temp folder, and polls every
 * few seconds for whether a scanner is present. Each WIA call goes through RunStaAsync, which runs
 * it on a new thread and hands back its result or exception as a task. IsAvailableAsync keeps the
 * shared _isAvailable flag and raises AvailabilityChanged only when the answer differs from it.
 * Both direct callers and the timer started in InitializeAsync call it. ScanAsync returns the file
 * path, or null with LastFailureReason set.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using ZendeRio.Core.Enums;
using ZendeRio.Core.Interfaces;

namespace ZendeRio.Infrastructure.Services
{
    /// <summary>
    /// Scanner por WIA (Windows Image Acquisition, biblioteca de automação wiaaut): digitaliza a página
    /// para um PNG e vigia se o scanner está ligado. Os botões do scanner chegam pelo serviço de scanner
    /// (<see cref="PipeScannerEventService"/>), não por aqui.
    /// </summary>
    public class WiaScannerService : IScannerService, IDisposable
    {
        private const int ScannerDeviceType = 1;                                   // WiaDeviceType.ScannerDeviceType
        private const string WiaFormatPng = "{B96B3CAF-0728-11D3-9D7B-0000F81EF32E}";
        private const int Dpi = 300;                                               // resolução boa para o OCR
        /// <summary>
        /// Used as both the first delay and the period of the poll timer.
        /// </summary>
        private static readonly TimeSpan WatchInterval = TimeSpan.FromSeconds(3);

        private readonly ILoggerService _logger;
        private Timer? _watchTimer;
        /// <summary>
        /// Starts false, so the first check that finds a scanner raises AvailabilityChanged(true),
        /// and one that finds none raises nothing.
        /// </summary>
        private bool _isAvailable;

        public event Func<ScannerButton, Task>? ButtonPressed;
        public event EventHandler<bool>? AvailabilityChanged;

        public WiaScannerService(ILoggerService logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Meaningful after ScanAsync returns null, since each scan resets it to None first.
        /// </summary>
        public ScanFailureReason LastFailureReason { get; private set; }

        public bool IsAvailable => _isAvailable;

        public async Task<bool> InitializeAsync(IntPtr windowHandle)
        {
            // This first check already updates _isAvailable and may raise the event before the
            // timer exists; the ??= below means a second InitializeAsync starts no second timer.
            bool available = await IsAvailableAsync();
            _logger?.Log($"[WIA] Scanner {(available ? "encontrado" : "não encontrado")} no arranque.");

            // Vigia o cabo: AvailabilityChanged quando o scanner é ligado ou desligado.
            _watchTimer ??= new Timer(async _ => await IsAvailableAsync(), null, WatchInterval, WatchInterval);
            return available;
        }

        public async Task<bool> IsAvailableAsync()
        {
            // Unplugging flips this to false; only a change from the stored flag raises the event,
            // so repeated polls with the same answer stay silent.
            bool available = await RunStaAsync(() => FindScanner() != null);
            if (available != _isAvailable)
            {
                _isAvailable = available;
                AvailabilityChanged?.Invoke(this, available);
            }
            return available;
        }

        /// <summary>
        /// The DeviceID of the first scanner found, or null when there is none.
        /// </summary>
        public Task<string?> GetSerialNumberAsync() => RunStaAsync(() => (string?)FindScanner()?.DeviceID);

        public Task<string?> ScanAsync() => RunStaAsync(() =>
        {
            LastFailureReason = ScanFailureReason.None;
            var info = FindScanner();
            if (info == null)
            {
                LastFailureReason = ScanFailureReason.DeviceNotFound;
                _logger?.LogWarning("[WIA] Digitalização pedida sem scanner ligado.");
                return null;
            }

            try
            {
                dynamic device = info.Connect();
                // WIA automation collections are 1-based, so index 1 is the first item.
                dynamic item = device.Items[1];
                try
                {
                    // If these properties can't be set, the failure is logged and the transfer
                    // still goes ahead without them.
                    item.Properties["6147"].Value = Dpi; // WIA_IPS_XRES
                    item.Properties["6148"].Value = Dpi; // WIA_IPS_YRES
                }
                catch (Exception ex) { _logger?.LogWarning($"[WIA] Resolução não aplicada: {ex.Message}"); }

                dynamic image = item.Transfer(WiaFormatPng);
                string folder = Path.Combine(Path.GetTempPath(), "ZendeRio", "Scans");
                Directory.CreateDirectory(folder);
                // The local time down to milliseconds keeps successive scans from overwriting each
                // other.
                string path = Path.Combine(folder, $"scan_{DateTime.Now:yyyyMMdd_HHmmss_fff}.png");
                image.SaveFile(path);
                _logger?.Log($"[WIA] Página digitalizada: {path}");
                return path;
            }
            catch (Exception ex)
            {
                // Any exception from connecting, transferring or saving ends here, so callers get
                // null and never an exception from the scan itself.
                LastFailureReason = ScanFailureReason.TransferFailed;
                _logger?.LogError("[WIA] Falha na digitalização.", ex);
                return null;
            }
        });

        /// <summary>O primeiro scanner que o WIA conhece, ou null.</summary>
        private dynamic? FindScanner()
        {
            try
            {
                // Null when the WIA automation library is not registered; this is treated the same
                // as having no scanner.
                var type = Type.GetTypeFromProgID("WIA.DeviceManager");
                if (type == null) return null;
                dynamic manager = Activator.CreateInstance(type)!;
                foreach (dynamic info in manager.DeviceInfos)
                {
                    // Devices of other types are skipped, and only the first scanner is returned.
                    if ((int)info.Type == ScannerDeviceType) return info;
                }
            }
            catch (Exception ex)
            {
                // COM failures are logged at debug level only and count as no scanner.
                _logger?.LogDebug($"[WIA] Sem acesso ao WIA: {ex.Message}");
            }
            return null;
        }

        /// <summary>A automação WIA é COM de apartamento único: corre numa thread STA própria.</summary>
        private static Task<T> RunStaAsync<T>(Func<T> work)
        {
            // Carries the worker's result or exception back to the awaiting caller.
            var tcs = new TaskCompletionSource<T>();
            var thread = new Thread(() =>
            {
                try { tcs.SetResult(work()); }
                catch (Exception ex) { tcs.SetException(ex); }
            }) { IsBackground = true };
            // STA is only set on Windows; elsewhere the thread keeps its default apartment.
            if (OperatingSystem.IsWindows()) thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // Each call creates a new thread. By default SetResult may run the awaiting
            // continuation inline on that thread, including AvailabilityChanged handlers.
            return tcs.Task;
        }

        public void Dispose() => _watchTimer?.Dispose();
    }
}
