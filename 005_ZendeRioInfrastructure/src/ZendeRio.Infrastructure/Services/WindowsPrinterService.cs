/*
 * Provides three printing routes and the printer discovery they share. The WinUI route needs
 * RegisterForPrinting first, which binds a PrintManager and one PrintDocument to a window and a
 * hidden Canvas. PrintTextAsync then stores the text, title and a fresh TaskCompletionSource and
 * opens the system print dialog, and the PrintDocument event handlers lay the stored text out as
 * chained RichTextBlock pages on that canvas. The print task's Completed event settles the pending
 * task. Direct text and image printing run System.Drawing print jobs on the thread pool. Braille
 * output classifies printers from WMI port data and sends raw bytes either through the spooler or
 * as an HTTP multipart POST, falling back to a sibling printer with the same driver on another
 * transport.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Documents;
using Microsoft.UI.Xaml.Printing;
using Windows.Graphics.Printing;
using WinRT;
using System.Text;
using System.Net;
using System.IO;
using System.Linq;
using ZendeRio.Core.Interfaces;
using ZendeRio.Core.Models;
using PrintingDrawing = System.Drawing.Printing;
using System.Drawing;
using System.Management;

namespace ZendeRio.Infrastructure.Services
{
    /// <summary>
    /// One instance holds the registration for one window at a time, because a second
    /// RegisterForPrinting call is ignored until UnregisterForPrinting resets the flag.
    /// </summary>
    public class WindowsPrinterService : IPrinterService
    {
        private readonly ISettingsService _settingsService;
        private readonly ILoggerService _logger;
        private readonly IDispatcherService _dispatcherService;
        
        /// <summary>
        /// The same handle obtains the PrintManager and later opens the print dialog, so both refer
        /// to the window that was registered.
        /// </summary>
        private nint _hWnd;
        /// <summary>
        /// Page containers are added as children of this canvas because layout, and therefore
        /// overflow detection, only works for elements in the visual tree.
        /// </summary>
        private Canvas? _printCanvas; // Hidden canvas to host the RichTextBlock(s) during print layout
        private PrintManager? _printManager;
        private PrintDocument? _printDocument;
        /// <summary>
        /// Captured once at registration and handed to every print task in OnPrintTaskRequested, so
        /// every dialog session drives the same PrintDocument.
        /// </summary>
        private IPrintDocumentSource? _printDocumentSource;
        /// <summary>
        /// Guards against subscribing the PrintManager and PrintDocument handlers twice, which
        /// would build and add pages twice per event.
        /// </summary>
        private bool _isRegistered;
        
        /// <summary>
        /// Rebuilt on every Paginate, read 1-based by GetPreviewPage and in order by AddPages, so
        /// the preview and the printed output use the same element instances.
        /// </summary>
        private List<UIElement> _printPreviewPages = new();
        /// <summary>
        /// Written by PrintTextAsync and read later by Paginate on the UI thread, so the value in
        /// place when the dialog paginates is what gets laid out.
        /// </summary>
        private string _textToPrint = string.Empty;
        /// <summary>
        /// Read when the print task is created, which makes it the job name the print system shows.
        /// </summary>
        private string _documentTitle = "LeiaFácil";

        /// <summary>
        /// Replaced on each PrintTextAsync call. It is settled by the task's Completed handler or
        /// by a failure to show the dialog, and because only TrySet methods are used, the first
        /// outcome wins.
        /// </summary>
        private TaskCompletionSource<bool>? _printJobTcs;

        // Page geometry: 60px margin on all sides.
        private const double PageMarginPx = 60.0;
        /// <summary>
        /// Applies only to the WinUI route; the direct System.Drawing route uses its own 11-point
        /// font.
        /// </summary>
        private const double DefaultFontSize = 14.0;

        public WindowsPrinterService(ISettingsService settingsService, ILoggerService logger, IDispatcherService dispatcherService)
        {
            _settingsService = settingsService;
            _logger = logger;
            _dispatcherService = dispatcherService;
        }

        /// <summary>
        /// Requires a Canvas as the preview host and otherwise throws ArgumentException. While
        /// already registered, the call only logs and returns, even if it gets a different window
        /// or host.
        /// </summary>
        public void RegisterForPrinting(nint windowHandle, object printPreviewHost)
        {
            if (_isRegistered)
            {
                _logger.Log("[Printer] RegisterForPrinting ignorado — já registado.");
                return; // Evitar registos duplicados
            }

            if (printPreviewHost is not Canvas host)
            {
                throw new ArgumentException("printPreviewHost tem de ser um Microsoft.UI.Xaml.Controls.Canvas.", nameof(printPreviewHost));
            }

            _hWnd = windowHandle;
            _printCanvas = host;

            // After this subscription, PrintTaskRequested fires when the print dialog is opened
            // for this window handle, which is how PrintTextAsync reaches OnPrintTaskRequested.
            _printManager = PrintManagerInterop.GetForWindow(_hWnd);
            _printManager.PrintTaskRequested += OnPrintTaskRequested;

            // The three handlers below are called back by the print system: Paginate to lay out
            // pages, GetPreviewPage for each preview request, and AddPages when the job is
            // actually sent.
            _printDocument = new PrintDocument();
            _printDocumentSource = _printDocument.DocumentSource;
            _printDocument.Paginate    += OnPrintDocumentPaginate;
            _printDocument.GetPreviewPage += OnPrintDocumentGetPreviewPage;
            _printDocument.AddPages    += OnPrintDocumentAddPages;

            _isRegistered = true;
            _logger.Log("[Printer] Pipeline de impressão registado (PrintManager + PrintDocument).");
        }

        /// <summary>
        /// Does nothing when not registered. Unsubscription errors are logged only, and the finally
        /// block always resets every field, so registration can succeed again afterwards.
        /// </summary>
        public void UnregisterForPrinting()
        {
            if (!_isRegistered) return;

            try
            {
                if (_printDocument != null)
                {
                    _printDocument.Paginate    -= OnPrintDocumentPaginate;
                    _printDocument.GetPreviewPage -= OnPrintDocumentGetPreviewPage;
                    _printDocument.AddPages    -= OnPrintDocumentAddPages;
                }
                if (_printManager != null)
                {
                    _printManager.PrintTaskRequested -= OnPrintTaskRequested;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("[Printer] Erro durante UnregisterForPrinting.", ex);
            }
            finally
            {
                _printDocument = null;
                _printDocumentSource = null;
                _printManager = null;
                _printPreviewPages.Clear();
                // Removes every child of the host canvas, not only the page containers that
                // Paginate added.
                _printCanvas?.Children.Clear();
                _printCanvas = null;
                _isRegistered = false;
                _logger.Log("[Printer] Pipeline desregistado.");
            }
        }

        /// <summary>
        /// Returns a faulted task instead of throwing when the service is unregistered. The task
        /// returned otherwise yields true when the job is submitted and false when it is cancelled,
        /// and it faults when printing is unsupported, the dialog fails, or the job fails or is
        /// abandoned.
        /// </summary>
        public Task PrintTextAsync(string text, string documentName)
        {
            if (!_isRegistered)
            {
                _logger.LogError("[Printer] PrintTextAsync chamado antes de RegisterForPrinting.");
                return Task.FromException(new InvalidOperationException("O serviço de impressão não está registado. Chame RegisterForPrinting no Loaded da página."));
            }

            // Null text becomes an empty string, which paginates to a single blank page, and a
            // blank title falls back to the default name.
            _textToPrint = text ?? string.Empty;
            _documentTitle = string.IsNullOrWhiteSpace(documentName) ? "LeiaFácil" : documentName;
            // RunContinuationsAsynchronously keeps callers' continuations from running inline
            // inside the print task's Completed handler or the dispatcher callback.
            _printJobTcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

            _logger.Log($"[Printer] PrintTextAsync iniciado: '{_documentTitle}' ({_textToPrint.Length} chars).");

            // Must start the print UI session on the UI thread because PrintManagerInterop.ShowPrintUIForWindowAsync takes our window handle.
            _dispatcherService.RunOnUIThread(async () =>
            {
                // The support check runs before the dialog is opened, so unsupported devices fault
                // the task with NotSupportedException rather than a platform error.
                if (!PrintManager.IsSupported())
                {
                    _logger.LogError("[Printer] Impressão não suportada neste dispositivo.");
                    _printJobTcs?.TrySetException(new NotSupportedException("Impressão não suportada neste dispositivo."));
                    return;
                }

                try
                {
                    // Awaiting here only covers showing the dialog; whether the job was printed or
                    // cancelled arrives later through the print task's Completed event.
                    await PrintManagerInterop.ShowPrintUIForWindowAsync(_hWnd);
                    // A conclusão da PrintTask trata do TCS.
                }
                catch (Exception ex)
                {
                    _logger.LogError("[Printer] Falha ao mostrar UI de impressão.", ex);
                    _printJobTcs?.TrySetException(ex);
                }
            });

            // Returned without waiting for the dispatched work, so the caller awaits the whole
            // dialog and print session through this task.
            return _printJobTcs.Task;
        }

        /// <summary>
        /// Raised by the PrintManager once the dialog opens. It creates a print task named after
        /// the current title and wires the task's completion to the pending TaskCompletionSource.
        /// </summary>
        private void OnPrintTaskRequested(PrintManager sender, PrintTaskRequestedEventArgs args)
        {
            // Tie this print task to our PrintDocument source. UWP will then fire Paginate, GetPreviewPage and AddPages as needed.
            var task = args.Request.CreatePrintTask(_documentTitle, sourceArgs =>
            {
                // The null-forgiving operator relies on registration having set the source before
                // any dialog can be requested for this window.
                sourceArgs.SetSource(_printDocumentSource!);
            });

            task.Completed += (s, e) =>
            {
                _logger.Log($"[Printer] PrintTask concluída: {e.Completion}");
                // Submitted maps to true and Canceled to false. Failed and Abandoned fault the
                // task, and completion values not listed here leave it as it is.
                switch (e.Completion)
                {
                    case PrintTaskCompletion.Submitted:
                        _printJobTcs?.TrySetResult(true);
                        break;
                    case PrintTaskCompletion.Canceled:
                        _printJobTcs?.TrySetResult(false);
                        break;
                    case PrintTaskCompletion.Failed:
                    case PrintTaskCompletion.Abandoned:
                        _printJobTcs?.TrySetException(new Exception($"Impressão falhou: {e.Completion}"));
                        break;
                }
            };
        }

        /// <summary>
        /// Discards previous pages and canvas children and rebuilds the whole layout, because the
        /// print system can paginate again, for example when options change. Does nothing if the
        /// service was unregistered meanwhile.
        /// </summary>
        private void OnPrintDocumentPaginate(object sender, PaginateEventArgs e)
        {
            if (_printCanvas == null || _printDocument == null) return;

            _printPreviewPages.Clear();
            _printCanvas.Children.Clear();

            // Dimensões da página
            var printPageDescription = e.PrintTaskOptions.GetPageDescription(0);
            // Only the first page description is read, so every page gets the same size.
            var pageWidth = (double)printPageDescription.PageSize.Width;
            var pageHeight = (double)printPageDescription.PageSize.Height;

            // The content area is the page minus 60 px on each side, clamped to at least 50.
            // Example: an 816x1056 page gives 696x936, while a 150-wide page would give 30 and is
            // clamped to 50.
            var contentWidth  = Math.Max(50, pageWidth  - (PageMarginPx * 2));
            var contentHeight = Math.Max(50, pageHeight - (PageMarginPx * 2));

            _logger.Log($"[Printer] Paginate: página {pageWidth}x{pageHeight}, conteúdo {contentWidth}x{contentHeight}");

            // First page
            var page1Container = CreatePageContainer(pageWidth, pageHeight);
            // The Width and MaxHeight values bound the first page's text. Whatever does not fit
            // becomes overflow content that the following pages pick up.
            var rtb = new RichTextBlock
            {
                FontSize = DefaultFontSize,
                TextWrapping = TextWrapping.Wrap,
                Width = contentWidth,
                MaxHeight = contentHeight,
            };
            var paragraph = new Paragraph();
            paragraph.Inlines.Add(new Run { Text = _textToPrint });
            rtb.Blocks.Add(paragraph);

            // Children[0] is the inner Canvas that CreatePageContainer always adds as the grid's
            // only child.
            var canvas1 = (Canvas)page1Container.Children[0];
            Canvas.SetLeft(rtb, PageMarginPx);
            Canvas.SetTop(rtb, PageMarginPx);
            canvas1.Children.Add(rtb);

            // The page must be in the visual tree and measured before HasOverflowContent is read
            // below; otherwise the overflow state would not reflect this layout.
            AddToVisualTreeAndMeasure(page1Container, pageWidth, pageHeight);
            _printPreviewPages.Add(page1Container);

            // Subsequent overflow pages
            RichTextBlockOverflow lastOverflow = null!;
            if (rtb.HasOverflowContent)
            {
                lastOverflow = CreateOverflowPage(rtb, pageWidth, pageHeight, contentWidth, contentHeight);
            }

            // Each new overflow block becomes the link for the next page until one block holds the
            // rest of the text. Example: text needing three pages yields the RichTextBlock plus
            // two overflow blocks, so three pages.
            while (lastOverflow != null && lastOverflow.HasOverflowContent)
            {
                lastOverflow = CreateOverflowPage(lastOverflow, pageWidth, pageHeight, contentWidth, contentHeight);
            }

            _logger.Log($"[Printer] Paginate gerou {_printPreviewPages.Count} página(s).");
            // Final tells the preview the exact page count instead of an estimate.
            _printDocument.SetPreviewPageCount(_printPreviewPages.Count, PreviewPageCountType.Final);
        }

        /// <summary>
        /// Links the new block from previousLink, which must be a RichTextBlock or
        /// RichTextBlockOverflow; any other type leaves the new block unlinked. The page is added
        /// to the tree and measured before returning so the caller can read its HasOverflowContent.
        /// </summary>
        private RichTextBlockOverflow CreateOverflowPage(DependencyObject previousLink, double pageWidth, double pageHeight, double contentWidth, double contentHeight)
        {
            var pageContainer = CreatePageContainer(pageWidth, pageHeight);
            var overflow = new RichTextBlockOverflow
            {
                Width = contentWidth,
                MaxHeight = contentHeight
            };
            
            // Link the previous text reader to this overflow block
            if (previousLink is RichTextBlock rtb)
            {
                // Setting OverflowContentTarget makes the text that did not fit in the previous
                // block continue in this one.
                rtb.OverflowContentTarget = overflow;
            }
            else if (previousLink is RichTextBlockOverflow rtbO)
            {
                rtbO.OverflowContentTarget = overflow;
            }

            var canvas = (Canvas)pageContainer.Children[0];
            Canvas.SetLeft(overflow, PageMarginPx);
            Canvas.SetTop(overflow, PageMarginPx);
            canvas.Children.Add(overflow);

            // Measuring here fills this block with its share of text, so the caller's
            // HasOverflowContent check decides correctly whether another page is needed.
            AddToVisualTreeAndMeasure(pageContainer, pageWidth, pageHeight);
            _printPreviewPages.Add(pageContainer);

            return overflow;
        }

        /// <summary>
        /// Cria o contentor visual da página (Grid com fundo branco + Canvas para os conteúdos).
        /// A página tem de existir numa árvore visual antes de ser passada ao PrintDocument.
        /// </summary>
        private static Grid CreatePageContainer(double pageWidth, double pageHeight)
        {
            // The white brush gives each page an opaque background instead of a transparent one.
            var grid = new Grid
            {
                Width = pageWidth,
                Height = pageHeight,
                Background = new Microsoft.UI.Xaml.Media.SolidColorBrush(Microsoft.UI.Colors.White)
            };
            var canvas = new Canvas
            {
                Width = pageWidth,
                Height = pageHeight
            };
            // Callers cast Children[0] to Canvas, so the canvas must remain the first child.
            grid.Children.Add(canvas);
            return grid;
        }

        /// <summary>
        /// Adiciona a página à árvore do canvas escondido e força Measure/Layout.
        /// Necessário para o overflow de texto (HasOverflowContent) ter resultados corretos.
        /// </summary>
        private void AddToVisualTreeAndMeasure(UIElement page, double w, double h)
        {
            // The null-forgiving operator relies on Paginate having checked _printCanvas before
            // any page is built.
            _printCanvas!.Children.Add(page);
            // Measure uses the full page size, and UpdateLayout then forces a synchronous layout
            // pass so overflow results are current when this returns.
            page.Measure(new Windows.Foundation.Size(w, h));
            (page as FrameworkElement)?.UpdateLayout();
        }

        /// <summary>
        /// Page numbers are 1-based, so page n maps to index n-1; requests outside 1..Count are
        /// ignored.
        /// </summary>
        private void OnPrintDocumentGetPreviewPage(object sender, GetPreviewPageEventArgs e)
        {
            if (_printDocument == null) return;
            if (e.PageNumber >= 1 && e.PageNumber <= _printPreviewPages.Count)
            {
                var page = _printPreviewPages[e.PageNumber - 1];
                _printDocument.SetPreviewPage(e.PageNumber, page);
            }
        }

        /// <summary>
        /// Hands every page built by the last Paginate to the job in order, then AddPagesComplete
        /// tells the print system that no more pages follow.
        /// </summary>
        private void OnPrintDocumentAddPages(object sender, AddPagesEventArgs e)
        {
            if (_printDocument == null) return;
            foreach (var page in _printPreviewPages)
            {
                _printDocument.AddPage(page);
            }
            _printDocument.AddPagesComplete();
        }

        /// <summary>
        /// Lists printers through WinRT device enumeration with a fixed interface-class filter.
        /// When that finds nothing, it uses the System.Drawing installed-printer list instead.
        /// Names are de-duplicated and sorted, and any exception yields an empty list.
        /// </summary>
        public async Task<IEnumerable<string>> GetInstalledPrintersAsync()
        {
            try
            {
                _logger.Log("[Printer] A obter lista de impressoras filtrada (Index Braille)...");

                // 1. Filtro WinRT OFICIAL
                string systemPrintersFilter = "System.Devices.InterfaceClassGuid:=\"{0ecef634-6ef0-472a-8085-5ad023ecbccd}\"";
                // Usar FindAllAsync (mais robusto para enumeradores de sistema como Print Queues)
                var devices = await Windows.Devices.Enumeration.DeviceInformation.FindAllAsync(
                    systemPrintersFilter,
                    null,
                    Windows.Devices.Enumeration.DeviceInformationKind.DeviceInterface);

                var printerNames = new List<string>();
                if (devices.Count > 0)
                {
                   printerNames = devices.Select(d => d.Name).ToList();
                }
                else
                {
                    // Fallback
                     foreach (string printer in System.Drawing.Printing.PrinterSettings.InstalledPrinters)
                    {
                        printerNames.Add(printer);
                    }
                }
                
                // Distinct uses the default string comparer, so names differing only in case are
                // both kept.
                var results = printerNames.Distinct().OrderBy(n => n).ToList();

                _logger.Log($"[Printer] Encontradas {results.Count} impressoras no sistema.");
                return results;
            }
            catch (Exception ex)
            {
                _logger.LogError("[Printer] Erro ao listar impressoras.", ex);
                return new List<string>();
            }
        }

        /// <summary>
        /// An unknown printer is offline. USB, LPT and COM ports rely on the WMI offline flags, and
        /// any other transport goes through address resolution and a TCP probe. Every exception is
        /// logged and reported as offline.
        /// </summary>
        public async Task<bool> IsPrinterOnlineAsync(string printerName)
        {
            try
            {
                var info = await DescribePrinterAsync(printerName);
                if (info == null)
                {
                    return false;
                }

                if (info.Transport == BraillePrinterTransport.Usb)
                {
                    // Para impressoras locais, usamos o estado offline obtido via WMI
                    return !info.IsOffline;
                }

                // Para impressoras de rede, resolvemos o IP do endereço da porta detetada
                var ipAddress = ResolveHostAddressFromPortName(info.PortName);
                // When the port name yields no address, which is how Unknown transport was
                // classified in the first place, the printer counts as offline without any network
                // probe.
                if (string.IsNullOrEmpty(ipAddress))
                {
                    return false; // Não foi possível resolver o IP da porta de rede
                }

                return await IsHostReachableAsync(ipAddress, printerName);
            }
            catch (Exception ex)
            {
                _logger.LogWarning($"[Printer Check] Falha ao verificar '{printerName}' (considerada offline): {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Races the connect against a 2-second delay. If the connect finishes first, WhenAny does
        /// not rethrow its exception, so a refused connection shows up as Connected being false. On
        /// timeout, disposing the client ends the pending attempt.
        /// </summary>
        private async Task<bool> IsHostReachableAsync(string ip, string printerName)
        {
            _logger.Log($"[Printer Check] A testar ligação TCP para {ip}:80...");
            using var client = new System.Net.Sockets.TcpClient();
            var connectTask = client.ConnectAsync(ip, 80);
            if (await Task.WhenAny(connectTask, Task.Delay(2000)) == connectTask)
            {
                return client.Connected;
            }
            else
            {
                _logger.LogWarning($"[Printer Check] Timeout (2s) a ligar a {printerName} — considerada offline.");
                return false;
            }
        }

        /// <summary>
        /// A blank printer name faults the task immediately. Otherwise the job runs on the thread
        /// pool and the task completes with true after Print returns, unless a page error has
        /// already faulted it, in which case the later TrySetResult has no effect.
        /// </summary>
        public Task PrintTextToPrinterAsync(string printerName, string text, string documentName)
        {
            if (string.IsNullOrWhiteSpace(printerName))
            {
                return Task.FromException(new ArgumentException("printerName não pode ser vazio.", nameof(printerName)));
            }

            text ??= string.Empty;

            var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

            // PrintPage dispara sincronamente em System.Drawing.Printing.PrintDocument.Print(); trabalhar no thread pool geral.
            _ = Task.Run(() =>
            {
                try
                {
                    _logger.Log($"[Printer Direct] Iniciando '{documentName}' em '{printerName}' ({text.Length} chars).");

                    using var doc = new PrintingDrawing.PrintDocument();
                    doc.PrinterSettings.PrinterName = printerName;
                    doc.DocumentName = string.IsNullOrWhiteSpace(documentName) ? "LeiaFácil" : documentName;

                    // IsValid reflects whether the name set above matches an installed printer, so
                    // an unknown name faults here before any page is drawn.
                    if (!doc.PrinterSettings.IsValid)
                    {
                        _logger.LogError($"[Printer Direct] PrinterSettings inválidas para '{printerName}'.");
                        tcs.TrySetException(new InvalidOperationException($"Impressora '{printerName}' não está válida ou disponível."));
                        return;
                    }
 
                    // Shared by every PrintPage call, so each page continues from the offset where
                    // the previous page stopped.
                    var state = new PrintTextState { Text = text, Offset = 0 };
 
                    doc.PrintPage += (s, e) =>
                    {
                        try
                        {
                            var bounds = e.MarginBounds;
                            using var font = new System.Drawing.Font("Arial", 11);
                            using var brush = new System.Drawing.SolidBrush(System.Drawing.Color.Black);
 
                            // LineLimit makes MeasureString count only whole lines that fit, so a
                            // partly visible last line is left for the next page instead of being
                            // cut off.
                            var format = new System.Drawing.StringFormat(System.Drawing.StringFormatFlags.LineLimit);
                            // charsFitted is the number of characters from the current offset that
                            // fit in the margin bounds with this font and format.
                            e.Graphics.MeasureString(state.Text.Substring(state.Offset), font, bounds.Size, format, out int charsFitted, out _);
                            if (charsFitted > 0)
                            {
                                var current = state.Text.Substring(state.Offset, charsFitted);
                                e.Graphics.DrawString(current, font, brush, bounds, format);
                                state.Offset += charsFitted;
                            }
 
                            // Stops when all text has been used or when nothing fit, which
                            // prevents endless blank pages if the bounds cannot hold one line.
                            // Example: 5000 chars at 2200 per page gives offsets 2200, 4400 and
                            // 5000, so three pages. Empty text prints one blank page.
                            e.HasMorePages = state.Offset < state.Text.Length && charsFitted > 0;
                        }
                        catch (Exception exPage)
                        {
                            _logger.LogError("[Printer Direct] Erro em PrintPage.", exPage);
                            e.HasMorePages = false;
                            // Faulting here wins over the TrySetResult that runs after Print
                            // returns.
                            tcs.TrySetException(exPage);
                        }
                    };

                    doc.Print();

                    _logger.Log($"[Printer Direct] Concluído '{documentName}'.");
                    tcs.TrySetResult(true);
                }
                catch (Exception ex)
                {
                    _logger.LogError("[Printer Direct] Falha geral.", ex);
                    tcs.TrySetException(ex);
                }
            });

            return tcs.Task;
        }

        /// <summary>
        /// Paths that are empty or do not point to an existing file are dropped silently, in their
        /// original order. If none remain, the task faults before any thread-pool work starts.
        /// </summary>
        public Task PrintImagesToPrinterAsync(string printerName, IReadOnlyList<string> imagePaths, string documentName)
        {
            if (string.IsNullOrWhiteSpace(printerName))
            {
                return Task.FromException(new ArgumentException("printerName não pode ser vazio.", nameof(printerName)));
            }

            var paths = (imagePaths ?? new List<string>()).Where(p => !string.IsNullOrEmpty(p) && File.Exists(p)).ToList();
            if (paths.Count == 0)
            {
                return Task.FromException(new ArgumentException("Sem imagens válidas para imprimir.", nameof(imagePaths)));
            }

            var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

            _ = Task.Run(() =>
            {
                // Declared outside the try so the finally block disposes whatever images loaded,
                // even if a later file fails to load.
                var loaded = new List<System.Drawing.Image>();
                try
                {
                    _logger.Log($"[Printer Image] Iniciando '{documentName}' em '{printerName}' ({paths.Count} imagem/ns).");

                    foreach (var p in paths)
                    {
                        // All images load before printing, so one unreadable file fails the whole
                        // job before any page is sent.
                        loaded.Add(System.Drawing.Image.FromFile(p));
                    }

                    using var doc = new PrintingDrawing.PrintDocument();
                    doc.PrinterSettings.PrinterName = printerName;
                    doc.DocumentName = string.IsNullOrWhiteSpace(documentName) ? "LeiaFácil" : documentName;

                    if (!doc.PrinterSettings.IsValid)
                    {
                        _logger.LogError($"[Printer Image] PrinterSettings inválidas para '{printerName}'.");
                        tcs.TrySetException(new InvalidOperationException($"Impressora '{printerName}' não está válida ou disponível."));
                        return;
                    }

                    // Captured by the handler and advanced once per page, which puts exactly one
                    // image on each page in list order.
                    var index = 0;
                    doc.PrintPage += (s, e) =>
                    {
                        try
                        {
                            var img = loaded[index];
                            var bounds = e.MarginBounds;

                            // Ajustar a imagem à área imprimível preservando o ratio (sem deformar):
                            var scale = Math.Min((double)bounds.Width / img.Width, (double)bounds.Height / img.Height);
                            scale = Math.Min(scale, 1.0); // não aumentar; só reduzir se for maior que a página.

                            var drawWidth = (int)Math.Round(img.Width * scale);
                            var drawHeight = (int)Math.Round(img.Height * scale);

                            // Centrar na margem
                            var drawX = bounds.Left + (bounds.Width - drawWidth) / 2;
                            var drawY = bounds.Top + (bounds.Height - drawHeight) / 2;

                            e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                            e.Graphics.DrawImage(img, new System.Drawing.Rectangle(drawX, drawY, drawWidth, drawHeight));

                            index++;
                            // The job ends after the last loaded image.
                            e.HasMorePages = index < loaded.Count;
                        }
                        catch (Exception exPage)
                        {
                            _logger.LogError("[Printer Image] Erro em PrintPage.", exPage);
                            e.HasMorePages = false;
                            tcs.TrySetException(exPage);
                        }
                    };

                    doc.Print();

                    _logger.Log($"[Printer Image] Concluído '{documentName}'.");
                    tcs.TrySetResult(true);
                }
                catch (Exception ex)
                {
                    _logger.LogError("[Printer Image] Falha geral.", ex);
                    tcs.TrySetException(ex);
                }
                finally
                {
                    // Runs after Print returns or fails, so images stay open for the whole job and
                    // are released even on errors.
                    foreach (var img in loaded) img.Dispose();
                }
            });

            return tcs.Task;
        }

        /// <summary>
        /// State used while printing text on <see cref="System.Drawing.Printing.PrintDocument"/>:
        /// keeps the source text and the read offset between pages.
        /// </summary>
        private sealed class PrintTextState
        {
            public string Text { get; set; } = string.Empty;
            public int Offset { get; set; }
        }

        // ==================== MÉTODOS PARA IMPRESSÃO BRAILLE ====================

        public async Task<IReadOnlyList<BraillePrinterInfo>> GetBraillePrintersAsync()
        {
            // Keeps printers whose driver name or printer name contains one of two fixed
            // substrings, ignoring case. They are ordered USB-class first, then network, then
            // unknown, online before offline, and then by name. PrintRawTextAsync tries fallback
            // printers in this order.
            var printers = (await QueryPrintersAsync())
                .Where(p => p.DriverName.Contains("Index", StringComparison.OrdinalIgnoreCase) || p.Name.Contains("Everest", StringComparison.OrdinalIgnoreCase))
                .OrderBy(p => p.Transport == BraillePrinterTransport.Usb ? 0 : p.Transport == BraillePrinterTransport.Network ? 1 : 2)
                .ThenBy(p => p.IsOffline ? 1 : 0)
                .ThenBy(p => p.Name)
                .ToList();

            _logger.Log("[Printer] Impressoras Braille: " + string.Join(" | ", printers.Select(p => $"{p.Name} [{p.Transport}/{p.PortName}{(p.IsOffline ? " offline" : "")}]")));
            return printers;
        }

        /// <summary>
        /// Throws when the printer is not known to Windows, otherwise tries the requested printer
        /// first. On failure it tries sibling printers in GetBraillePrintersAsync order, and if
        /// every attempt fails it throws with the primary's failure code. The last result argument
        /// is false for the primary and true for a sibling.
        /// </summary>
        public async Task<BraillePrintResult> PrintRawTextAsync(string printerName, string content)
        {
            _logger.Log($"[Printer] Iniciando processo para: {printerName}");

            var primary = await DescribePrinterAsync(printerName);
            if (primary == null)
            {
                _logger.LogError($"[Printer] Impressora '{printerName}' não existe no Windows. Abortando impressão braille.");
                throw new Exception("PRINTER_NOT_FOUND");
            }

            var primaryFailure = await TrySendAsync(primary, content);
            if (primaryFailure == null)
            {
                return new BraillePrintResult(printerName, primary.Name, primary.Transport, false);
            }

            // Fallback automático para a mesma impressora noutra via (p.ex. o mesmo modelo ligado tanto por USB
            // como por rede). Nunca troca para uma impressora de modelo diferente.
            var siblings = (await GetBraillePrintersAsync())
                .Where(p => !string.Equals(p.Name, primary.Name, StringComparison.OrdinalIgnoreCase)
                            && string.Equals(p.DriverName, primary.DriverName, StringComparison.OrdinalIgnoreCase)
                            && p.Transport != BraillePrinterTransport.Unknown
                            && p.Transport != primary.Transport
                            && !p.IsOffline)
                .ToList();

            foreach (var alternative in siblings)
            {
                _logger.LogWarning($"[Printer] '{primary.Name}' falhou ({primaryFailure}). A tentar '{alternative.Name}' via {alternative.Transport}...");
                var failure = await TrySendAsync(alternative, content);
                if (failure == null)
                {
                    return new BraillePrintResult(printerName, alternative.Name, alternative.Transport, true);
                }
                _logger.LogWarning($"[Printer] Fallback '{alternative.Name}' também falhou ({failure}).");
            }

            throw new Exception(primaryFailure);
        }

        /// <summary>
        /// Returns null on success or a short failure code otherwise. Network printers are
        /// resolved, probed on port 80 and sent to over HTTP. USB-class and Unknown printers go
        /// through the spooler after a check of the Windows offline flag.
        /// </summary>
        private async Task<string?> TrySendAsync(BraillePrinterInfo printer, string content)
        {
            if (printer.Transport == BraillePrinterTransport.Network)
            {
                var ipAddress = ResolveHostAddressFromPortName(printer.PortName);
                if (string.IsNullOrEmpty(ipAddress))
                {
                    _logger.LogError($"[Printer] IP não encontrado para '{printer.Name}' (porta {printer.PortName}).");
                    return "IP_NOT_FOUND";
                }

                _logger.Log($"[Printer] IP Resolvido: {ipAddress}. Verificando estado...");
                if (!await IsHostReachableAsync(ipAddress, printer.Name))
                {
                    _logger.LogError($"[Printer] Impressora '{printer.Name}' ({ipAddress}) offline.");
                    return "PRINTER_OFFLINE";
                }

                _logger.Log("[Printer] Impressora Online. Enviando via HTTP...");
                return await PrintViaHttpAsync(ipAddress, content) ? null : "HTTP_FAILED";
            }

            if (printer.IsOffline)
            {
                _logger.LogError($"[Printer] Impressora '{printer.Name}' ({printer.PortName}) marcada offline pelo Windows.");
                return "PRINTER_OFFLINE";
            }

            return await PrintViaSpoolerAsync(printer.Name, content) ? null : "SPOOL_FAILED";
        }

        /// <summary>
        /// Envia o conteúdo como dados RAW pelo spooler do Windows (USB, COM, LPT ou portas TCP/IP mapeadas).
        /// Sem GDI/diálogo e sem UTF-16.
        /// </summary>
        private async Task<bool> PrintViaSpoolerAsync(string printerName, string text)
        {
            // CRLF no fim, como em qualquer .txt para impressoras de texto puro
            var textToPrint = text.EndsWith("\n") ? text : text + "\r\n";

            // UTF-8 sem BOM.
            var bytes = new UTF8Encoding(false).GetBytes(textToPrint);

            // The text gets CRLF appended only when it does not already end with a newline, so
            // "ABC" becomes "ABC\r\n" while "ABC\n" is sent unchanged. UTF-8 without a BOM keeps
            // marker bytes from reaching the printer ahead of the text.
            _logger.Log($"[Printer RAW] A enviar {bytes.Length} bytes para '{printerName}' via spooler (RAW)...");

            try
            {
                // The blocking spooler submission runs on the thread pool. Any exception it throws
                // becomes false, which TrySendAsync reports as a spool failure.
                var jobId = await Task.Run(() => RawPrinterSpooler.Send(printerName, "ZendeRio Braille", bytes));
                _logger.Log($"[Printer RAW] Trabalho submetido (job {jobId}).");
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError("[Printer RAW] Falha: " + ex.Message, ex);
                return false;
            }
        }

        /// <summary>
        /// POSTs the text unchanged as a single-part multipart form to a fixed path on the
        /// printer's port 80, with a 15-second timeout. Success status codes give true, and other
        /// statuses, timeouts and other exceptions give false.
        /// </summary>
        private async Task<bool> PrintViaHttpAsync(string ip, string text)
        {
            _logger.Log($"[Printer HTTP] A preparar envio para {ip}...");
            try
            {
                using var client = new System.Net.Http.HttpClient();
                client.Timeout = TimeSpan.FromSeconds(15);

                var url = $"http://{ip}/cgi-bin/print/idb";

                // O texto é enviado sem alterações.
                var content = text;
                
                // Construção manual do corpo multipart
                var boundary = "---boundary" + DateTimeOffset.Now.ToUnixTimeMilliseconds().ToString();
                var newLine = "\r\n"; // Formulário HTTP standard é CRLF

                var sb = new System.Text.StringBuilder();
                // The body is an opening delimiter, the part headers, a blank line, the content
                // and a closing delimiter ending in two dashes. Under multipart rules the CRLF
                // before a delimiter belongs to the delimiter, so the receiver gets the content
                // without it.
                sb.Append("--").Append(boundary).Append(newLine);
                sb.Append("Content-Disposition: form-data; name=\"file0\"; filename=\"txt_impressora.txt\"").Append(newLine);
                sb.Append("Content-Type: text/plain").Append(newLine);
                sb.Append(newLine);
                sb.Append(content).Append(newLine); // Conteúdo original
                sb.Append("--").Append(boundary).Append("--").Append(newLine);

                // The whole body, content included, is encoded as UTF-8.
                var bodyBytes = System.Text.Encoding.UTF8.GetBytes(sb.ToString());
                var byteContent = new System.Net.Http.ByteArrayContent(bodyBytes);
                // The header must carry the same boundary string as the body, or the receiver
                // cannot split the part out.
                byteContent.Headers.Remove("Content-Type");
                byteContent.Headers.TryAddWithoutValidation("Content-Type", $"multipart/form-data; boundary={boundary}");

                _logger.Log($"[Printer HTTP] A enviar POST ({bodyBytes.Length} bytes)...");
                
                var response = await client.PostAsync(url, byteContent);

                _logger.Log($"[Printer HTTP] Resposta: {response.StatusCode}");
                return response.IsSuccessStatusCode;
            }
            catch (Exception ex)
            {
                _logger.LogError("[Printer HTTP] Falha: " + ex.Message, ex);
                return false;
            }
        }

        // ==================== DETEÇÃO DE IP/REDE ====================

        private async Task<BraillePrinterInfo?> DescribePrinterAsync(string printerName)
        {
            // Queries Win32_Printer by exact name and takes the first match. A missing printer or
            // a WMI error, which QueryPrintersAsync turns into an empty list, both give null.
            var info = (await QueryPrintersAsync(printerName)).FirstOrDefault();
            if (info == null)
            {
                _logger.Log($"[Printer Discovery] '{printerName}' não encontrada em Win32_Printer.");
                return null;
            }

            _logger.Log($"[Printer Discovery] {info.Name}: porta={info.PortName}, driver={info.DriverName}, transporte={info.Transport}, offline={info.IsOffline}");
            return info;
        }

        /// <summary>
        /// Lista as impressoras via Win32_Printer,
        /// enriquecendo cada uma com o transporte deduzido da porta.
        /// </summary>
        private Task<List<BraillePrinterInfo>> QueryPrintersAsync(string? printerName = null)
        {
            // Runs the WMI query on the thread pool. A null name lists all printers. Errors are
            // logged and the printers collected so far are returned, possibly none.
            return Task.Run(() =>
            {
                var results = new List<BraillePrinterInfo>();
                try
                {
                    // Backslashes and single quotes are escaped for the WQL string literal; for
                    // example a name Bob's becomes 'Bob\'s'.
                    var filter = printerName == null ? string.Empty : $" WHERE Name = '{printerName.Replace("\\", "\\\\").Replace("'", "\\'")}'";
                    using (var searcher = new ManagementObjectSearcher("SELECT Name, PortName, DriverName, WorkOffline, PrinterStatus, PrinterState FROM Win32_Printer" + filter))
                    {
                        foreach (ManagementObject obj in searcher.Get())
                        {
                            var name = obj["Name"]?.ToString() ?? string.Empty;
                            var portName = obj["PortName"]?.ToString() ?? string.Empty;
                            var driverName = obj["DriverName"]?.ToString() ?? string.Empty;
                            // Only a boolean true counts; a missing or non-boolean value is
                            // treated as online.
                            var workOffline = obj["WorkOffline"] is bool b && b;

                            // A missing value becomes 0, which matches neither the offline status
                            // code nor any state bit below.
                            var printerStatus = Convert.ToUInt32(obj["PrinterStatus"] ?? 0u);
                            var printerState = Convert.ToUInt32(obj["PrinterState"] ?? 0u);
                            // Printers pending deletion are skipped, so they are never listed,
                            // described or chosen as fallbacks.
                            if ((printerState & 0x00000004) != 0) continue; // PRINTER_STATE_PENDING_DELETION

                            // Win32_PrinterStatus: 7 = offline. PrinterState bit 0x80 = PRINTER_STATE_OFFLINE.
                            var isOffline = workOffline || printerStatus == 7 || (printerState & 0x00000080) != 0;
                            // The transport comes from the port name, and for ports without a
                            // recognised prefix that can mean a further WMI query per printer.
                            results.Add(new BraillePrinterInfo(name, portName, driverName, ClassifyPort(portName), isOffline));
                        }
                    }
                }
                catch (Exception ex) { _logger.Log("[Printer Discovery] Erro WMI Win32_Printer: " + ex.Message); }

                return results;
            });
        }

        /// <summary>
        /// A blank port gives Unknown. USB, LPT and COM prefixes all give the Usb value. Any other
        /// port is Network when an address can be resolved and Unknown otherwise, so a port such as
        /// FILE: with no TCP/IP port entry ends up Unknown.
        /// </summary>
        private BraillePrinterTransport ClassifyPort(string portName)
        {
            if (string.IsNullOrWhiteSpace(portName)) return BraillePrinterTransport.Unknown;
            if (portName.StartsWith("USB", StringComparison.OrdinalIgnoreCase)
                || portName.StartsWith("LPT", StringComparison.OrdinalIgnoreCase)
                || portName.StartsWith("COM", StringComparison.OrdinalIgnoreCase))
            {
                return BraillePrinterTransport.Usb;
            }

            // Porta TCP/IP standard (IP_x.x.x.x) ou Printer Port WSD (http://IP:5357/...) — ambas via rede.
            return ResolveHostAddressFromPortName(portName) != null ? BraillePrinterTransport.Network : BraillePrinterTransport.Unknown;
        }

        /// <summary>
        /// Resolve o endereço de rede de uma porta: endereço direto (IP ou http://IP:porta/...), HostAddress da Win32_TCPIPPrinterPort,
        /// ou convenção IP_x.x.x.x / x.x.x.x_porta.
        /// </summary>
        private string? ResolveHostAddressFromPortName(string portName)
        {
            // Tries in order a literal IP address, the host of an http or https URI, the
            // HostAddress of a matching TCP/IP printer port in WMI, and then the two naming
            // conventions below.
            try
            {
                if (IPAddress.TryParse(portName, out _)) return portName;

                if (portName.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || portName.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
                {
                    // Uri.Host drops the scheme, port and path, leaving only the host name or
                    // address.
                    return new Uri(portName).Host;
                }

                // 1. Tentar via WMI
                using (var searcher = new ManagementObjectSearcher($"SELECT HostAddress FROM Win32_TCPIPPrinterPort WHERE Name = '{portName.Replace("\\", "\\\\").Replace("'", "\\'")}'"))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        var host = obj["HostAddress"]?.ToString();
                        if (!string.IsNullOrEmpty(host))
                        {
                            // Scheme prefixes are removed wherever they appear and trailing
                            // slashes are trimmed; any path after the host is kept.
                            host = host.Replace("http://", "", StringComparison.OrdinalIgnoreCase)
                                       .Replace("https://", "", StringComparison.OrdinalIgnoreCase)
                                       .TrimEnd('/');
                            _logger.Log($"[Printer Discovery] Sucesso: {portName} -> {host}");
                            return host;
                        }
                    }

                    // 2. Fallback para Convenção "IP_"
                    if (portName.StartsWith("IP_", StringComparison.OrdinalIgnoreCase))
                    {
                        // The text after the IP_ prefix is returned as it is, without being parsed
                        // as an address.
                        return portName.Substring(3);
                    }

                    // 3. Fallback para Convenção "x.x.x.x_porta"
                    var lastUnderscore = portName.IndexOf('_');
                    if (lastUnderscore > 0)
                    {
                        var possibleIp = portName.Substring(0, lastUnderscore);
                        if (IPAddress.TryParse(possibleIp, out _))
                        {
                            return possibleIp;
                        }
                    }
                }
            }
            catch(Exception ex) 
            { 
                _logger.Log("[Printer Discovery] Erro ao resolver HostAddress: " + ex.Message);
            }
            // Reached when no rule matched or a lookup threw, which callers treat as an
            // unresolvable address.
            return null;
        }
    }
}
