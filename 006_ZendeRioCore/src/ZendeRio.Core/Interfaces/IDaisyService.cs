using ZendeRio.Core.Models;

namespace ZendeRio.Core.Interfaces;

/// <summary>
/// Serviço para lidar com arquivos no formato DAISY 2.02 (Digital Accessible Information System).
/// Livros DAISY consistem em conteúdo estruturado (XML) e reprodução de áudio acessível (sincronizado).
/// </summary>
public interface IDaisyService
{
    /// <summary>
    /// Verifica se o caminho fornecido contém um livro DAISY válido (.ncx ou .opf).
    /// </summary>
    /// <param name="path">Caminho do arquivo de metadados ou da pasta do livro.</param>
    /// <returns>True se for um livro DAISY válido.</returns>
    public Task<bool> IsDaisyPathAsync(string path);

    /// <summary>
    /// Extrai os capítulos (seções nomeadas) de um livro DAISY e gera reprodução sincronizada de áudio.
    /// </summary>
    /// <param name="path">Caminho do arquivo .opf ou .ncx.</param>
    /// <returns>Lista de partes do livro DAISY (texto simplificado + file cues).</returns>
    public Task<List<DaisyChapter>> ExtractChaptersAsync(string path);
}
