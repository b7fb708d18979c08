/*
 * Implements the library service against an in-memory catalog. LoginAsync creates a session and
 * saves it with the credentials through the injected store. IsSessionValidAsync reuses that
 * session and falls back to the store, so a session saved earlier can be picked up. SearchAsync
 * rebuilds the fixed catalog on every call, filters it on one field and splits it into pages of
 * 100. DownloadAndExtractAsync only reports progress and returns a path built from the book id and
 * format, without writing a file.
 */
using ZendeRio.Core.Interfaces;
using ZendeRio.Core.Models;

namespace ZendeRio.Infrastructure.Services;

/// <summary>
/// CQU-ROB: Mock-adapter de <see cref="IDigitalLibraryService"/> usado para validar a UI
/// antes do encaixe real da Biblioteca digital. Retorna catálogo fictício e simula o login
/// e o download com progresso, sem acessar a rede.
/// </summary>
public sealed class MockDigitalLibraryService : IDigitalLibraryService
{
    private readonly ILibraryCredentialStore _credentials;
    private LibrarySession? _session;

    /// <summary>
    /// Built once in the constructor. Its Id "mock" is the key under which credentials are saved
    /// and loaded, and it matches the LibraryId set on every catalog book.
    /// </summary>
    public LibraryInfo Info { get; }

    public MockDigitalLibraryService(ILibraryCredentialStore credentials)
    {
        _credentials = credentials;
        Info = new LibraryInfo
        {
            Id = "mock",
            DisplayName = "Biblioteca de teste",
            IdentifierLabel = "Email",
            SupportedSearchFields = new[] { SearchField.Title, SearchField.Author, SearchField.Isbn, SearchField.Keyword },
            SupportedFormats = new[] { BookFormat.Daisy, BookFormat.Epub },
        };
    }

    public async Task<LoginResult> LoginAsync(string identifier, string password, CancellationToken ct)
    {
        // The delay runs before validation, so a cancelled token throws even for empty input.
        // Blank fields are rejected without touching the session or the store.
        await Task.Delay(400, ct).ConfigureAwait(false);
        if (string.IsNullOrWhiteSpace(identifier) || string.IsNullOrWhiteSpace(password))
            return LoginResult.InvalidCredentials("Preencha o email e a senha.");

        // Each successful login replaces any cached session with a new random token that expires
        // 30 days later.
        _session = new LibrarySession
        {
            Token = "mock-token-" + Guid.NewGuid().ToString("N"),
            ExpiresAt = DateTimeOffset.UtcNow.AddDays(30),
        };

        // The identifier, password and new session are saved under the library id so that
        // IsSessionValidAsync can restore the session later.
        await _credentials.SaveAsync(Info.Id, new LibraryCredentials
        {
            LibraryId = Info.Id,
            Identifier = identifier,
            Password = password,
            Session = _session,
        }, ct).ConfigureAwait(false);

        return LoginResult.Success();
    }

    public async Task<bool> IsSessionValidAsync(CancellationToken ct)
    {
        // Checks the cached session first. The store is read only when that session is missing or
        // invalid, and a valid stored session is cached for later calls.
        if (_session?.IsValid == true) return true;
        var saved = await _credentials.LoadAsync(Info.Id, ct).ConfigureAwait(false);
        if (saved?.Session?.IsValid == true)
        {
            _session = saved.Session;
            return true;
        }
        return false;
    }

    public async Task<LibrarySearchResult> SearchAsync(SearchField field, string query, int page, CancellationToken ct)
    {
        await Task.Delay(300, ct).ConfigureAwait(false);
        // A new list is built on each call, so nothing carries over between searches.
        var all = GenerateBookCatalog();
        var filtered = all.Where(b => MatchesQuery(b, field, query)).ToList();

        var totalItems = filtered.Count;
        // For example, 12 matches give Ceiling(0.12) = 1 page. No matches give 0, which is raised
        // to 1 so a result always reports at least one page.
        var totalPages = (int)Math.Ceiling(totalItems / (double)100);
        if (totalPages == 0) totalPages = 1;

        // Pages are 1-based. Page 1 skips 0 items and page 2 skips 100, which with this 12-book
        // catalog returns an empty list.
        var paged = filtered.Skip((page - 1) * 100).Take(100).ToList();

        return new LibrarySearchResult
        {
            Items = paged,
            Page = page,
            TotalPages = totalPages,
            TotalItems = totalItems,
        };
    }

    public async Task<string> DownloadAndExtractAsync(LibraryBook book, BookFormat format, IProgress<double> progress, CancellationToken ct)
    {
        // Ten steps of 150 ms report 0.1, 0.2 up to 1.0, about 1.5 s in total. Cancellation throws
        // from the delay partway through.
        for (var i = 1; i <= 10; i++)
        {
            await Task.Delay(150, ct).ConfigureAwait(false);
            progress.Report(i / 10.0);
        }
        // Daisy maps to a .zip extension and any other format to .epub. For example, book 3 as
        // Daisy gives mock_3.zip.
        return @"C:\Temp\ZendeRio\mock_" + book.ExternalId + "." + (format == BookFormat.Daisy ? "zip" : "epub");
    }

    private static bool MatchesQuery(LibraryBook b, SearchField field, string query)
    {
        // A blank query matches every book. Otherwise the query is trimmed and matched as a
        // case-insensitive substring.
        if (string.IsNullOrWhiteSpace(query)) return true;
        var q = query.Trim();
        // A null ISBN or description counts as empty, so only book 1 can match an ISBN query.
        // Keyword searches only the description, and fields with no case here match everything.
        return field switch
        {
            SearchField.Title => b.Title.Contains(q, StringComparison.OrdinalIgnoreCase),
            SearchField.Author => b.Author.Contains(q, StringComparison.OrdinalIgnoreCase),
            SearchField.Isbn => (b.Isbn ?? string.Empty).Contains(q, StringComparison.OrdinalIgnoreCase),
            SearchField.Keyword => (b.Description ?? string.Empty).Contains(q, StringComparison.OrdinalIgnoreCase),
            _ => true
        };
    }

    private static List<LibraryBook> GenerateBookCatalog()
    {
        var zipAndEpub = new Dictionary<BookFormat, Uri>
        {
            [BookFormat.Daisy] = new Uri("https://example.com/mock.zip"),
            [BookFormat.Epub] = new Uri("https://example.com/mock.epub"),
        };
        var epubOnly = new Dictionary<BookFormat, Uri>
        {
            [BookFormat.Epub] = new Uri("https://example.com/mock.epub"),
        };
        var zipOnly = new Dictionary<BookFormat, Uri>
        {
            [BookFormat.Daisy] = new Uri("https://example.com/mock.zip"),
        };

        // The books share the three format dictionaries above, rotating between Daisy and EPUB,
        // EPUB only, and Daisy only.
        return new List<LibraryBook>
        {
            Make("1", "Dom Casmurro", "Machado de Assis", 1899, "8531506980", "Romance clássico da literatura brasileira.", zipAndEpub),
            Make("2", "Memórias Póstumas de Brás Cubas", "Machado de Assis", 1881, null, "Romance experimental do realismo brasileiro.", epubOnly),
            Make("3", "Quincas Borba", "Machado de Assis", 1891, null, "Continuação espiritual de Memórias Póstumas.", zipOnly),
            Make("4", "Os Maias", "Eça de Queirós", 1888, null, "Romance português do realismo.", zipAndEpub),
            Make("5", "Mensagem", "Fernando Pessoa", 1934, null, "Poesia épica portuguesa.", epubOnly),
            Make("6", "Sermões", "Padre António Vieira", 1679, null, "Oratória sacra do barroco português.", zipOnly),
            Make("7", "A Cidade e as Serras", "Eça de Queirós", 1901, null, "Romance pós-realista.", zipAndEpub),
            Make("8", "Capitães da Areia", "Jorge Amado", 1937, null, "Romance social brasileiro.", epubOnly),
            Make("9", "Gabriela, Cravo e Canela", "Jorge Amado", 1958, null, "Romance regionalista baiano.", zipAndEpub),
            Make("10", "Vidas Secas", "Graciliano Ramos", 1938, null, "Romance do regionalismo nordestino.", zipOnly),
            Make("11", "Iracema", "José de Alencar", 1865, null, "Romance indianista brasileiro.", zipAndEpub),
            Make("12", "O Cortiço", "Aluísio Azevedo", 1890, null, "Romance naturalista brasileiro.", epubOnly),
        };
    }

    /// <summary>
    /// AvailableFormats is copied from the download keys, so the two always agree.
    /// </summary>
    private static LibraryBook Make(
        string id,
        string title,
        string author,
        int year,
        string? isbn,
        string description,
        IReadOnlyDictionary<BookFormat, Uri> downloads) => new()
        {
            LibraryId = "mock",
            ExternalId = id,
            Title = title,
            Author = author,
            Year = year,
            Isbn = isbn,
            Description = description,
            AvailableFormats = new List<BookFormat>(downloads.Keys),
            Downloads = downloads,
        };
}
