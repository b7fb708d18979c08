using ZendeRio.Core.Models;

namespace ZendeRio.Core.Interfaces;

/// <summary>
/// Contrato de um catálogo de bibliotecas digitais acessíveis.
/// </summary>
public interface IDigitalLibraryService
{
    /// <summary>Identidade e link da biblioteca.</summary>
    public LibraryInfo Info { get; }

    /// <summary>Autentica e garante a sessão. Credenciais nunca são logadas.</summary>
    public Task<LoginResult> LoginAsync(string identifier, string password, CancellationToken ct);

    /// <summary>
    /// Verifica se a sessão salva ainda é válida na biblioteca. Erro de rede é <c>false</c>
    /// (na dúvida, tratar como expirada).
    /// </summary>
    public Task<bool> IsSessionValidAsync(CancellationToken ct);

    /// <summary>Busca paginada de livros.</summary>
    public Task<LibrarySearchResult> SearchAsync(SearchField field, string query, int page, CancellationToken ct);

    /// <summary>
    /// Baixa o livro no formato escolhido, extrai para uma pasta de trabalho e devolve o caminho de
    /// leitura (DAISY 2.02 → <c>ncc.html</c>; Epub3 → raiz OEBPS). Reporta progresso de 0 a 1.
    /// </summary>
    public Task<string> DownloadAndExtractAsync(LibraryBook book, BookFormat format, IProgress<double> progress, CancellationToken ct);
}
