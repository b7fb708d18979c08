using ZendeRio.Core.Models;

namespace ZendeRio.Core.Interfaces;

public interface ISettingsService
{
    /// <summary>Disparado depois que as configurações são salvas.</summary>
    public event EventHandler<UserSettings>? SettingsChanged;

    public Task<UserSettings> LoadSettingsAsync();
    /// <summary>
    /// Saving raises SettingsChanged. Loading does not raise it.
    /// </summary>
    public Task SaveSettingsAsync(UserSettings settings);
}
