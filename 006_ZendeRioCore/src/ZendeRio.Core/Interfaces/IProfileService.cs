using ZendeRio.Core.Models;

namespace ZendeRio.Core.Interfaces;

public interface IProfileService
{
    /// <summary>
    /// Obtém a lista de perfis cadastrados.
    /// </summary>
    /// <returns>Lista de perfis.</returns>
    public Task<IEnumerable<UserProfile>> GetProfilesAsync();

    /// <summary>
    /// Salva ou atualiza um perfil no banco de dados.
    /// </summary>
    /// <param name="profile">Perfil a ser salvo.</param>
    public Task SaveProfileAsync(UserProfile profile);

    /// <summary>
    /// Exclui um perfil do banco de dados.
    /// </summary>
    /// <param name="profileId">Identificador do perfil.</param>
    public Task DeleteProfileAsync(int profileId);

    /// <summary>
    /// Aplica as configurações do perfil ao ativar um novo perfil.
    /// </summary>
    /// <param name="profile">Perfil a ser ativado.</param>
    public Task SetActiveProfileAsync(UserProfile profile);

    /// <summary>
    /// Obtém o perfil ativo atual.
    /// </summary>
    /// <returns>O perfil ativo, ou null se não houver.</returns>
    public Task<UserProfile?> GetActiveProfileAsync();
}
