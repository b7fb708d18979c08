using System;
using System.Linq;
using System.Threading.Tasks;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using ZendeRio.Core.Interfaces;
using MiniSoftware;

namespace ZendeRio.Infrastructure.Services;

/// <summary>
/// Implementação de IDocxService para Windows.
/// - Extração de texto: via DocumentFormat.OpenXml (nativo .NET, sem dependências externas).
/// - Conversão PDF: MiniSoftware.MiniPdf (zero dependências nativas).
/// </summary>
public class WindowsDocxService : IDocxService
{
    private readonly ILoggerService _logger;

    public WindowsDocxService(ILoggerService logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Extrai texto de um arquivo .docx usando DocumentFormat.OpenXml.
    /// Preserva a estrutura de parágrafos adicionando quebras de linha.
    /// </summary>
    public async Task<string> ExtractTextAsync(string docxPath)
    {
        return await Task.Run(() =>
        {
            try
            {
                var sb = new System.Text.StringBuilder();
                using (WordprocessingDocument document = WordprocessingDocument.Open(docxPath, false))
                {
                    Body? body = document.MainDocumentPart?.Document.Body;
                    if (body == null) return string.Empty;

                    foreach (Paragraph para in body.Descendants<Paragraph>())
                    {
                        string text = para.InnerText;
                        if (!string.IsNullOrEmpty(text))
                        {
                            sb.AppendLine(text);
                        }
                        else if (para.Descendants<Break>().Any())
                        {
                            sb.AppendLine();
                        }
                    }
                }
                return sb.ToString();
            }
            catch (Exception ex)
            {
                _logger.LogError($"[DocxService] Erro ao extrair texto de {docxPath}", ex);
                return string.Empty;
            }
        });
    }

    /// <summary>
    /// Converte .docx para PDF usando MiniSoftware.MiniPdf.
    /// Implementação nativa .NET, sem pacote nativo.
    /// </summary>
    public async Task<bool> ConvertToPdfAsync(string docxPath, string outputPdfPath)
    {
        return await Task.Run(() =>
        {
            try
            {
                MiniSoftware.MiniPdf.ConvertToPdf(docxPath, outputPdfPath);
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError($"[DocxService] Erro ao converter {docxPath} para PDF", ex);
                return false;
            }
        });
    }
}
