using ZendeRio.Core.Models;

namespace ZendeRio.Core.Interfaces;

/// <summary>
/// Cofre de credenciais da biblioteca digital para a leitura acessível.
/// </summary>
/// <remarks>
/// Chaveia por libraryId para acomodar múltiplas bibliotecas com o mesmo store.
/// </remarks>
public interface ILibraryCredentialStore
{
    /// <summary>Carrega as credenciais da biblioteca em <paramref name="libraryId"/>; <c>null</c> se ausente.</summary>
    public Task<LibraryCredentials?> LoadAsync(string libraryId, CancellationToken ct);

    /// <summary>Salva ou sobrescreve as credenciais da biblioteca.</summary>
    public Task SaveAsync(string libraryId, LibraryCredentials credentials, CancellationToken ct);

    /// <summary>Remove as credenciais (sair da biblioteca).</summary>
    public Task DeleteAsync(string libraryId, CancellationToken ct);

    /// <summary>Verifica se há credenciais salvas.</summary>
    public Task<bool> HasCredentialsAsync(string libraryId, CancellationToken ct);
}
