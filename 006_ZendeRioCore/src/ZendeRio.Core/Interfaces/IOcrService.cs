using ZendeRio.Core.Models;

namespace ZendeRio.Core.Interfaces;

public interface IOcrService
{
    public Task<string> RecognizeTextAsync(string imagePath);
    public Task<bool> IsReadyAsync();

    /// <summary>
    /// Extrai o texto de uma página separando as colunas por posição (detecção de fluxo em
    /// múltiplas colunas), para não mesclar colunas da página ao ler.
    /// </summary>
    public Task<string> RecognizeTextWithLayoutAsync(string imagePath);

    /// <summary>Reconhecimento estruturado (blocos com orientação/tabelas).</summary>
    public Task<PageNavigationStructure> RecognizeStructuredTextAsync(string imagePath, bool trustOrientation = false);

    /// <summary>Define o idioma do motor (tag BCP-47; ex.: pt-BR, en, es, fr, it).</summary>
    public void SetLanguage(string languageTag);
}
