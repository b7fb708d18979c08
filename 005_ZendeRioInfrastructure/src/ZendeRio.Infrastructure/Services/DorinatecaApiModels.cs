using System.Net.Http.Headers;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ZendeRio.Infrastructure.Services;

/// <summary>Resposta do login (JWT).</summary>
internal sealed class DorinatecaLoginResponse
{
    /// <summary>
    /// The login response carries only the JWT. A missing or null "jwt" key leaves this null
    /// instead of failing deserialization.
    /// </summary>
    [JsonPropertyName("jwt")] public string? Jwt { get; set; }
}

/// <summary>Corpo de erro da API: { "error": "..." }.</summary>
internal sealed class DorinatecaErrorResponse
{
    [JsonPropertyName("error")] public string? Error { get; set; }
}

/// <summary>
/// Um livro da lista do usuário.
/// Datas são inteiros (ano); cada formato
/// (Daisy/Epub/Audiobook/Html5/Braille) tem seu próprio objeto de arquivo.
/// </summary>
internal sealed class DorinatecaBookDto
{
    /// <summary>
    /// System.Text.Json matches these names case-sensitively by default, so "ISBN" must arrive in
    /// upper case to fill Isbn.
    /// </summary>
    [JsonPropertyName("id")] public int Id { get; set; }
    [JsonPropertyName("bookTitle")] public string? BookTitle { get; set; }
    [JsonPropertyName("description")] public string? Description { get; set; }
    [JsonPropertyName("author")] public string? Author { get; set; }
    /// <summary>
    /// This is the publication year as a bare integer, not a date, and it stays null when absent.
    /// </summary>
    [JsonPropertyName("publishedDate")] public int? PublishedDate { get; set; }
    [JsonPropertyName("publisher")] public string? Publisher { get; set; }
    [JsonPropertyName("ISBN")] public string? Isbn { get; set; }
    [JsonPropertyName("categories")] public string? Categories { get; set; }

    /// <summary>
    /// Each format is null when the book is not offered in it.
    /// </summary>
    [JsonPropertyName("daisy")] public DorinatecaFileDto? Daisy { get; set; }
    [JsonPropertyName("epub")] public DorinatecaFileDto? Epub { get; set; }
    [JsonPropertyName("audiobook")] public DorinatecaFileDto? Audiobook { get; set; }
    [JsonPropertyName("html5")] public DorinatecaFileDto? Html5 { get; set; }
    [JsonPropertyName("braille")] public DorinatecaFileDto? Braille { get; set; }
}

/// <summary>
/// Ficheiro de um formato do livro. <c>url</c> é o endpoint da Download API
/// (POST + polling), não o ficheiro em si; tamanho em KB.
/// </summary>
internal sealed class DorinatecaFileDto
{
    /// <summary>
    /// POSTing to this URL starts a download job that is polled until ready. Its result is a
    /// different URL.
    /// </summary>
    [JsonPropertyName("url")] public string? Url { get; set; }
    [JsonPropertyName("ext")] public string? Ext { get; set; }
    /// <summary>
    /// The size is in kilobytes and may be fractional.
    /// </summary>
    [JsonPropertyName("size")] public double? Size { get; set; }
}

/// <summary>Resposta da pesquisa: { "numFound": n, "docs": [ ... ] }.</summary>
internal sealed class DorinatecaSearchResponse
{
    /// <summary>
    /// This is a non-nullable int, so a missing "numFound" reads as 0.
    /// </summary>
    [JsonPropertyName("numFound")] public int NumFound { get; set; }
    [JsonPropertyName("docs")] public List<DorinatecaBookDto>? Docs { get; set; }
}

/// <summary>Resposta da Download API: status "processing" ou "ready" (com o url S3 final).</summary>
internal sealed class DorinatecaDownloadResponse
{
    [JsonPropertyName("status")] public string? Status { get; set; }
    /// <summary>
    /// This is meaningful only once Status is "ready". While "processing", it may be absent.
    /// </summary>
    [JsonPropertyName("url")] public string? Url { get; set; }
}
