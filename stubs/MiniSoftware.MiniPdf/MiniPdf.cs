// STAND-IN: substitui o pacote MiniPdf (MiniSoftware.MiniPdf), que não está disponível neste ambiente.
// Faz o mesmo trabalho com pacotes servidos: texto do .docx por DocumentFormat.OpenXml, páginas A4 com PDFsharp.
// Perde a formatação (só texto, um parágrafo por bloco). Ver README, "Substitutos".
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using PdfSharp.Snippets.Font;

namespace MiniSoftware;

public static class MiniPdf
{
    private const double Margin = 56;      // pontos (≈ 2 cm)
    private const double FontSize = 11;
    private static readonly object _fontsLock = new();
    private static bool _fontsReady;

    /// <summary>Converte o .docx em <paramref name="docxPath"/> num PDF em <paramref name="pdfPath"/>.</summary>
    public static void ConvertToPdf(string docxPath, string pdfPath)
    {
        EnsureFonts();
        var paragraphs = new List<string>();
        using (var doc = WordprocessingDocument.Open(docxPath, false))
        {
            var body = doc.MainDocumentPart?.Document?.Body
                ?? throw new InvalidDataException($"'{docxPath}' não tem corpo de documento.");
            foreach (var p in body.Descendants<Paragraph>())
                paragraphs.Add(p.InnerText);
        }

        using var pdf = new PdfDocument();
        var font = new XFont("Arial", FontSize);
        PdfPage page = null!;
        XGraphics gfx = null!;
        double y = double.MaxValue, bottom = 0, width = 0, lineHeight = 0;

        void NewLine(string line)
        {
            if (y + lineHeight > bottom)
            {
                gfx?.Dispose();
                page = pdf.AddPage();
                page.Size = PdfSharp.PageSize.A4;
                gfx = XGraphics.FromPdfPage(page);
                lineHeight = font.GetHeight();
                width = page.Width.Point - 2 * Margin;
                bottom = page.Height.Point - Margin;
                y = Margin;
            }
            gfx.DrawString(line, font, XBrushes.Black, new XPoint(Margin, y + font.Size));
            y += lineHeight;
        }

        foreach (var text in paragraphs)
        {
            // Quebra de linha por palavras, à largura útil da página.
            var line = "";
            foreach (var word in text.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                var candidate = line.Length == 0 ? word : line + " " + word;
                if (line.Length > 0 && gfx != null && gfx.MeasureString(candidate, font).Width > width)
                {
                    NewLine(line);
                    line = word;
                }
                else line = candidate;
            }
            NewLine(line);
        }
        if (pdf.PageCount == 0) NewLine("");
        gfx?.Dispose();
        pdf.Save(pdfPath);
    }

    /// <summary>Fontes: no Windows as do sistema; fora dele (ou fonte em falta) a Segoe WP que vem com o PDFsharp.</summary>
    private static void EnsureFonts()
    {
        lock (_fontsLock)
        {
            if (_fontsReady) return;
            try
            {
                GlobalFontSettings.UseWindowsFontsUnderWindows = true;
                GlobalFontSettings.FallbackFontResolver ??= new FailsafeFontResolver();
            }
            catch (InvalidOperationException) { /* já configurado por outro componente */ }
            _fontsReady = true;
        }
    }
}
