using ZendeRio.Core.Enums;
using ZendeRio.Core.Interfaces;

namespace ZendeRio.Infrastructure.Braille;

/// <summary>
/// Camada de aplicação sobre o IBrailleDisplay bruto. Responsabilidades:
///   1. Pagina texto longo em janelas JAWS-style de CellCount células e renderiza
///      a janela actual no stick.
///   2. Expõe estado (PageCount, CurrentText, IsShowingAnnouncement) para o
///      painel de UI e para os handlers de teclas que decidem se PW/NW
///      faz navegação de chunk ou de página.
///   3. Mantém documento + anúncio numa MESMA UI: ao receber ShowAnnouncementAsync
///      substitui temporariamente o texto em display, mas guarda o estado do
///      documento para o restaurar depois.
/// </summary>
public class BrailleDisplayController
{
    /// <summary>
    /// SemaphoreSlim is used because rendering awaits inside the critical section. It is not
    /// reentrant, so methods ending in NoLock must only run while it is held and must never take it
    /// again.
    /// </summary>
    private readonly SemaphoreSlim _renderLock = new(1, 1);
    private readonly IBrailleDisplay _display;
    private readonly IBrailleTranslator _translator;
    private readonly BraillePagingMode _pagingMode;

    private IReadOnlyList<BraillePage> _pages = Array.Empty<BraillePage>();
    /// <summary>
    /// -1 means there is no current page, which goes with an empty page list.
    /// </summary>
    private int _currentPage = -1;
    private string _currentText = string.Empty;

    // Documento "shelved" durante um anúncio.
    private IReadOnlyList<BraillePage> _documentPages = Array.Empty<BraillePage>();
    private int _documentPage = -1;
    private string _documentText = string.Empty;
    private bool _isShowingAnnouncement;

    private int CellCount => _display?.CellCount ?? 14;

    public event EventHandler? PageChanged;

    public BrailleDisplayController(IBrailleDisplay display, IBrailleTranslator translator, BraillePagingMode pagingMode)
    {
        _display = display ?? throw new ArgumentNullException(nameof(display));
        _translator = translator ?? throw new ArgumentNullException(nameof(translator));
        _pagingMode = pagingMode;
    }

    public int PageCount => _pages.Count;
    public int CurrentPageIndex => _currentPage;
    public bool HasMultiplePages => _pages.Count > 1;
    public bool HasContent => _pages.Count > 0;
    public string CurrentText => _currentText;
    public bool IsShowingAnnouncement => _isShowingAnnouncement;

    public async Task DisplayTextAsync(string text)
    {
        text ??= string.Empty;

        await _renderLock.WaitAsync();
        try
        {
            // New text replaces any announcement outright and becomes the document, so nothing is
            // left to restore.
            _isShowingAnnouncement = false;
            _currentText = text;
            int cells = CellCount;
            _pages = BrailleTextPager.Paginate(text, cells, _pagingMode);
            _currentPage = _pages.Count > 0 ? 0 : -1;

            // Snapshot como documento (caso seja o "fim da pilha" para restore).
            _documentText = _currentText;
            _documentPages = _pages;
            _documentPage = _currentPage;

            BrailleLog.Log($"[Controller] DisplayText: {text.Length} chars → {_pages.Count} páginas de {cells} células (modo {_pagingMode}).");
            await RenderCurrentPageNoLockAsync();
        }
        finally
        {
            _renderLock.Release();
        }

        // Raised after the lock is released so handlers can call back into the controller without
        // deadlocking on the non-reentrant semaphore.
        PageChanged?.Invoke(this, EventArgs.Empty);
    }

    public async Task<bool> NextPageAsync()
    {
        bool moved;
        await _renderLock.WaitAsync();
        try
        {
            // Also stops when there is no content (-1) or on the last page. The finally still
            // releases the lock, and no event is raised.
            if (_currentPage < 0 || _currentPage >= _pages.Count - 1) return false;
            _currentPage++;
            moved = true;
            await RenderCurrentPageNoLockAsync();
        }
        finally
        {
            _renderLock.Release();
        }
        if (moved) PageChanged?.Invoke(this, EventArgs.Empty);
        return moved;
    }

    public async Task<bool> PreviousPageAsync()
    {
        bool moved;
        await _renderLock.WaitAsync();
        try
        {
            if (_currentPage <= 0) return false;
            _currentPage--;
            moved = true;
            await RenderCurrentPageNoLockAsync();
        }
        finally
        {
            _renderLock.Release();
        }
        if (moved) PageChanged?.Invoke(this, EventArgs.Empty);
        return moved;
    }

    /// <summary>
    /// Força navegação ao chunk que contém <paramref name="charIndex"/>. Usado quando
    /// o reader player avança via TTS e queremos que o display acompanhe.
    /// Um anúncio em curso é descartado e o documento restaurado.
    /// No-op se já está na página correcta e não há anúncio em curso.
    /// </summary>
    public async Task<bool> GoToCharIndexAsync(int charIndex)
    {
        // Negative indexes are rejected before locking, so an announcement on screen stays in
        // place.
        if (charIndex < 0) return false;

        bool moved;
        await _renderLock.WaitAsync();
        try
        {
            bool restored = false;
            if (_isShowingAnnouncement)
            {
                RestoreDocumentNoLock();
                restored = true;
            }

            int target = FindPageForCharIndexNoLock(charIndex);
            // After a restore the stick still shows the announcement, so it must re-render even
            // when the target equals the shelved page or is -1 (an empty document, rendered as
            // blank).
            if (!restored && (target < 0 || target == _currentPage)) return false;

            _currentPage = target;
            moved = true;
            await RenderCurrentPageNoLockAsync();
        }
        finally
        {
            _renderLock.Release();
        }

        if (moved) PageChanged?.Invoke(this, EventArgs.Empty);
        return moved;
    }

    /// <summary>
    /// Lookup linear por intervalo [StartIndex, StartIndex+Length). Pressupõe páginas
    /// ordenadas por StartIndex e contíguas (FillLine garante isto).
    /// Devolve a última página se <paramref name="charIndex"/> cair no padding de espaços
    /// do modo WordBoundary.
    /// </summary>
    private int FindPageForCharIndexNoLock(int charIndex)
    {
        for (int i = 0; i < _pages.Count; i++)
        {
            int start = _pages[i].StartIndex;
            int end = start + _pages[i].Length;
            if (charIndex >= start && charIndex < end) return i;
        }
        // Any index covered by no page, including one past the end of the text, maps to the last
        // page. It returns -1 only when there are no pages.
        return _pages.Count > 0 ? _pages.Count - 1 : -1;
    }

    /// <summary>
    /// Mapeia uma célula do display (0..CellCount-1) para o índice absoluto no texto
    /// corrente. Devolve -1 se não há página actual ou se o padding final da página
    /// (modo WordBoundary) cair nessa célula. Usado pelo click-to-position no panel.
    /// </summary>
    public int GetTextOffsetForCell(int cell)
    {
        if (cell < 0) return -1;
        // The pages now belong to the announcement text, so their offsets would not point into the
        // document.
        if (_isShowingAnnouncement) return -1;
        if (_currentPage < 0 || _currentPage >= _pages.Count) return -1;
        var page = _pages[_currentPage];
        // Pages are not padded, so cells beyond the page text are unmapped. For example, with page
        // "hello world" at StartIndex 28, cell 6 gives 34 and cell 12 gives -1.
        if (cell >= page.Text.Length) return -1; // padding
        return page.StartIndex + cell;
    }

    public int CurrentPageStartOffset
        => _isShowingAnnouncement || _currentPage < 0 || _currentPage >= _pages.Count
            ? -1
            : _pages[_currentPage].StartIndex;

    /// <summary>
    /// Interrompe a exibição do documento e mostra um anúncio. Quando o anúncio
    /// acabar o chamador deve voltar a <see cref="DisplayTextAsync"/> com o documento.
    /// </summary>
    public async Task ShowAnnouncementAsync(string text)
    {
        // Blank text is ignored: no snapshot is taken and the display is left as it was.
        if (string.IsNullOrWhiteSpace(text)) return;

        await _renderLock.WaitAsync();
        try
        {
            if (!_isShowingAnnouncement)
            {
                // Snapshot do documento só na primeira transição — anúncio dentro de
                // anúncio (ex.: move chunk → move line) não sobrescreve o snapshot.
                _documentText = _currentText;
                _documentPages = _pages;
                _documentPage = _currentPage;
                _isShowingAnnouncement = true;
            }

            int cells = CellCount;
            _currentText = text;
            _pages = BrailleTextPager.Paginate(text, cells, _pagingMode);
            _currentPage = _pages.Count > 0 ? 0 : -1;
            BrailleLog.Log($"[Controller] Anúncio: \"{text}\" → {_pages.Count} páginas de {cells} células.");
            await RenderCurrentPageNoLockAsync();
        }
        finally
        {
            _renderLock.Release();
        }

        PageChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Restaura o documento actual (último texto enviado via
    /// <see cref="DisplayTextAsync"/>) após um anúncio.</summary>
    private void RestoreDocumentNoLock()
    {
        _currentText = _documentText;
        _pages = _documentPages;
        _currentPage = _documentPage;
        _isShowingAnnouncement = false;
    }

    /// <summary>
    /// Limpa o state interno (documento + anúncio) e — quando o display está ligado —
    /// envia zeros fisicamente para o stick. Quando o display emulado está activo, a
    /// UI de display deve esconder o painel em vez de chamar nada extra aqui.
    /// </summary>
    public async Task ClearAsync()
    {
        await _renderLock.WaitAsync();
        try
        {
            // Both the current and the shelved document are cleared, so a later GoToCharIndexAsync
            // cannot bring back the old text.
            _currentText = string.Empty;
            _pages = Array.Empty<BraillePage>();
            _currentPage = -1;
            _documentText = string.Empty;
            _documentPages = Array.Empty<BraillePage>();
            _documentPage = -1;
            _isShowingAnnouncement = false;

            // State is reset even when disconnected; only the hardware clear depends on the
            // connection.
            if (_display.IsConnected)
                await _display.ClearAsync();
        }
        finally
        {
            _renderLock.Release();
        }

        PageChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Renderiza a página actual outra vez. Útil quando o display virtual
    /// troca de modo (Focus numérico ↔ BrailleGrid) e queremos que o panel reflecte
    /// a paginação relevante, ou após um clear seguido de restore.</summary>
    public async Task RedisplayAsync()
    {
        await _renderLock.WaitAsync();
        try
        {
            // Does not raise PageChanged, since the page index is unchanged.
            await RenderCurrentPageNoLockAsync();
        }
        finally
        {
            _renderLock.Release();
        }
    }

    /// <summary>
    /// Envia o texto da página actual ao display. Usado por todos os caminhos
    /// de mutação (DisplayText/Next/Previous/ShowAnnouncement/GoToCharIndex).
    /// </summary>
    private Task RenderCurrentPageNoLockAsync()
    {
        // Navigation state still advances while disconnected; only the send is skipped.
        if (!_display.IsConnected)
            return Task.CompletedTask;

        // With no valid page an empty payload is sent, which blanks the stick.
        string payload = (_currentPage >= 0 && _currentPage < _pages.Count)
            ? _pages[_currentPage].Text
            : string.Empty;
        return _display.DisplayTextAsync(payload);
    }
}
