using ZendeRio.Core.Models;

namespace ZendeRio.Core.Interfaces;

public interface IPdfService
{
    public Task<int> GetPageCountAsync(string pdfPath);
    public Task<string> RenderPageToImageAsync(string pdfPath, int pageIndex, string outputFolder);
    public Task CreatePdfFromImagesAsync(List<string> imagePaths, string outputPdfPath);
    public Task CreatePdfFromTextAsync(string text, string outputPdfPath);

    /// <summary>
    /// PDF "sandwich": a imagem da página como camada visível + texto OCR invisível
    /// por cima, alinhado aos blocos detectados.
    /// </summary>
    public Task CreateSearchablePdfAsync(IReadOnlyList<DocumentPage> pages, string outputPdfPath, string languageTag);
}
