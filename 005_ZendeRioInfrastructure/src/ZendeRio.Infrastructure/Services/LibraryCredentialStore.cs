/*
 * Keeps one encrypted file per library id under the user's local application data folder.
 * Credentials are serialized to UTF-8 JSON through the source-generated context and encrypted with
 * DPAPI for the current Windows user. LoadAsync reverses those steps, and SaveAsync stamps the id
 * onto the credentials before encrypting and writing. All four public methods find their file
 * through GetFilePath, so they agree on file names.
 */
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using ZendeRio.Core.Interfaces;
using ZendeRio.Core.Models;

namespace ZendeRio.Infrastructure.Services;

/// <summary>
/// Persiste credenciais de biblioteca no disco usando
/// <see cref="System.Security.Cryptography.ProtectedData"/> (DPAPI). Apenas este
/// utilizador Windows consegue ler os ficheiros.
/// </summary>
public sealed class LibraryCredentialStore : ILibraryCredentialStore
{
    private const string FolderName = "libraries";
    private const string FilePrefix = "library_";
    private const string FileExtension = ".dat";

    private readonly ILoggerService _logger;
    private readonly string _baseFolder;

    public LibraryCredentialStore(ILoggerService logger)
    {
        _logger = logger;
        // The folder path is computed once here but not created; SaveAsync creates it before its
        // first write.
        _baseFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "ZendeRio",
            FolderName);
    }

    public async Task<LibraryCredentials?> LoadAsync(string libraryId, CancellationToken ct)
    {
        string filePath = GetFilePath(libraryId);
        // A missing file means nothing is stored, so null is returned without logging.
        if (!File.Exists(filePath))
        {
            return null;
        }

        try
        {
            byte[] encrypted = await File.ReadAllBytesAsync(filePath, ct).ConfigureAwait(false);
            // CurrentUser scope with no entropy means only the same Windows account can decrypt; a
            // file from another account, or a damaged one, throws and lands in the catch below.
            byte[] plain = System.Security.Cryptography.ProtectedData.Unprotect(encrypted, optionalEntropy: null, scope: System.Security.Cryptography.DataProtectionScope.CurrentUser);
            string json = Encoding.UTF8.GetString(plain);
            return JsonSerializer.Deserialize(json, LibraryCredentialsJsonContext.Default.LibraryCredentials);
        }
        catch (Exception ex)
        {
            // Any exception, including cancellation of the read, is logged and turned into null,
            // so callers see the same result as for an absent file.
            _logger.Log($"[LibraryCredentialStore] Falha a ler credenciais de '{libraryId}': {ex.Message}");
            return null;
        }
    }

    public async Task SaveAsync(string libraryId, LibraryCredentials credentials, CancellationToken ct)
    {
        if (string.IsNullOrWhiteSpace(libraryId))
        {
            throw new ArgumentException("libraryId vazio", nameof(libraryId));
        }

        Directory.CreateDirectory(_baseFolder);

        // This changes the caller's object so the stored JSON always carries the id the file is
        // named after.
        credentials.LibraryId = libraryId;
        string json = JsonSerializer.Serialize(credentials, LibraryCredentialsJsonContext.Default.LibraryCredentials);

        byte[] plain = Encoding.UTF8.GetBytes(json);
        byte[] encrypted;
        try
        {
            encrypted = System.Security.Cryptography.ProtectedData.Protect(plain, optionalEntropy: null, scope: System.Security.Cryptography.DataProtectionScope.CurrentUser);
        }
        catch (PlatformNotSupportedException ex)
        {
            // Sem DPAPI (fora do Windows) as credenciais não ficam guardadas; a sessão continua em memória.
            _logger.Log($"[LibraryCredentialStore] Credenciais de '{libraryId}' não guardadas: {ex.Message}");
            return;
        }

        // Any earlier file for this id is overwritten.
        await File.WriteAllBytesAsync(GetFilePath(libraryId), encrypted, ct).ConfigureAwait(false);
    }

    public Task DeleteAsync(string libraryId, CancellationToken ct)
    {
        string filePath = GetFilePath(libraryId);
        if (File.Exists(filePath))
        {
            try
            {
                // A failed delete is only logged, and the method still completes normally.
                File.Delete(filePath);
            }
            catch (Exception ex)
            {
                _logger.Log($"[LibraryCredentialStore] Falha a apagar credenciais de '{libraryId}': {ex.Message}");
            }
        }
        return Task.CompletedTask;
    }

    public Task<bool> HasCredentialsAsync(string libraryId, CancellationToken ct)
    {
        // Only existence is checked; a file that fails to decrypt still yields true here while
        // LoadAsync returns null.
        return Task.FromResult(File.Exists(GetFilePath(libraryId)));
    }

    private string GetFilePath(string libraryId)
    {
        // Lower-casing makes ids case-insensitive: "Libby" and "libby" both map to
        // library_libby.dat.
        string safeId = libraryId.ToLowerInvariant();
        return Path.Combine(_baseFolder, FilePrefix + safeId + FileExtension);
    }
}

[JsonSerializable(typeof(LibraryCredentials))]
internal partial class LibraryCredentialsJsonContext : JsonSerializerContext
{
}
