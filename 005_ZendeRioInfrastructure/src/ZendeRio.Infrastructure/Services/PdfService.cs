/*
 * Reads PDFs through the Windows PDF API and writes new PDFs with PDFsharp. Page counting and page
 * rendering load the source file each time they are called. The three generating methods (plain
 * text, searchable scan, images only) first pass the licence check, then build a `PdfDocument` on
 * a thread-pool task and save it to the given path. Any failure is logged and rethrown. The
 * searchable export places invisible text over page images, using the private helpers that collect
 * word boxes, wrap lines and estimate fit. The static constructor sets up PDFsharp fonts once per
 * process, before any instance can draw text.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Data.Pdf;
using Windows.Storage;
using ZendeRio.Core.Interfaces;

namespace ZendeRio.Infrastructure.Services
{
    public class PdfService : IPdfService
    {
        private readonly ILoggerService _logger;
        /// <summary>
        /// Only the three generating methods consult this; counting and rendering pages run without
        /// a licence check.
        /// </summary>
        private readonly ILicensingService _licensingService;

        // PDFsharp 6 não procura fontes sozinho: no Windows usa as do sistema; fora dele (ou fonte em falta)
        // a Segoe WP que vem com o pacote, como o MiniPdf.
        static PdfService()
        {
            try
            {
                PdfSharp.Fonts.GlobalFontSettings.UseWindowsFontsUnderWindows = true;
                // `??=` keeps any fallback resolver that something else in the process already
                // installed.
                PdfSharp.Fonts.GlobalFontSettings.FallbackFontResolver ??= new PdfSharp.Snippets.Font.FailsafeFontResolver();
            }
            catch (InvalidOperationException) { /* já configurado por outro componente */ }
        }

        public PdfService(ILoggerService logger, ILicensingService licensingService)
        {
            _logger = logger;
            _licensingService = licensingService;
        }

        /// <summary>
        /// Returns 0 when anything fails (missing file, unreadable PDF), after logging it. A caller
        /// therefore sees the same value for an unreadable file as for a PDF with no pages.
        /// </summary>
        public async Task<int> GetPageCountAsync(string pdfPath)
        {
            try
            {
                _logger.Log($"[PDF] A analisar: {pdfPath}");
                var file = await StorageFile.GetFileFromPathAsync(pdfPath);
                var pdfDoc = await PdfDocument.LoadFromFileAsync(file);
                return (int)pdfDoc.PageCount;
            }
            catch (Exception ex)
            {
                _logger.LogError($"[PDF] Erro ao contar páginas: {pdfPath}", ex);
                return 0;
            }
        }

        /// <summary>
        /// Writes one page as an image file in `outputFolder` and returns its full path. Returns
        /// null when `pageIndex` is at or past the page count. Other errors are logged and
        /// rethrown, unlike in `GetPageCountAsync`.
        /// </summary>
        public async Task<string?> RenderPageToImageAsync(string pdfPath, int pageIndex, string outputFolder)
        {
            try
            {
                var file = await StorageFile.GetFileFromPathAsync(pdfPath);
                var pdfDoc = await PdfDocument.LoadFromFileAsync(file);

                if (pageIndex >= pdfDoc.PageCount)
                {
                    return null;
                }

                using (PdfPage page = pdfDoc.GetPage((uint)pageIndex))
                {
                    // The tick count in the name keeps repeated renders of the same page from
                    // reusing one file name.
                    string tempFileName = $"temp_pdf_page_{pageIndex}_{DateTime.Now.Ticks}.jpg";
                    string tempFilePath = Path.Combine(outputFolder, tempFileName);

                    var folder = await StorageFolder.GetFolderFromPathAsync(outputFolder);
                    var storageFile = await folder.CreateFileAsync(tempFileName, CreationCollisionOption.ReplaceExisting);

                    using (var stream = await storageFile.OpenAsync(FileAccessMode.ReadWrite))
                    {
                        // Only the width is set, so the API derives the height from the page's
                        // aspect ratio. For example, a page 612 units wide renders 1224 pixels
                        // wide.
                        var options = new PdfPageRenderOptions
                        {
                            DestinationWidth = (uint)(page.Size.Width * 2)
                        };

                        await page.RenderToStreamAsync(stream, options);
                        await stream.FlushAsync();
                    }

                    return tempFilePath;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"[PDF] Erro ao renderizar página {pageIndex}", ex);
                throw;
            }
        }

        /// <summary>
        /// The licence check runs before any work is queued, so its exception fails the returned
        /// task without being logged here.
        /// </summary>
        public async Task CreatePdfFromTextAsync(string text, string outputPdfPath)
        {
            _licensingService.EnsureActive();
            await Task.Run(() =>
            {
                try
                {
                    _logger.Log($"[PDF] A gerar PDF de texto ({text?.Length ?? 0} chars) para: {outputPdfPath}");
                    using var document = new PdfSharp.Pdf.PdfDocument();
                    document.Info.Title = "Documento ZendeRio";

                    var font = new PdfSharp.Drawing.XFont("Arial", 12, PdfSharp.Drawing.XFontStyleEx.Regular);

                    var page = document.AddPage();
                    page.Size = PdfSharp.PageSize.A4;
                    // On A4 (about 595 × 842 points) this gives a right edge near 545, a bottom
                    // limit near 792 and a usable line width of about 495, which leaves 50-point
                    // margins on every side around the left edge at x = 50.
                    var maxWidth = page.Width.Point - 50;
                    var lineHeight = font.GetHeight() * 1.2;
                    var maxY = page.Height.Point - 50;
                    var usableWidth = maxWidth - 50;
                    var gfx = PdfSharp.Drawing.XGraphics.FromPdfPage(page);
                    double y = 50;

                    // Updates the captured `page`, `gfx` and `y`. The old graphics object is
                    // disposed first, so its drawing is finished before a new page takes over.
                    void NewPage()
                    {
                        gfx.Dispose();
                        page = document.AddPage();
                        page.Size = PdfSharp.PageSize.A4;
                        gfx = PdfSharp.Drawing.XGraphics.FromPdfPage(page);
                        y = 50;
                    }

                    void DrawLine(string line)
                    {
                        // The bottom check happens before drawing, so a line is moved to the next
                        // page rather than drawn across the bottom margin.
                        if (y + lineHeight > maxY)
                        {
                            NewPage();
                        }
                        gfx.DrawString(line, font, PdfSharp.Drawing.XBrushes.Black, 50, y,
                            PdfSharp.Drawing.XStringFormats.TopLeft);
                        y += lineHeight;
                    }

                    var paragraphs = (text ?? string.Empty).Replace("\r\n", "\n").Replace("\r", "\n").Split('\n');
                    foreach (var paragraph in paragraphs)
                    {
                        // A blank line only advances `y`; it can trigger a new page but never
                        // draws anything.
                        if (string.IsNullOrEmpty(paragraph))
                        {
                            y += lineHeight;
                            if (y > maxY)
                            {
                                NewPage();
                            }
                            continue;
                        }

                        // Splitting on single spaces turns runs of spaces into empty words, and
                        // these add extra spaces to the line.
                        var words = paragraph.Split(' ');
                        var current = new System.Text.StringBuilder();
                        foreach (var word in words)
                        {
                            var candidate = current.Length == 0 ? word : current + " " + word;
                            var width = gfx.MeasureString(candidate, font).Width;
                            // Greedy wrapping: when adding the word would exceed the width, the
                            // current line is drawn and the word starts a new one. A lone word
                            // wider than the line is still placed, because a line is only flushed
                            // when it already holds text.
                            if (width > usableWidth && current.Length > 0)
                            {
                                DrawLine(current.ToString());
                                current.Clear();
                                current.Append(word);
                            }
                            else
                            {
                                if (current.Length > 0) current.Append(' ');
                                current.Append(word);
                            }
                        }

                        if (current.Length > 0)
                        {
                            DrawLine(current.ToString());
                        }
                    }

                    // Disposes the graphics object of the last page before saving so its content
                    // is complete.
                    gfx.Dispose();
                    document.Save(outputPdfPath);
                    _logger.Log("[PDF] Geração de PDF de texto concluída.");
                }
                catch (Exception ex)
                {
                    _logger.LogError("[PDF] Falha a gerar PDF de texto.", ex);
                    throw;
                }
            });
        }

        /// <summary>
        /// Each entry becomes either an A4 text page (possibly spilling over several PDF pages) or
        /// a page sized to its scanned image. Text placed over an image uses a fully transparent
        /// brush. It is invisible but stays in the content, so it can be searched and selected.
        /// </summary>
        public async Task CreateSearchablePdfAsync(IReadOnlyList<ZendeRio.Core.Models.DocumentPage> pages, string outputPdfPath, string? languageTag)
        {
            _licensingService.EnsureActive();
            await Task.Run(() =>
            {
                try
                {
                    _logger.Log($"[PDF] A gerar PDF pesquisável ({pages.Count} páginas) para: {outputPdfPath}");
                    using var document = new PdfSharp.Pdf.PdfDocument();
                    document.Info.Title = "Documento ZendeRio";
                    if (!string.IsNullOrWhiteSpace(languageTag))
                    {
                        document.Language = languageTag;
                    }

                    // An alpha of 0 makes the glyphs invisible while they remain real text.
                    var transparentBrush = new PdfSharp.Drawing.XSolidBrush(PdfSharp.Drawing.XColor.FromArgb(0, 0, 0, 0));
                    int imageCount = 0;
                    int flowTextCount = 0;
                    int textOnlyCount = 0;

                    foreach (var p in pages)
                    {
                        string pageText = p.PageText ?? string.Empty;
                        // A missing or absent image file makes the entry fall back to a plain text
                        // page instead of failing.
                        bool hasImage = !string.IsNullOrEmpty(p.ImagePath) && File.Exists(p.ImagePath);

                        var page = document.AddPage();

                        if (!hasImage)
                        {
                            page.Size = PdfSharp.PageSize.A4;
                            var gfx2 = PdfSharp.Drawing.XGraphics.FromPdfPage(page);
                            var font2 = new PdfSharp.Drawing.XFont("Arial", 12, PdfSharp.Drawing.XFontStyleEx.Regular);
                            double lineHeight2 = font2.GetHeight() * 1.2;
                            double y2 = 50;
                            // The wrap width of page width minus 100 matches the 50-point left
                            // margin. Empty wrapped lines are skipped when drawing but still
                            // advance `y2`, which keeps blank lines as spacing.
                            foreach (var line in WrapLines(gfx2, pageText, font2, page.Width.Point - 100))
                            {
                                if (y2 + lineHeight2 > page.Height.Point - 50)
                                {
                                    gfx2.Dispose();
                                    page = document.AddPage();
                                    page.Size = PdfSharp.PageSize.A4;
                                    gfx2 = PdfSharp.Drawing.XGraphics.FromPdfPage(page);
                                    y2 = 50;
                                }
                                if (line.Length > 0)
                                    gfx2.DrawString(line, font2, PdfSharp.Drawing.XBrushes.Black, 50, y2, PdfSharp.Drawing.XStringFormats.TopLeft);
                                y2 += lineHeight2;
                            }
                            gfx2.Dispose();
                            // Counts source entries, not PDF pages, so a long text that spills
                            // over three A4 pages still adds one.
                            textOnlyCount++;
                            continue;
                        }

                        using var xImage = PdfSharp.Drawing.XImage.FromFile(p.ImagePath!);
                        // The page takes the image's size in points, so the image drawn at (0, 0)
                        // fills the page exactly. The word-box fractions below scale against these
                        // same dimensions.
                        page.Width = xImage.PointWidth;
                        page.Height = xImage.PointHeight;
                        double pageWidth = page.Width.Point;
                        double pageHeight = page.Height.Point;
                        using var gfx = PdfSharp.Drawing.XGraphics.FromPdfPage(page);
                        gfx.DrawImage(xImage, 0, 0);

                        var wordBoxes = CollectWordBoxes(p.NavigationStructure);

                        if (wordBoxes.Count > 0)
                        {
                            foreach (var (wordNode, box) in wordBoxes)
                            {
                                var word = wordNode.Text;
                                if (string.IsNullOrWhiteSpace(word)) continue;
                                // Box values are fractions of the page. For example, a box height
                                // of 0.02 on an 842-point page gives 16.84 points and a font of
                                // about 14.3. The 2-point minimum keeps tiny boxes from producing
                                // near-zero font sizes.
                                double boxHeight = Math.Max(box.Height * pageHeight, 2.0);
                                var wordFont = new PdfSharp.Drawing.XFont("Arial", boxHeight * 0.85, PdfSharp.Drawing.XFontStyleEx.Regular);
                                gfx.DrawString(word, wordFont, transparentBrush,
                                    new PdfSharp.Drawing.XPoint(box.X * pageWidth, box.Y * pageHeight),
                                    PdfSharp.Drawing.XStringFormats.TopLeft);
                            }
                            // Counted only when positioned words exist; an image page with neither
                            // boxes nor text adds to no counter.
                            imageCount++;
                        }
                        else
                        {
                            // Sem caixas: ajusta o texto ao espaço da página para ficar pesquisável.
                            if (!string.IsNullOrWhiteSpace(pageText))
                            {
                                // Tries sizes from largest to smallest and uses the first that
                                // `FitsInHeight` accepts inside 20-point margins. Size 4 is always
                                // accepted as a last resort. With `maxY` set to `double.MaxValue`
                                // nothing is cut, so text at that size may run past the bottom of
                                // the page.
                                foreach (double tryHeight in new double[] { 10, 8, 6, 4 })
                                {
                                    var fitFont = new PdfSharp.Drawing.XFont("Arial", tryHeight, PdfSharp.Drawing.XFontStyleEx.Regular);
                                    if (tryHeight == 4 || FitsInHeight(gfx, pageText, fitFont, pageWidth - 40, pageHeight - 40))
                                    {
                                        DrawWrappedText(gfx, pageText, fitFont, transparentBrush,
                                            20, 20, pageWidth - 40, double.MaxValue);
                                        break;
                                    }
                                }
                                flowTextCount++;
                            }
                        }
                    }

                    document.Save(outputPdfPath);
                    _logger.Log($"[PDF] PDF pesquisável concluído: {imageCount} pág. com palavras posicionadas, {flowTextCount} em fluxo, {textOnlyCount} só texto.");
                }
                catch (Exception ex)
                {
                    _logger.LogError("[PDF] Falha a gerar PDF pesquisável.", ex);
                    throw;
                }
            });
        }

        /// <summary>
        /// Flattens paragraphs, sentences and words into one list and leaves out words whose box is
        /// empty. Returns an empty list for a null structure.
        /// </summary>
        private static List<(ZendeRio.Core.Models.WordNode Node, ZendeRio.Core.Models.WordBox Box)> CollectWordBoxes(
            ZendeRio.Core.Models.PageNavigationStructure? structure)
        {
            var result = new List<(ZendeRio.Core.Models.WordNode, ZendeRio.Core.Models.WordBox)>();
            if (structure == null) return result;

            foreach (var paragraph in structure.Paragraphs)
            {
                foreach (var sentence in paragraph.Sentences)
                {
                    foreach (var word in sentence.Words)
                    {
                        if (!word.Box.IsEmpty)
                        {
                            result.Add((word, word.Box));
                        }
                    }
                }
            }

            // Sorting by the word's start position in the text makes the drawing order follow the
            // text order, whatever order the structure held them in. Words with equal starts have
            // no guaranteed order.
            result.Sort((a, b) => a.Item1.Range.Start.CompareTo(b.Item1.Range.Start));
            return result;
        }

        /// <summary>Desenha texto com quebras de linha automáticas e retorna o Y final.</summary>
        private static double DrawWrappedText(PdfSharp.Drawing.XGraphics gfx, string text, PdfSharp.Drawing.XFont font,
            PdfSharp.Drawing.XBrush brush, double x, double y, double width, double maxY)
        {
            double lineHeight = font.GetHeight() * 1.2;
            // Stops at the first line that would cross `maxY` and skips all later lines. The
            // returned `y` is the position below the last line drawn.
            foreach (var line in WrapLines(gfx, text, font, width))
            {
                if (y + lineHeight > maxY) break;
                if (line.Length > 0)
                    gfx.DrawString(line, font, brush, x, y, PdfSharp.Drawing.XStringFormats.TopLeft);
                y += lineHeight;
            }
            return y;
        }

        /// <summary>Divide o texto em linhas que cabem na largura indicada.</summary>
        private static List<string> WrapLines(PdfSharp.Drawing.XGraphics gfx, string text, PdfSharp.Drawing.XFont font, double width)
        {
            var lines = new List<string>();
            foreach (var paragraph in (text ?? string.Empty).Replace("\r\n", "\n").Replace("\r", "\n").Split('\n'))
            {
                var current = new System.Text.StringBuilder();
                foreach (var word in paragraph.Split(' '))
                {
                    var candidate = current.Length == 0 ? word : current + " " + word;
                    // If the line would overflow and already holds text, it is closed. The word
                    // then always starts or extends the current line, so a single overlong word
                    // forms its own line. For example, "aa bb" with room for only one word gives
                    // "aa" and "bb".
                    if (gfx.MeasureString(candidate, font).Width > width && current.Length > 0)
                    {
                        lines.Add(current.ToString());
                        current.Clear();
                    }
                    if (current.Length > 0) current.Append(' ');
                    current.Append(word);
                }
                if (current.Length > 0 || paragraph.Length == 0) lines.Add(current.ToString());
            }
            return lines;
        }

        /// <summary>Estima se o texto (com quebras de linha) cabe numa área.</summary>
        private static bool FitsInHeight(PdfSharp.Drawing.XGraphics gfx, string text, PdfSharp.Drawing.XFont font, double width, double height)
        {
            double lineHeight = font.GetHeight() * 1.2;
            int lines = 0;
            var paragraphs = (text ?? string.Empty).Replace("\r\n", "\n").Replace("\r", "\n").Split('\n');
            foreach (var paragraph in paragraphs)
            {
                if (string.IsNullOrEmpty(paragraph))
                {
                    // Blank paragraphs still take a line, matching how `WrapLines` and the drawing
                    // loops advance on them.
                    lines++;
                    continue;
                }
                double measured = gfx.MeasureString(paragraph, font).Width;
                lines += Math.Max(1, (int)Math.Ceiling(measured / width));
            }
            return lines * lineHeight <= height;
        }

        /// <summary>
        /// Makes one PDF page per existing image, with each page sized to its image and the image
        /// drawn at the origin. Paths whose file does not exist are logged as a warning and produce
        /// no page, so the page count can be lower than the number of paths.
        /// </summary>
        public async Task CreatePdfFromImagesAsync(List<string> imagePaths, string outputPdfPath)
        {
            _licensingService.EnsureActive();
            await Task.Run(() =>
            {
                try
                {
                    _logger.Log($"[PDF] A exportar {imagePaths.Count} imagens para: {outputPdfPath}");
                    using var document = new PdfSharp.Pdf.PdfDocument();
                    document.Info.Title = "Documento ZendeRio";

                    foreach (var imagePath in imagePaths)
                    {
                        if (!System.IO.File.Exists(imagePath))
                        {
                            _logger.Log($"[PDF Warning] Imagem não encontrada: {imagePath}");
                            continue;
                        }

                        var page = document.AddPage();
                        using (var xImage = PdfSharp.Drawing.XImage.FromFile(imagePath))
                        {
                            page.Width = xImage.PointWidth;
                            page.Height = xImage.PointHeight;
                            
                            // The graphics object is disposed before the image, so drawing is
                            // finished while the image is still open.
                            using (var gfx = PdfSharp.Drawing.XGraphics.FromPdfPage(page))
                            {
                                gfx.DrawImage(xImage, 0, 0);
                            }
                        }
                    }

                    document.Save(outputPdfPath);
                    _logger.Log("[PDF] Exportação concluída.");
                }
                catch (Exception ex)
                {
                    _logger.LogError("[PDF] Falha na exportação.", ex);
                    throw;
                }
            });
        }
    }
}
