using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using HtmlAgilityPack;
using VersOne.Epub;
using ZendeRio.Core.Interfaces;

namespace ZendeRio.Infrastructure.Services;

/// <summary>
/// Implementação de IEpubService para Windows.
/// Extrai texto completo e capítulos de arquivos .epub removendo tags HTML.
/// </summary>
public class WindowsEpubService : IEpubService
{
    private readonly ILoggerService _logger;

    public WindowsEpubService(ILoggerService logger)
    {
        _logger = logger;
    }

    public async Task<string> ExtractTextAsync(string epubPath)
    {
        var chapters = await ExtractChaptersAsync(epubPath);
        if (chapters.Count == 0) return string.Empty;

        var sb = new System.Text.StringBuilder();
        foreach (string chapter in chapters)
        {
            sb.AppendLine(chapter);
            sb.AppendLine();
        }
        return sb.ToString().Trim();
    }

    /// <summary>
    /// Extrai o texto de cada capítulo do EPUB, removendo HTML, scripts, estilos e navegação via HtmlAgilityPack.
    /// </summary>
    public async Task<List<string>> ExtractChaptersAsync(string epubPath)
    {
        return await Task.Run(async () =>
        {
            var swTotal = System.Diagnostics.Stopwatch.StartNew();
            var chapters = new List<string>();
            try
            {
                // Etapa 0: ReadBookAsync (descompressão + parsing de manifest/spine) — pode ser lento em livros grandes
                var swOpen = System.Diagnostics.Stopwatch.StartNew();
                EpubBook book = await EpubReader.ReadBookAsync(epubPath);
                swOpen.Stop();

                int itemIdx = 0;
                foreach (EpubLocalTextContentFile textContent in book.ReadingOrder)
                {
                    itemIdx++;
                    var swItem = System.Diagnostics.Stopwatch.StartNew();
                    string htmlContent = textContent.Content;
                    if (!string.IsNullOrWhiteSpace(htmlContent))
                    {
                        // Usar HtmlAgilityPack para limpar o HTML e pegar apenas o InnerText
                        var doc = new HtmlDocument();
                        doc.LoadHtml(htmlContent);

                        // Remover tags de estilo, scripts e navegação, e NÃO removemos tudo indiscriminadamente
                        var nodesToRemove = doc.DocumentNode
                            .Descendants()
                            .Where(n => n.Name == "script" || n.Name == "style" || n.Name == "nav")
                            .ToList();
                        nodesToRemove.ForEach(n => n.Remove());

                        // Pegar o texto puro do corpo (sem o <title> do <head>), com os blocos em linhas
                        string rawText = DaisyService.BlockText(doc.DocumentNode.SelectSingleNode("//body") ?? doc.DocumentNode);
                        
                        if (string.IsNullOrWhiteSpace(rawText))
                        {
                            swItem.Stop();
                            continue;
                        }

                        string decoded = WebUtility.HtmlDecode(rawText).Trim();
                        swItem.Stop();

                        chapters.Add(decoded);
                    }
                }

                swTotal.Stop();
                int totalChars = chapters.Sum(c => c.Length);
            }
            catch (Exception ex)
            {
                swTotal.Stop();
                _logger.LogError($"[EpubService] Erro ao extrair capítulos de {epubPath}", ex);
                // Retorna lista vazia em vez de crashar
            }

            return chapters;
        });
    }
}
