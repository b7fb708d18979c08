/*
 * Connects IDigitalLibraryService to a remote library's HTTP API. It logs in with an email and
 * password and keeps the returned JWT as a session, then searches the catalogue page by page and
 * downloads books. Each search or download first calls EnsureSessionAsync, which tries three
 * sources in turn: the in-memory session, the session persisted in the credential store, and a
 * fresh login with the stored identifier and password. Downloads run in two stages:
 * ResolveStegoUrlAsync polls the per-format endpoint taken from the search results until it gets a
 * direct URL, and the file is then streamed into the user's Documents folder. An EPUB is renamed
 * in place, while a DAISY package is extracted. The _session field is mutable state written by
 * LoginAsync, IsSessionValidAsync and EnsureSessionAsync.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using ZendeRio.Core.Interfaces;
using ZendeRio.Core.Models;

namespace ZendeRio.Infrastructure.Services;

/// <summary>
/// Integração com a Biblioteca Nacional Digital (Dorinateca).
///
/// A API é autenticada: cada pedido transporta um JWT no cabeçalho Authorization.
/// O download segue o protocolo da Download API (POST + polling a cada 5 s até "ready").
/// </summary>
public sealed class DorinatecaService : IDigitalLibraryService
{
    /// <summary>Endereço do servidor; a variável de ambiente ZENDERIO_DORINATECA_URL aponta-o para outro (ex.: o stand-in local).</summary>
    private readonly string _baseUrl = Environment.GetEnvironmentVariable("ZENDERIO_DORINATECA_URL") ?? "https://admin.dorinateca.org.br";
    /// <summary>
    /// Each request URL is built by interpolating _baseUrl with one of these paths.
    /// </summary>
    private const string LoginPath = "/auth/local";
    private const string SearchPath = "/books-abc";
    /// <summary>
    /// This value is the page size sent as limit, the step between offsets and the divisor for
    /// TotalPages.
    /// </summary>
    private const int PageSize = 100;

    /// <summary>
    /// Intervalo entre tentativas do polling de download. A Download API é assíncrona:
    /// o POST responde imediatamente e o ficheiro fica "em processamento" alguns segundos.
    /// </summary>
    private static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(5);

    /// <summary>
    /// All instances of the service share this one static client, and every request sent through it
    /// is bounded by the five-minute timeout.
    /// </summary>
    private static readonly HttpClient HttpClient = new() { Timeout = TimeSpan.FromMinutes(5) };

    /// <summary>
    /// Tentativas máximas de polling. Com
    /// <see cref="PollInterval"/> de 5 s dá 5 minutos de espera no total.
    /// </summary>
    private const int MaxPollAttempts = 60;

    /// <summary>
    /// The store is keyed by Info.Id and keeps identifier, password and session together, which
    /// lets EnsureSessionAsync recover a token or log in again.
    /// </summary>
    private readonly ILibraryCredentialStore _credentials;
    private readonly ILoggerService _logger;
    /// <summary>
    /// This stays null until a login succeeds or a valid session is loaded from the store. It is
    /// only ever replaced, never cleared, so an expired session stays here until a newer one
    /// arrives.
    /// </summary>
    private LibrarySession? _session;

    /// <summary>
    /// Built once in the constructor. Its Id is the key passed to the credential store.
    /// </summary>
    public LibraryInfo Info { get; }

    public DorinatecaService(ILibraryCredentialStore credentials, ILoggerService logger)
    {
        _credentials = credentials;
        _logger = logger;
        Info = new LibraryInfo
        {
            Id = "dorinateca",
            DisplayName = "Dorinateca",
            IdentifierLabel = "Email",
            SupportedSearchFields = new[] { SearchField.Title, SearchField.Author, SearchField.Isbn, SearchField.Keyword },
            SupportedFormats = new[] { BookFormat.Daisy, BookFormat.Epub },
        };
    }

    // --- Autenticação -------------------------------------------------------------

    public async Task<LoginResult> LoginAsync(string identifier, string password, CancellationToken ct)
    {
        // Blank input is rejected before any network call is made.
        if (string.IsNullOrWhiteSpace(identifier) || string.IsNullOrWhiteSpace(password))
            return LoginResult.InvalidCredentials("Preencha o email e a senha.");

        try
        {
            using var content = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("identifier", identifier),
                new KeyValuePair<string, string>("password", password),
            });
            using var request = new HttpRequestMessage(HttpMethod.Post, $"{_baseUrl}{LoginPath}") { Content = content };
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            using var response = await HttpClient.SendAsync(request, ct).ConfigureAwait(false);
            // Both 400 and 401 are reported as wrong credentials. Any other non-success status
            // becomes a server error that carries the numeric code.
            if (response.StatusCode == HttpStatusCode.BadRequest || response.StatusCode == HttpStatusCode.Unauthorized)
                return LoginResult.InvalidCredentials("Email ou senha incorretos.");
            if (!response.IsSuccessStatusCode)
                return LoginResult.ServerError($"Servidor devolveu {(int)response.StatusCode}.");

            var body = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
            // Deserializes through the generated JSON context. A body without a jwt counts as a
            // server error and leaves the current _session untouched.
            var dto = JsonSerializer.Deserialize<DorinatecaLoginResponse>(body, DorinatecaApiJsonContext.Default.DorinatecaLoginResponse);
            if (dto is null || string.IsNullOrEmpty(dto.Jwt))
                return LoginResult.ServerError("Resposta sem token.");

            // The session is set before it is persisted. If SaveAsync then throws, the general
            // catch returns a server error, but _session already holds the new token.
            _session = BuildSessionFromJwt(dto.Jwt);

            DigitalLibraryLog.Log(
                $"LOGIN OK → identifier='{identifier}' sessão expira em {_session.ExpiresAt:yyyy-MM-dd HH:mm}");

            // The password is saved alongside the token so EnsureSessionAsync can log in again
            // later without the user.
            await _credentials.SaveAsync(Info.Id, new LibraryCredentials
            {
                LibraryId = Info.Id,
                Identifier = identifier,
                Password = password,
                Session = _session,
            }, ct).ConfigureAwait(false);

            return LoginResult.Success();
        }
        catch (OperationCanceledException)
        {
            // Cancellation is rethrown instead of being reported as a failed login. An HttpClient
            // timeout surfaces as a TaskCanceledException, so it also takes this path.
            throw;
        }
        catch (HttpRequestException ex)
        {
            // Network failures map to NetworkError, with the detail going to the log only.
            _logger.Log($"[Dorinateca] Erro de rede no login: {ex.Message}");
            return LoginResult.NetworkError("Sem ligação à internet ou servidor indisponível.");
        }
        catch (Exception ex)
        {
            _logger.LogError("[Dorinateca] Falha inesperada no login", ex);
            return LoginResult.ServerError(ex.Message);
        }
    }

    /// <summary>
    /// Never logs in. It only reports whether an unexpired token exists, adopting the persisted one
    /// into _session when that one is still valid.
    /// </summary>
    public async Task<bool> IsSessionValidAsync(CancellationToken ct)
    {
        if (_session is not null && _session.IsValid) return true;

        // Um JWT não é renovável sem voltar a autenticar: só serve a sessão
        // persistida se ainda estiver dentro da validade.
        var persisted = await _credentials.LoadAsync(Info.Id, ct).ConfigureAwait(false);
        if (persisted?.Session is not null && persisted.Session.IsValid)
        {
            _session = persisted.Session;
            return true;
        }

        return false;
    }

    // --- Pesquisa -----------------------------------------------------------------

    public async Task<LibrarySearchResult> SearchAsync(SearchField field, string query, int page, CancellationToken ct)
    {
        // Throws when no session can be obtained, including when the automatic re-login with
        // stored credentials fails.
        var session = await EnsureSessionAsync(ct).ConfigureAwait(false)
                      ?? throw new InvalidOperationException("Sem sessão válida — é necessário voltar a entrar.");

        // Pages below 1 are clamped to 1. Page 1 gives offset 0 and page 3 gives offset 200.
        if (page < 1) page = 1;
        var offset = (page - 1) * PageSize;

        // Every field other than Title, Author and Isbn, including Keyword, is sent as "keyword".
        var fieldName = field switch
        {
            SearchField.Title => "title",
            SearchField.Author => "author",
            SearchField.Isbn => "isbn",
            _ => "keyword",
        };

        // The chosen field name is itself the form key, so exactly one search parameter goes with
        // limit and offset. A null query is sent as an empty string.
        var form = new List<KeyValuePair<string, string>>
        {
            new(fieldName, query ?? string.Empty),
            new("limit", PageSize.ToString()),
            new("offset", offset.ToString()),
        };

        using var content = new FormUrlEncodedContent(form);
        using var request = new HttpRequestMessage(HttpMethod.Post, $"{_baseUrl}{SearchPath}") { Content = content };
        request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        // The JWT goes out as a Bearer token on every search.
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", session.Token);
        DigitalLibraryLog.Log($"SEARCH pedido → param={fieldName} query='{query}' page={page} limit={PageSize} offset={offset}");

        using var response = await HttpClient.SendAsync(request, ct).ConfigureAwait(false);
        // A non-success status returns an empty result instead of throwing; the status is recorded
        // only in the logs.
        if (!response.IsSuccessStatusCode)
        {
            _logger.Log($"[Dorinateca] Pesquisa devolveu {(int)response.StatusCode}.");
            DigitalLibraryLog.Log($"SEARCH resposta ERRO status={(int)response.StatusCode}");
            return new LibrarySearchResult();
        }

        var body = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
        // The raw JSON is logged after Truncate cuts it to 200,000 characters.
        DigitalLibraryLog.Log($"SEARCH resposta OK status={(int)response.StatusCode} bytes={body.Length} JSON bruto:{Environment.NewLine}{Truncate(body, 200_000)}");
        var dto = JsonSerializer.Deserialize<DorinatecaSearchResponse>(body, DorinatecaApiJsonContext.Default.DorinatecaSearchResponse);
        // A body that deserializes without docs also yields an empty result.
        if (dto?.Docs is null)
        {
            _logger.Log("[Dorinateca][DEBUG] dto.Docs == null após deserializar.");
            DigitalLibraryLog.Log("SEARCH dto.Docs == null após deserializar (JSON não bate certo com o DTO).");
            return new LibrarySearchResult();
        }

        DigitalLibraryLog.Log($"SEARCH parse OK: numFound={dto.NumFound} docs_nesta_pagina={dto.Docs.Count}");

        var items = new List<LibraryBook>(dto.Docs.Count);
        foreach (var doc in dto.Docs)
        {
            DigitalLibraryLog.Log(
                $"  livro id={doc.Id} '{doc.BookTitle}' | " +
                $"daisy={FmtFormat(doc.Daisy)} epub={FmtFormat(doc.Epub)} " +
                $"audiobook={FmtFormat(doc.Audiobook)} html5={FmtFormat(doc.Html5)} braille={FmtFormat(doc.Braille)}");
            // MapBook decides which formats the book offers and which of them can be downloaded.
            items.Add(MapBook(doc));
        }

        var totalItems = dto.NumFound;
        // The page count comes from numFound. For example, 250 items gives ceil(2.5) = 3 pages,
        // and 0 items still reports 1 page.
        var totalPages = Math.Max(1, (int)Math.Ceiling(totalItems / (double)PageSize));
        return new LibrarySearchResult
        {
            Items = items,
            Page = page,
            TotalPages = totalPages,
            TotalItems = totalItems,
        };
    }

    // --- Download -----------------------------------------------------------------

    public async Task<string> DownloadAndExtractAsync(LibraryBook book, BookFormat format, IProgress<double>? progress, CancellationToken ct)
    {
        DigitalLibraryLog.Log($"DOWNLOAD pedido → id={book.ExternalId} '{book.Title}' formato={format} url_na_listagem={(book.Downloads.ContainsKey(format) ? "sim" : "não")}");

        // The download endpoint comes from the search listing. A format that was listed without a
        // url cannot be downloaded and fails here, before any session work.
        if (!book.Downloads.TryGetValue(format, out var downloadApiUrl))
        {
            DigitalLibraryLog.Log($"DOWNLOAD FALHOU → id={book.ExternalId} formato={format}: a pesquisa não trouxe 'url' para este formato.");
            throw new InvalidOperationException($"Não foi possível obter a ligação de download ({format}) para este livro.");
        }

        var session = await EnsureSessionAsync(ct).ConfigureAwait(false)
                      ?? throw new InvalidOperationException("Sem sessão válida — é necessário voltar a entrar.");

        DigitalLibraryLog.Log($"DOWNLOAD endpoint da Download API → id={book.ExternalId} formato={format} url={downloadApiUrl}");

        // Polls until the server provides a direct file URL, which can take up to the full polling
        // limit.
        var stegoUrl = await ResolveStegoUrlAsync(downloadApiUrl, session, ct).ConfigureAwait(false);
        DigitalLibraryLog.Log($"DOWNLOAD url S3 final resolvida → id={book.ExternalId} formato={format} url={stegoUrl}");

        var destinationFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "ZendeRio", "Bibliotecas", "Dorinateca");
        Directory.CreateDirectory(destinationFolder);

        // The name combines the external id and title, sanitized and capped at 80 characters. The
        // same book therefore maps to the same paths, and a repeat download replaces the earlier
        // files.
        var fileName = SanitizeFileName($"{book.ExternalId}_{book.Title}");
        var tempZip = Path.Combine(destinationFolder, $"{fileName}.zip");

        // ResponseHeadersRead lets the body be streamed to disk in 80 KB chunks instead of being
        // buffered whole in memory.
        using (var response = await HttpClient.GetAsync(stegoUrl, HttpCompletionOption.ResponseHeadersRead, ct).ConfigureAwait(false))
        {
            response.EnsureSuccessStatusCode();
            // This is -1 when there is no Content-Length header. In that case no intermediate
            // progress is reported, only the final 1.0.
            var total = response.Content.Headers.ContentLength ?? -1L;

            await using var input = await response.Content.ReadAsStreamAsync(ct).ConfigureAwait(false);
            await using var output = File.Create(tempZip);

            var buffer = new byte[81920];
            long copied = 0;
            int read;
            while ((read = await input.ReadAsync(buffer.AsMemory(0, buffer.Length), ct).ConfigureAwait(false)) > 0)
            {
                await output.WriteAsync(buffer.AsMemory(0, read), ct).ConfigureAwait(false);
                copied += read;
                // Progress is a fraction of the total; 40,960 of 163,840 bytes reports 0.25.
                if (total > 0) progress?.Report((double)copied / total);
            }
            progress?.Report(1.0);
        }

        // For EPUB the downloaded file is used as is: the .zip is only renamed.
        if (format == BookFormat.Epub)
        {
            var epubPath = Path.Combine(destinationFolder, $"{fileName}.epub");
            // File.Move throws when the target exists, so an older copy is deleted first.
            if (File.Exists(epubPath)) File.Delete(epubPath);
            File.Move(tempZip, epubPath);
            DigitalLibraryLog.Log($"DOWNLOAD concluído → id={book.ExternalId} ficheiro='{epubPath}'");
            return epubPath;
        }

        // DAISY: extrai o pacote para uma pasta própria e devolve o ncc.html.
        var bookFolder = Path.Combine(destinationFolder, fileName);
        // An earlier extraction is removed first, since ExtractToDirectory throws when a target
        // file already exists.
        if (Directory.Exists(bookFolder)) Directory.Delete(bookFolder, true);
        ZipFile.ExtractToDirectory(tempZip, bookFolder);
        // The zip is deleted only after a successful extraction. If extraction throws, the zip
        // stays on disk.
        File.Delete(tempZip);
        // Returns the first ncc.html anywhere in the tree, so packages nested inside a subfolder
        // are still found. When none exists, the extracted folder is left in place and the call
        // throws.
        var nccPath = Directory.EnumerateFiles(bookFolder, "ncc.html", SearchOption.AllDirectories).FirstOrDefault()
                      ?? throw new InvalidOperationException("O pacote DAISY não tem ncc.html.");

        DigitalLibraryLog.Log($"DOWNLOAD concluído → id={book.ExternalId} ficheiro='{nccPath}'");
        return nccPath;
    }

    /// <summary>
    /// Faz o polling da Download API até o ficheiro estar pronto, devolvendo a URL
    /// directa do pacote. Enquanto o servidor prepara o ficheiro responde
    /// <c>status=processing</c>; quando termina responde <c>status=ready</c> com a URL.
    /// </summary>
    private async Task<string> ResolveStegoUrlAsync(Uri downloadApiUrl, LibrarySession session, CancellationToken ct)
    {
        // Makes at most MaxPollAttempts POSTs. Each iteration builds a new HttpRequestMessage,
        // because a request message cannot be sent twice.
        for (var attempt = 1; attempt <= MaxPollAttempts; attempt++)
        {
            using var request = new HttpRequestMessage(HttpMethod.Post, downloadApiUrl);
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", session.Token);

            using var response = await HttpClient.SendAsync(request, ct).ConfigureAwait(false);
            // Any non-success status ends polling immediately. The message comes from the body's
            // error field, read by TryReadError, or falls back to "HTTP <code>".
            if (!response.IsSuccessStatusCode)
            {
                var error = TryReadError(await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false)) ?? $"HTTP {(int)response.StatusCode}";
                DigitalLibraryLog.Log($"DOWNLOAD polling ERRO tentativa={attempt} status={(int)response.StatusCode} erro='{error}'");
                // A 401 gets its own message so the caller knows a new login is needed.
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                    throw new InvalidOperationException("Sessão expirada durante o download — é necessário voltar a entrar.");
                throw new InvalidOperationException($"O servidor não conseguiu preparar o ficheiro: {error}");
            }

            var body = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
            var dto = JsonSerializer.Deserialize<DorinatecaDownloadResponse>(body, DorinatecaApiJsonContext.Default.DorinatecaDownloadResponse);
            // A null DTO or a missing status leaves status null, which falls into the
            // unexpected-status branch below.
            var status = dto?.Status;

            // Status values are compared without regard to case.
            if (string.Equals(status, "ready", StringComparison.OrdinalIgnoreCase))
            {
                if (string.IsNullOrEmpty(dto?.Url))
                {
                    DigitalLibraryLog.Log($"DOWNLOAD polling 'ready' SEM url tentativa={attempt} — resposta inesperada.");
                    throw new InvalidOperationException("O servidor indicou o ficheiro pronto mas não devolveu a ligação.");
                }
                DigitalLibraryLog.Log($"DOWNLOAD polling ready tentativa={attempt}");
                return dto.Url!;
            }

            // Only "processing" leads to another wait. Any other value stops with an error, so an
            // unknown state cannot keep the loop running.
            if (!string.Equals(status, "processing", StringComparison.OrdinalIgnoreCase))
            {
                DigitalLibraryLog.Log($"DOWNLOAD polling status inesperado='{status}' tentativa={attempt} JSON='{Truncate(body, 500)}'");
                throw new InvalidOperationException("Resposta inesperada do servidor ao preparar o ficheiro.");
            }

            DigitalLibraryLog.Log($"DOWNLOAD polling processing tentativa={attempt}/{MaxPollAttempts} — aguardar {PollInterval.TotalSeconds:0}s");
            // The delay honours cancellation. 60 attempts of 5 s each add up to about 5 minutes,
            // plus the time the requests themselves take.
            await Task.Delay(PollInterval, ct).ConfigureAwait(false);
        }

        // Reached only after every attempt answered "processing".
        DigitalLibraryLog.Log($"DOWNLOAD polling esgotou {MaxPollAttempts} tentativas sem ficar pronto.");
        throw new InvalidOperationException("O ficheiro demorou demasiado tempo a ficar pronto. Tente novamente mais tarde.");
    }

    // --- Sessão -------------------------------------------------------------------

    private async Task<LibrarySession?> EnsureSessionAsync(CancellationToken ct)
    {
        // The lookup order is the in-memory session, then the persisted session, then a re-login.
        if (_session is not null && _session.IsValid)
            return _session;

        var persisted = await _credentials.LoadAsync(Info.Id, ct).ConfigureAwait(false);
        if (persisted?.Session is not null && persisted.Session.IsValid)
        {
            _session = persisted.Session;
            return _session;
        }

        // Sem token válido: tenta reautenticar com as credenciais guardadas.
        if (persisted is not null && !string.IsNullOrEmpty(persisted.Identifier))
        {
            // On success LoginAsync sets _session, which is what this returns; the login also
            // saves the credentials again. A failed login, such as one with a stale stored
            // password, returns null.
            var result = await LoginAsync(persisted.Identifier, persisted.Password, ct).ConfigureAwait(false);
            return result.IsSuccess ? _session : null;
        }
        return null;
    }

    /// <summary>
    /// Constrói a sessão a partir do JWT. A API devolve <c>{ jwt, user }</c> sem campo
    /// de validade, por isso a expiração vem do <c>exp</c> do próprio token quando
    /// conseguimos ler; em último caso assumimos 30 dias.
    /// Nunca devolve null: um token presente é tratado como válido até a API o rejeitar.
    /// </summary>
    private static LibrarySession BuildSessionFromJwt(string jwt) => new()
    {
        Token = jwt,
        ExpiresAt = TryReadJwtExpiresAt(jwt) ?? DateTimeOffset.UtcNow.AddDays(30),
    };

    /// <summary>
    /// Reads the payload segment only, without checking the signature. A token with fewer than two
    /// dot-separated parts returns null.
    /// </summary>
    private static DateTimeOffset? TryReadJwtExpiresAt(string jwt)
    {
        try
        {
            var parts = jwt.Split('.');
            if (parts.Length < 2) return null;

            // Converts base64url to standard base64 by mapping '-' to '+' and '_' to '/'.
            var payload = parts[1].Replace('-', '+').Replace('_', '/');
            // Restores the padding. A length of 22 leaves remainder 2, so "==" is added; a length
            // of 23 leaves remainder 3, so "=" is added. Remainder 0 needs no padding, while
            // remainder 1 makes FromBase64String throw, which the catch below absorbs.
            switch (payload.Length % 4)
            {
                case 2: payload += "=="; break;
                case 3: payload += "="; break;
            }

            using var doc = JsonDocument.Parse(Convert.FromBase64String(payload));
            // exp is read as Unix seconds. A missing or non-integer exp returns null, and
            // BuildSessionFromJwt then assumes 30 days.
            if (doc.RootElement.TryGetProperty("exp", out var exp) && exp.TryGetInt64(out var unixSeconds))
                return DateTimeOffset.FromUnixTimeSeconds(unixSeconds);
        }
        catch
        {
            // Token fora do formato esperado — cai no valor por omissão.
        }
        return null;
    }

    // --- Mapeamento ---------------------------------------------------------------

    private static LibraryBook MapBook(DorinatecaBookDto dto)
    {
        // Only DAISY and EPUB are mapped; the other formats in the DTO appear only in the search
        // log.
        var formats = new List<BookFormat>();
        var downloads = new Dictionary<BookFormat, Uri>();

        // A format counts as available whenever its object is present, but it gets a download
        // entry only when it carries a non-empty url. AvailableFormats can therefore list a format
        // that DownloadAndExtractAsync will refuse.
        if (dto.Daisy is not null)
        {
            formats.Add(BookFormat.Daisy);
            // new Uri needs an absolute URL. A malformed value throws, and the whole SearchAsync
            // call fails with it.
            if (!string.IsNullOrEmpty(dto.Daisy.Url)) downloads[BookFormat.Daisy] = new Uri(dto.Daisy.Url);
        }
        if (dto.Epub is not null)
        {
            formats.Add(BookFormat.Epub);
            if (!string.IsNullOrEmpty(dto.Epub.Url)) downloads[BookFormat.Epub] = new Uri(dto.Epub.Url);
        }

        // Title falls back to a placeholder and Author to an empty string. ExternalId is the
        // numeric id as text, and it is later used in file names and logs.
        return new LibraryBook
        {
            LibraryId = "dorinateca",
            ExternalId = dto.Id.ToString(),
            Title = dto.BookTitle ?? "(sem título)",
            Author = dto.Author ?? string.Empty,
            Publisher = dto.Publisher,
            Year = dto.PublishedDate,
            Isbn = dto.Isbn,
            Description = dto.Description,
            AvailableFormats = formats,
            Downloads = downloads,
        };
    }

    /// <summary>
    /// Produces a one-line description for the search log. Size is formatted with no decimals and
    /// labelled KB.
    /// </summary>
    private static string FmtFormat(DorinatecaFileDto? f)
    {
        if (f is null) return "ausente";
        var hasUrl = string.IsNullOrEmpty(f.Url) ? "SEM url" : "com url";
        return $"presente({hasUrl}, {f.Ext}, {f.Size:0}KB)";
    }

    // --- Util ---------------------------------------------------------------------

    private static string Truncate(string? s, int max)
        => string.IsNullOrEmpty(s) || s.Length <= max ? s! : string.Concat(s.AsSpan(0, max), $"…[truncado, total {s.Length} chars]");

    /// <summary>
    /// Returns null for a blank body, a body that is not JSON, or a blank error field. The caller
    /// then substitutes the HTTP status.
    /// </summary>
    private static string? TryReadError(string? body)
    {
        if (string.IsNullOrWhiteSpace(body)) return null;
        try
        {
            var dto = JsonSerializer.Deserialize<DorinatecaErrorResponse>(body, DorinatecaApiJsonContext.Default.DorinatecaErrorResponse);
            return string.IsNullOrWhiteSpace(dto?.Error) ? null : dto!.Error;
        }
        catch { return null; }
    }

    private static string SanitizeFileName(string s)
    {
        // Each invalid file-name character becomes '_', then the result is cut to 80 characters.
        // For example, "12_A/B" becomes "12_A_B".
        foreach (var c in Path.GetInvalidFileNameChars()) s = s.Replace(c, '_');
        return s.Length <= 80 ? s : s[..80];
    }
}
