/*
 * Describes online library services and the data exchanged with them. LibraryInfo lists what one
 * library supports. LibraryCredentials holds a user's login for a library by its id, together with
 * an optional cached LibrarySession. Search returns a LibrarySearchResult of LibraryBook items,
 * and each book maps its formats to download links.
 */
namespace ZendeRio.Core.Models;

public sealed class LibraryInfo
{
    public string Id { get; init; } = string.Empty;
    public string DisplayName { get; init; } = string.Empty;
    public string LogoResource { get; init; } = string.Empty;
    public Uri? HelpUrl { get; init; }
    public Uri? TermsUrl { get; init; }
    /// <summary>
    /// This is only the default label; a library whose users log in with something other than an
    /// email sets its own.
    /// </summary>
    public string IdentifierLabel { get; init; } = "Email";
    public IReadOnlyList<SearchField> SupportedSearchFields { get; init; } = new List<SearchField>();
    public IReadOnlyList<BookFormat> SupportedFormats { get; init; } = new List<BookFormat>();
}

public sealed class LibrarySession
{
    public string Token { get; set; } = string.Empty;
    public DateTimeOffset ExpiresAt { get; set; }
    /// <summary>
    /// A session counts as valid only while more than one hour of life remains. For example, a
    /// token that expires 30 minutes from now already reports false, so callers renew it before it
    /// actually lapses.
    /// </summary>
    public bool IsValid => ExpiresAt > DateTimeOffset.UtcNow.AddHours(1);
}

public sealed class LibraryCredentials
{
    public string LibraryId { get; set; } = string.Empty;
    public string Identifier { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;
    /// <summary>
    /// Null means no session is cached, so the credentials alone must be used to get one.
    /// </summary>
    public LibrarySession? Session { get; set; }
}

public sealed class LibrarySearchResult
{
    public IReadOnlyList<LibraryBook> Items { get; init; } = new List<LibraryBook>();
    public int Page { get; init; }
    public int TotalPages { get; init; }
    public int TotalItems { get; init; }
}

public sealed class LibraryBook
{
    public string LibraryId { get; init; } = string.Empty;
    public string ExternalId { get; init; } = string.Empty;
    public string Title { get; init; } = string.Empty;
    public string Author { get; init; } = string.Empty;
    public string? Publisher { get; init; }
    public int? Year { get; init; }
    public string? Isbn { get; init; }
    public string? Description { get; init; }
    public IReadOnlyCollection<BookFormat> AvailableFormats { get; init; } = Array.Empty<BookFormat>();
    /// <summary>
    /// The keys need not match AvailableFormats, so a format may be listed here without a download
    /// link.
    /// </summary>
    public IReadOnlyDictionary<BookFormat, Uri> Downloads { get; init; } = new Dictionary<BookFormat, Uri>();
}
