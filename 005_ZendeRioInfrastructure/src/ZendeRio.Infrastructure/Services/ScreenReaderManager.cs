/*
 * Stops each running process whose name matches JawsProcessName and can later relaunch it from the
 * executable path captured while stopping it, but only if this instance did the stopping.
 * SuspendAsync stores the path of the first matching process in _jawsPath and sets
 * WasSuspendedByUs. RestoreAsync needs both of these, so it only has an effect after a successful
 * SuspendAsync, and it clears the flag so a second restore does nothing. Errors in either method
 * are logged and returned as false instead of being thrown.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using ZendeRio.Core.Interfaces;

namespace ZendeRio.Infrastructure.Services
{
    /// <summary>
    /// Suspende o JAWS enquanto a app está aberta (a app tem a sua própria voz) e volta a arrancá-lo
    /// ao fechar, só se fomos nós a suspendê-lo.
    /// </summary>
    public class ScreenReaderManager : IScreenReaderManager
    {
        private const string JawsProcessName = "jfw";
        private readonly ILoggerService _logger;
        private string? _jawsPath;

        public ScreenReaderManager(ILoggerService logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Queries the process list on every read; the result is not cached.
        /// </summary>
        public bool IsJawsRunning => Process.GetProcessesByName(JawsProcessName).Length > 0;

        public bool WasSuspendedByUs { get; private set; }

        public async Task<bool> SuspendAsync()
        {
            try
            {
                var jaws = Process.GetProcessesByName(JawsProcessName);
                if (jaws.Length == 0) return false;

                // The path is read before any process is killed because the relaunch needs it; if
                // it comes back null, RestoreAsync later returns false.
                _jawsPath = jaws[0].MainModule?.FileName;
                foreach (var p in jaws)
                {
                    p.Kill();
                    await p.WaitForExitAsync();
                }
                // If any Kill or wait throws, the catch returns false and this flag stays unset,
                // so RestoreAsync will not relaunch.
                WasSuspendedByUs = true;
                _logger?.Log($"[ScreenReader] JAWS suspenso ({_jawsPath}).");
                return true;
            }
            catch (Exception ex)
            {
                _logger?.LogError("[ScreenReader] Falha ao suspender o JAWS.", ex);
                return false;
            }
        }

        public Task<bool> RestoreAsync()
        {
            // Precondition: a successful SuspendAsync by this instance and a known path.
            if (!WasSuspendedByUs || string.IsNullOrEmpty(_jawsPath)) return Task.FromResult(false);
            try
            {
                Process.Start(new ProcessStartInfo(_jawsPath) { UseShellExecute = true });
                // The flag is cleared only after Start returns without throwing, so a failed
                // relaunch can be tried again.
                WasSuspendedByUs = false;
                _logger?.Log("[ScreenReader] JAWS reposto.");
                return Task.FromResult(true);
            }
            catch (Exception ex)
            {
                _logger?.LogError("[ScreenReader] Falha ao repor o JAWS.", ex);
                return Task.FromResult(false);
            }
        }
    }
}
