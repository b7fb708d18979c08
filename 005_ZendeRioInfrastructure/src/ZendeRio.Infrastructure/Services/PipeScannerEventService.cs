using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ZendeRio.Core.Enums;
using ZendeRio.Core.Interfaces;

namespace ZendeRio.Infrastructure.Services
{
    /// <summary>
    /// Cliente do serviço de scanner (ZendeRio.ScannerService): lê o pipe <c>ZendeRioScannerPipe</c>,
    /// uma linha por evento STI (o GUID do evento) ou <c>PING</c>, e dispara <see cref="ButtonPressed"/>.
    /// Se o serviço não estiver a correr ou a ligação cair, volta a ligar.
    /// </summary>
    public class PipeScannerEventService : IScannerEventService
    {
        private const string UiPipeName = "ZendeRioScannerPipe";
        private const string TriggerPipeName = "ZendeRioScannerTrigger";

        // Eventos STI/WIA padrão (wiadef.h) → botão pela função descrita no manual
        // (1 digitaliza e lê, 2 pausa, 3 grava, 4 importa, 5 imprime em Braille).
        // Os outros GUIDs do scanner ainda não são conhecidos: ficam Unknown (o GUID fica no registo).
        private static readonly Dictionary<string, ScannerButton> EventButtons = new(StringComparer.OrdinalIgnoreCase)
        {
            ["{A6C5A715-8C6E-11D2-977A-0000F87A926F}"] = ScannerButton.Button1_ScanAndRead, // WIA_EVENT_SCAN_IMAGE
            ["{9D095B89-37D6-4877-AFED-62A297DC6DBE}"] = ScannerButton.Button1_ScanAndRead, // WIA_EVENT_SCAN_OCR_IMAGE
            ["{FC4767C1-C8B3-48A2-9CFA-2E90CB3D3590}"] = ScannerButton.Button2_PausePlay,   // WIA_EVENT_SCAN_IMAGE2
            ["{154E27BE-B617-4653-ACC5-0FD7BD4C65CE}"] = ScannerButton.Button3_Save,        // WIA_EVENT_SCAN_IMAGE3
            ["{A65B704A-7F3C-4447-A75D-8A26DFCA1FDF}"] = ScannerButton.Button4_Print,       // WIA_EVENT_SCAN_IMAGE4
            ["{B441F425-8C6E-11D2-977A-0000F87A926F}"] = ScannerButton.Button5_Custom,      // WIA_EVENT_SCAN_PRINT_IMAGE → Braille
        };

        private readonly ILoggerService _logger;
        private CancellationTokenSource? _cts;

        public event EventHandler<ScannerButton>? ButtonPressed;

        public PipeScannerEventService(ILoggerService logger)
        {
            _logger = logger;
        }

        public void StartListening()
        {
            // O App chama duas vezes: só há uma escuta.
            if (_cts != null) return;
            _cts = new CancellationTokenSource();
            var token = _cts.Token;
            _ = Task.Run(() => ListenAsync(token));
        }

        public void StopListening()
        {
            _cts?.Cancel();
            _cts = null;
        }

        private async Task ListenAsync(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    using var pipe = new NamedPipeClientStream(".", UiPipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
                    await pipe.ConnectAsync(token);
                    _logger?.Log("[ScannerPipe] Ligado ao serviço de scanner.");

                    using var reader = new StreamReader(pipe, Encoding.UTF8);
                    string? line;
                    while ((line = await reader.ReadLineAsync(token)) != null)
                    {
                        line = line.Trim();
                        if (line.Length == 0 || line.Equals("PING", StringComparison.OrdinalIgnoreCase)) continue;

                        var button = EventButtons.GetValueOrDefault(line, ScannerButton.Unknown);
                        _logger?.Log($"[ScannerPipe] Evento {line} → {button}");
                        ButtonPressed?.Invoke(this, button);
                    }
                    _logger?.LogWarning("[ScannerPipe] O serviço fechou a ligação.");
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                catch (Exception ex)
                {
                    _logger?.LogWarning($"[ScannerPipe] Ligação falhou: {ex.Message}");
                }

                // Volta a ligar depois de uma pausa curta.
                try { await Task.Delay(2000, token); }
                catch (OperationCanceledException) { break; }
            }
        }

        public async Task RequestConfigFixAsync()
        {
            // O serviço (que corre como SYSTEM) reescreve os eventos do scanner e reinicia o stisvc.
            try
            {
                using var pipe = new NamedPipeClientStream(".", TriggerPipeName, PipeDirection.Out);
                await pipe.ConnectAsync(2000);
                var bytes = Encoding.UTF8.GetBytes("FORCE_CONFIG");
                await pipe.WriteAsync(bytes);
            }
            catch (Exception ex)
            {
                _logger?.LogWarning($"[ScannerPipe] Pedido FORCE_CONFIG falhou: {ex.Message}");
            }
        }
    }
}
