using ZendeRio.Core.Models;

namespace ZendeRio.Core.Interfaces;

/// <summary>
/// Gerencia marcadores de leitura (separadores entre páginas salvas). Disparado via comando
/// "marcador" do scanner/teclado.
/// </summary>
public interface IBookmarkService
{
    /// <summary>Adiciona ou remove um marcador na página/posição informada.</summary>
    void Toggle(Guid pageId, int charOffset, int length);

    /// <summary>Próximo marcador a partir de um ponto (circular).</summary>
    Bookmark? Next(IReadOnlyList<Guid> pageOrder, Guid currentPageId, int currentOffset);

    /// <summary>Marcador anterior ao ponto informado (circular).</summary>
    Bookmark? Previous(IReadOnlyList<Guid> pageOrder, Guid currentPageId, int currentOffset);

    /// <summary>Marcadores de uma página, ordenados por posição.</summary>
    IReadOnlyList<Bookmark> ListForPage(Guid pageId);

    /// <summary>Remove todos os marcadores.</summary>
    void ClearAll();

    event EventHandler<Bookmark>? BookmarkAdded;
    event EventHandler<Bookmark>? BookmarkRemoved;
}
