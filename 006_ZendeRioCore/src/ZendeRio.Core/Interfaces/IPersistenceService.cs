using ZendeRio.Core.Models;

namespace ZendeRio.Core.Interfaces;

public interface IPersistenceService
{
    public Task SaveDocumentAsync(ScannedDocument document);

    /// <summary>Um documento salvo pelo id.</summary>
    public Task<ScannedDocument?> GetDocumentAsync(Guid id);

    public Task DeleteDocumentAsync(Guid id);

    /// <summary>
    /// Apaga os áudios em cache das páginas do documento.
    /// </summary>
    public Task ClearDocumentAudiosAsync(Guid id);

    /// <summary>Zera só o áudio em cache de UMA página.</summary>
    public Task ClearPageAudioAsync(Guid pageId);

    /// <summary>Apaga só o registro de UMA página.</summary>
    public Task DeleteDocumentPageAsync(Guid pageId);
    public Task<IEnumerable<ScannedDocument>> GetDocumentHistoryAsync(int limit = 10);
    public Task SaveSettingAsync(string key, string value);
    public Task<string?> GetSettingAsync(string key);
    public Task<IEnumerable<UserProfile>> GetAllProfilesAsync();
    public Task SaveProfileAsync(UserProfile profile);
    public Task DeleteProfileAsync(int id);
    public Task SetActiveProfileIdAsync(int id);
    public Task<int?> GetActiveProfileIdAsync();
}
