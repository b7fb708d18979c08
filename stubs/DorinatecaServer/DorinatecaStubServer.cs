// Stand-in do servidor Dorinateca (admin.dorinateca.org.br), só para testes e corridas locais:
// não é o servidor real nem fala com ele. Serve o que o DorinatecaService pede:
//   POST /auth/local (form identifier, password)       → { jwt, user }; 400 { error } com credenciais erradas
//   POST /books-abc  (Bearer; form title|author|isbn|keyword, limit, offset) → { numFound, docs }
//   POST /download/{id}/{formato} (Bearer)              → { status: "processing" } enquanto o pacote é
//                                                         preparado, depois { status: "ready", url }
//   GET  /files/{pedido}.{ext} (sem autenticação, como o S3) → o pacote (DAISY 2.02 em .zip, ou .epub)
// Sem Bearer válido (JWT HS256 assinado por esta instância, dentro do exp) responde 401 { error }.
// Utilizador de teste: identifier "leitor@zenderio.test" (ou o username "leitor"), password "dorina2024".
using System.Buffers.Text;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace ZendeRio.Stubs.Dorinateca;

public static class DorinatecaStubServer
{
    public const string TestUser = "leitor@zenderio.test";
    public const string TestPassword = "dorina2024";

    /// <summary>Tempo que o servidor leva a preparar um pacote pedido à Download API.</summary>
    private static readonly TimeSpan PrepareTime = TimeSpan.FromSeconds(1);

    /// <summary>Validade do JWT (a do Strapi por omissão).</summary>
    private static readonly TimeSpan TokenLifetime = TimeSpan.FromDays(30);

    private sealed record User(int Id, string Username, string Email, string Password);
    private sealed record DownloadJob(string Id, Livro Livro, string Formato, DateTimeOffset ReadyAt);

    private static readonly User[] Users = { new(1, "leitor", TestUser, TestPassword) };
    private static readonly string[] SearchFields = { "title", "author", "isbn", "keyword" };

    /// <summary>
    /// Arranca o servidor em <paramref name="url"/> (porta 0 = uma porta livre) e devolve-o já a
    /// escutar, com o endereço base real. Cada instância tem a sua chave JWT e os seus pedidos.
    /// </summary>
    public static async Task<(WebApplication App, string BaseUrl)> StartAsync(string url = "http://127.0.0.1:0")
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls(url);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        // Nomes das propriedades tal como a API os escreve (camelCase, mas "ISBN").
        builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
        var app = builder.Build();

        var secret = RandomNumberGenerator.GetBytes(32);
        var jobs = new ConcurrentDictionary<(int user, int livro, string formato), DownloadJob>();
        var files = new ConcurrentDictionary<string, DownloadJob>();

        int? Bearer(HttpRequest req)
        {
            var h = req.Headers.Authorization.ToString();
            return h.StartsWith("Bearer ", StringComparison.Ordinal) ? ReadJwt(h[7..], secret) : null;
        }

        app.MapPost("/auth/local", async (HttpRequest req) =>
        {
            var form = await ReadFormAsync(req);
            string identifier = form["identifier"].ToString(), password = form["password"].ToString();
            var user = Users.FirstOrDefault(u =>
                (u.Email.Equals(identifier, StringComparison.OrdinalIgnoreCase) || u.Username == identifier) && u.Password == password);
            if (user is null)
                return Error(StatusCodes.Status400BadRequest, "Invalid identifier or password");

            return Results.Json(new
            {
                jwt = MakeJwt(user.Id, secret),
                user = new { id = user.Id, username = user.Username, email = user.Email, confirmed = true },
            });
        });

        app.MapPost("/books-abc", async (HttpRequest req) =>
        {
            if (Bearer(req) is null) return Error(StatusCodes.Status401Unauthorized, "Unauthorized");

            var form = await ReadFormAsync(req);
            var field = SearchFields.FirstOrDefault(f => form.ContainsKey(f));
            var query = field is null ? string.Empty : form[field].ToString();
            var limit = int.TryParse(form["limit"], out var l) && l > 0 ? l : 100;
            var offset = int.TryParse(form["offset"], out var o) && o > 0 ? o : 0;

            var found = Catalogo.Livros.Where(b => b.Corresponde(field, query)).ToList();
            var baseUrl = $"{req.Scheme}://{req.Host}";
            return Results.Json(new
            {
                numFound = found.Count,
                docs = found.Skip(offset).Take(limit).Select(b => b.ParaDoc(baseUrl)),
            });
        });

        app.MapPost("/download/{id:int}/{formato}", (HttpRequest req, int id, string formato) =>
        {
            if (Bearer(req) is not int user) return Error(StatusCodes.Status401Unauthorized, "Unauthorized");

            var livro = Catalogo.Livros.FirstOrDefault(b => b.Id == id);
            if (livro is null || !livro.Formatos.Contains(formato))
                return Error(StatusCodes.Status404NotFound, "Livro ou formato inexistente");

            // O primeiro pedido põe o pacote em preparação; os seguintes consultam o estado.
            var job = jobs.GetOrAdd((user, id, formato),
                _ => new DownloadJob(Guid.NewGuid().ToString("N"), livro, formato, DateTimeOffset.UtcNow + PrepareTime));
            files[job.Id] = job;

            if (DateTimeOffset.UtcNow < job.ReadyAt) return Results.Json(new { status = "processing" });
            return Results.Json(new { status = "ready", url = $"{req.Scheme}://{req.Host}/files/{job.Id}.{Catalogo.Extensao(formato)}" });
        });

        app.MapGet("/files/{pedido}.{ext}", (string pedido, string ext) =>
        {
            if (!files.TryGetValue(pedido, out var job) || ext != Catalogo.Extensao(job.Formato))
                return Results.NotFound();
            var mime = job.Formato == "epub" ? "application/epub+zip" : "application/zip";
            return Results.File(job.Livro.Pacote(job.Formato), mime, $"{job.Livro.Id}.{ext}");
        });

        await app.StartAsync();
        return (app, app.Urls.First());
    }

    private static IResult Error(int status, string message) => Results.Json(new { error = message }, statusCode: status);

    private static async Task<IFormCollection> ReadFormAsync(HttpRequest req)
        => req.HasFormContentType ? await req.ReadFormAsync() : FormCollection.Empty;

    // --- JWT (HS256) ---------------------------------------------------------------

    private static string MakeJwt(int userId, byte[] secret)
    {
        var now = DateTimeOffset.UtcNow;
        var header = Base64Url.EncodeToString("""{"alg":"HS256","typ":"JWT"}"""u8);
        var payload = Base64Url.EncodeToString(JsonSerializer.SerializeToUtf8Bytes(new Dictionary<string, long>
        {
            ["id"] = userId,
            ["iat"] = now.ToUnixTimeSeconds(),
            ["exp"] = now.Add(TokenLifetime).ToUnixTimeSeconds(),
        }));
        var signature = Base64Url.EncodeToString(HMACSHA256.HashData(secret, Encoding.ASCII.GetBytes($"{header}.{payload}")));
        return $"{header}.{payload}.{signature}";
    }

    /// <summary>Devolve o id do utilizador se o token tem a assinatura desta instância e não expirou.</summary>
    private static int? ReadJwt(string jwt, byte[] secret)
    {
        try
        {
            var parts = jwt.Split('.');
            if (parts.Length != 3) return null;

            var expected = HMACSHA256.HashData(secret, Encoding.ASCII.GetBytes($"{parts[0]}.{parts[1]}"));
            if (!CryptographicOperations.FixedTimeEquals(expected, Base64Url.DecodeFromChars(parts[2]))) return null;

            using var doc = JsonDocument.Parse(Base64Url.DecodeFromChars(parts[1]));
            var exp = DateTimeOffset.FromUnixTimeSeconds(doc.RootElement.GetProperty("exp").GetInt64());
            return exp > DateTimeOffset.UtcNow ? doc.RootElement.GetProperty("id").GetInt32() : null;
        }
        catch (Exception ex) when (ex is FormatException or JsonException or KeyNotFoundException or InvalidOperationException)
        {
            return null;
        }
    }
}
